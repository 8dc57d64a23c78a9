/*
 * Managed mirrors of native COM structures and one dual COM interface, laid out sequentially so
 * native code reads the fields in declared order, plus an enum of platform identifiers.
 */
using System;
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    /// <summary>
    /// Holds one 64-bit time value split into two 32-bit halves; the full value is the high half
    /// shifted left by 32, OR the low half.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct _FILETIME
    {
        public UInt32 dwLowDateTime;
        public UInt32 dwHighDateTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct _LARGE_INTEGER
    {
        public Int64 QuadPart;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct _ULARGE_INTEGER
    {
        public UInt64 QuadPart;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagCONNECTDATA
    {
        /// <summary>
        /// Marshalled as a raw IUnknown pointer, not as a dispatch interface.
        /// </summary>
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnk;
        public UInt32 dwCookie;
    }

    /// <summary>
    /// The Guid and DispIds have to match the native interface, or COM calls reach the wrong
    /// members.
    /// </summary>
    [ComImport]
    [Guid("27354144-7F64-5B0F-8F00-5D77AFBE261E")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWriteSpeedDescriptor  
    {
        [DispId(257)]
        IMAPI_MEDIA_PHYSICAL_TYPE MediaType { get; }

        [DispId(258)]
        bool RotationTypeIsPureCAV { get; }

        [DispId(259)]
        Int32 WriteSpeed { get; }
    }

    public enum PlatformId
    {
        PlatformX86 = 0x00000000,
        PlatformPowerPC = 0x00000001,
        PlatformMac = 0x00000002,
        PlatformEFI = 0x000000EF
    }
}
