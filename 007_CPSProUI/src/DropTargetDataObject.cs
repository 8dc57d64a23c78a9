/*
 * Packages a list of file paths as a COM data object that offers only the CF_HDROP format, for
 * handing to a drop target. The constructor flattens the paths into one string in which each path
 * ends in a null and an extra null ends the list. EnumFormatEtc returns the object itself as the
 * format enumerator, and its Next hands out the single HDROP FORMATETC once. GetData then copies a
 * DROPFILES header and that string as UTF-16 into newly allocated global memory. The remaining
 * members report E_NOTIMPL, either as a return code or as a thrown COMException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CPSProUI
{
    class DropTargetDataObject : IDataObject, IEnumFORMATETC
    {
        private const int CF_HDROP = 15;

        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);

        StringBuilder mFilePaths;
        /// <summary>
        /// Set once Next has handed out the format. It is cleared only by EnumFormatEtc, because
        /// Reset does nothing.
        /// </summary>
        bool mFormatEnumerated;

        public DropTargetDataObject(IEnumerable<string> filePaths)
        {
            if (filePaths == null) throw new ArgumentNullException(nameof(filePaths));

            mFilePaths = new StringBuilder();
            foreach (var filePath in filePaths)
            {
                mFilePaths.Append(filePath);
                mFilePaths.Append('\0');
            }
            // The extra null ends the whole list: paths "a" and "b" become "a\0b\0\0", five chars.
            mFilePaths.Append('\0');
        }

        public int DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            connection = 0;
            return E_NOTIMPL;
        }

        public void DUnadvise(int connection)
        {
            throw new COMException(null, E_NOTIMPL);
        }

        public int EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            enumAdvise = null;
            return E_NOTIMPL;
        }

        public IEnumFORMATETC EnumFormatEtc(DATADIR direction)
        {
            if (direction == DATADIR.DATADIR_GET)
            {
                // Clearing the flag here is the only way to restart enumeration, since Reset
                // returns E_NOTIMPL.
                mFormatEnumerated = false;
                return this;
            }
            else
                return null;
        }

        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            formatOut = new FORMATETC();
            return E_NOTIMPL;
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            if (format.cfFormat != CF_HDROP)
            {
                medium = new STGMEDIUM();
                throw new COMException(null, DV_E_FORMATETC);
            }

            DROPFILES df = new DROPFILES();
            // pFiles is the offset of the path list from the start of the block, so the list sits
            // directly after the header.
            df.pFiles = Marshal.SizeOf(df);
            df.pt = new Point();
            df.fNC = 1;
            // fWide marks the path list as UTF-16, which matches the two-byte writes below.
            df.fWide = 1;

            // The block needs two bytes per char; for "a\0b\0\0" that is the header size plus 10
            // bytes.
            var memory = Marshal.AllocHGlobal(Marshal.SizeOf(df) + mFilePaths.Length * 2);

            Marshal.StructureToPtr(df, memory, false);

            for (int i = 0; i < mFilePaths.Length; ++i)
            {
                char ch = mFilePaths[i];
                // Each char goes at the header offset plus 2*i, so the nulls in the string are
                // written out as terminators too.
                Marshal.WriteInt16(memory, df.pFiles + i * 2, ch);
            }

            medium = new STGMEDIUM();
            medium.tymed = TYMED.TYMED_HGLOBAL;
            medium.unionmember = memory;
            // With no release object, the receiver of the medium is responsible for freeing the
            // global memory.
            medium.pUnkForRelease = null;
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            throw new COMException(null, E_NOTIMPL);
        }

        public int QueryGetData(ref FORMATETC format)
        {
            return E_NOTIMPL;
        }

        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            throw new COMException(null, E_NOTIMPL);
        }

        public void Clone(out IEnumFORMATETC newEnum)
        {
            throw new COMException(null, E_NOTIMPL);
        }

        /// <summary>
        /// Fills only the first slot with the one HDROP format; returns S_FALSE once it has been
        /// handed out, or when celt asks for more than one.
        /// </summary>
        public int Next(int celt, FORMATETC[] rgelt, int[] pceltFetched)
        {
            if (mFormatEnumerated)
            {
                if (pceltFetched != null && pceltFetched.Length > 0)
                    pceltFetched[0] = 0;
                return S_FALSE;
            }
            rgelt[0].cfFormat = CF_HDROP;
            rgelt[0].dwAspect = DVASPECT.DVASPECT_CONTENT;
            rgelt[0].lindex = -1;
            rgelt[0].ptd = IntPtr.Zero;
            rgelt[0].tymed = TYMED.TYMED_HGLOBAL;
            if (pceltFetched != null && pceltFetched.Length > 0)
                pceltFetched[0] = 1;
            
            mFormatEnumerated = true;
            return celt == 1 ? S_OK : S_FALSE;
        }

        public int Reset()
        {
            return E_NOTIMPL;
        }

        public int Skip(int celt)
        {
            return E_NOTIMPL;
        }
    }
}
