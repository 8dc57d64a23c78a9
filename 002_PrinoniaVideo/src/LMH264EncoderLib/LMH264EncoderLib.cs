/*
 * Declares a local COM interop view of an H.264 encoder: the interface exposes quality, key-frame
 * interval, bit rate, output format and drift-correction settings, and the enum supplies the
 * output-format values. Calls go through the runtime's COM dispatch rather than managed bodies, so
 * member order and attributes must match the native layout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LMH264EncoderLib
{
    /// <summary>
    /// TypeIdentifier with this Guid lets the runtime treat this local declaration as equivalent to
    /// the same COM interface defined elsewhere, so the Guid must not change.
    /// </summary>
    [ComImport]
	[Guid("E2B7DEA6-38C5-11D5-91F6-00104BDB8FF9")]
    [TypeIdentifier]
    public interface ILMH264Encoder : ILMH264EncoderOld11
    {
        new int QualityFactor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(1)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(1)][param: In] set; }
        new int IFrameInterval { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(2)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(2)][param: In] set; }
        /// <summary>
        /// The _VtblGap placeholders reserve vtable slots for members not declared here, keeping
        /// the following properties at their native positions; removing or reordering them would
        /// make calls hit the wrong slot.
        /// </summary>
        [SpecialName]
        new void _VtblGap1_8();
        new int BitRate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(9)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(9)][param: In] set; }
        [SpecialName]
        new void _VtblGap2_4();
        new eH264OUTPUTFORMAT OutputFormat { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(14)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(14)][param: In] set; }
        [SpecialName]
        new void _VtblGap3_36();
        new bool EnableDriftCorrector { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(35)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][DispId(35)][param: In] set; }
    }

    [TypeIdentifier("e2b7df55-38c5-11d5-91f6-00104bdb8ff9", "LMH264EncoderLib.eH264OUTPUTFORMAT")]
    public enum eH264OUTPUTFORMAT
    {
        /// <summary>
        /// Members take implicit values starting at zero in declaration order, and that integer is
        /// what crosses the COM boundary, so inserting or reordering entries changes the format the
        /// encoder receives.
        /// </summary>
        H264FORMAT_AUTO,
        H264FORMAT_STANDARD_H264,
        H264FORMAT_STANDARD_AVC1,
        H264FORMAT_LEAD,
        H264FORMAT_IPOD,
        H264FORMAT_PSP,
        H264FORMAT_BASELINE_H264,
        H264FORMAT_BASELINE_AVC1,
        H264FORMAT_BASELINE_RTP,
        H264FORMAT_MAIN_RTP,
        H264FORMAT_IPAD,
        H264FORMAT_HIGH_H264,
        H264FORMAT_HIGH_AVC1,
    }
}
