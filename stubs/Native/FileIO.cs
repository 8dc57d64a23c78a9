// Stand-in for the interop library "Native": kernel32 file and message declarations as the Usb
// library calls them. They bind to Windows only.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Native
{
    public static class FileIO
    {
        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum SharingMode : uint
        {
            FILE_SHARE_NONE = 0,
            FILE_SHARE_READ = 1,
            FILE_SHARE_WRITE = 2
        }

        public enum FileMode : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            Normal = 0x80,
            Overlapped = 0x40000000
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFileNative(string fileName, uint desiredAccess, SharingMode shareMode,
            IntPtr securityAttributes, FileMode creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        public static SafeFileHandle CreateFile(string fileName, uint desiredAccess, SharingMode shareMode,
            IntPtr securityAttributes, FileMode creationDisposition, int flagsAndAttributes, int templateFile)
        {
            return CreateFileNative(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, (IntPtr)templateFile);
        }
    }

    public static class Windows
    {
        [Flags]
        public enum FormatMessageFlags : uint
        {
            FORMAT_MESSAGE_IGNORE_INSERTS = 0x200,
            FORMAT_MESSAGE_FROM_SYSTEM = 0x1000
        }

        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int FormatMessage(uint flags, IntPtr source, int messageId, int languageId,
            StringBuilder buffer, int size, IntPtr arguments);
    }
}
