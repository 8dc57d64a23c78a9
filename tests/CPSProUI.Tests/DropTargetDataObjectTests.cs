/*
 * Tests the data object handed to a mail client's drop handler for a list of file paths: it offers
 * exactly one format and refuses requests for any other.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// The files that the log viewer and the e-mail dialog drop onto the mail client's drop handler: one file-drop format.
    /// </summary>
    public class DropTargetDataObjectTests
    {
        [Fact]
        public void FormatEnumerationEndsAfterTheFileDropFormat()
        {
            var formats = new DropTargetDataObject(new[] { "cps.log" }).EnumFormatEtc(DATADIR.DATADIR_GET);
            var format = new FORMATETC[1];
            int handedOut = 0;
            // Next returns 0 (S_OK) for each format it hands out; the cap of 10 ends the loop even
            // if the enumeration never stops.
            while (handedOut < 10 && formats.Next(1, format, new int[1]) == 0)
                handedOut++;

            Assert.Equal(1, handedOut);
            // 15 is CF_HDROP, the standard Windows file-drop clipboard format.
            Assert.Equal(15, format[0].cfFormat);
        }

        [Fact]
        public void AnotherFormatIsRefused()
        {
            // Format 1 is CF_TEXT, a format this object does not offer.
            var text = new FORMATETC { cfFormat = 1, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL };

            var error = Assert.Throws<COMException>(() => new DropTargetDataObject(new[] { "cps.log" }).GetData(ref text, out _));
            // 0x80040064 is DV_E_FORMATETC, the standard COM result for an unsupported format.
            Assert.Equal(unchecked((int)0x80040064), error.HResult);
        }
    }
}
