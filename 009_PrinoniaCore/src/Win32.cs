using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinonia.Core
{
    public static class Win32
    {
        private static LoggerCallback _loggerCallback;
        private static NotificationCallback _notificationCallback;

        /// <summary>
        ///     Sets the current working directory of the calling process to the specified directory.
        /// </summary>
        /// <param name="lpPathName">The lp path name.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool SetCurrentDirectoryA([MarshalAs(UnmanagedType.LPStr)] string lpPathName);

        /// <summary>
        ///     Gets the current working directory of the current process
        /// </summary>
        /// <param name="nBufferLength">Length of the n buffer.</param>
        /// <param name="lpBuffer">The lp buffer.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int GetCurrentDirectoryA(int nBufferLength, StringBuilder lpBuffer);

        /// <summary>
        ///     Sets the DLL directory.
        /// </summary>
        /// <param name="lpPathName">Name of the lp path.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        ///     Determines whether Desktop Window Manager (DWM) composition is enabled.
        ///
        ///     Applications can listen for composition state changes by handling the WM_DWMCOMPOSITIONCHANGED notification.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if DWM composition is enabled; otherwise, <c>false</c>.
        /// </returns>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        public static extern bool DwmIsCompositionEnabled();

        /// <summary>
        ///     Sets the notification callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetNotificationCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] NotificationCallback callback);

        /// <summary>
        ///     Sets the confirmation callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetConfirmationCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] ConfirmationCallback callback);

        /// <summary>
        ///     Sets the log callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] LoggerCallback callback);


        /// <summary>
        ///     Sets the fortran log callback.
        ///     Create a delegate somehwere.
        ///     LoggerCallback myfunc
        ///     myfunc = new Win32.LoggerCallback(Logger);
        ///     SetFortranLogCallback(myfunc);
        /// </summary>
        /// <param name="loggerCallback">The logger callback.</param>
        public static void SetFortranLogCallback(LoggerCallback loggerCallback)
        {
            // The delegate is kept in a static field so the garbage collector does not collect it
            // while native code still holds the function pointer.
            _loggerCallback = loggerCallback;
            SetLogCallback(_loggerCallback);
        }

        /// <summary>
        ///     Sets the fortran notification callback.
        ///     Create a delegate somehwere.
        ///     LoggerCallback myfunc
        ///     myfunc = new Win32.NotificationCallback(Notification);
        ///     SetFortranNotificationCallback(myfunc);
        /// </summary>
        /// <param name="notificationCallback">The notification callback.</param>
        public static void SetFortranNotificationCallback(NotificationCallback notificationCallback)
        {
            // Held statically for the same reason as the logger callback; replacing it lets the
            // old delegate be collected.
            _notificationCallback = notificationCallback;
            SetNotificationCallback(_notificationCallback);
        }

        private static bool isInitialized;

        public static void Initialize(UserProfileManager profileManager)
        {
            // isInitialized is never set, so every call reads CurrentProfile, which can create and
            // select a profile.
            if (!isInitialized)
            {
                var profileId = profileManager.CurrentProfile.ProfileID;
                System.Console.WriteLine("Current Profile: " + profileId);
            }
        }

        /// <summary>
        ///     Points the DLL search path at the lib folder beside the entry assembly.
        /// </summary>
        static Win32()
        {
            // Runs before the first native call through this class, so cpsanalysis.dll is searched
            // for in the lib folder beside the entry executable.
            var libFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\lib";
            // A failure surfaces as a TypeInitializationException on first use of Win32, and the
            // class stays unusable for the rest of the process.
            // SetDllDirectory is a kernel32 call; elsewhere the native loader searches its own paths.
            if (OperatingSystem.IsWindows() && !SetDllDirectory(libFolder))
                throw new Exception("Error loading cpsanalysis.dll. Expected: " + libFolder);
        }

        /// <summary>
        /// Cdecl here must match how the native library calls back; a mismatch corrupts the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NotificationCallback(short messageType,
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string message,
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string title,
            short messageLength, short titleLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate short ConfirmationCallback(
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string message,
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string title, short messageLength,
            short titleLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LoggerCallback(short logLevel,
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string source,
            [In] [MarshalAs(UnmanagedType.LPWStr, ArraySubType = UnmanagedType.LPWStr)]
            string message,
            short sourceLength, short messageLength);
    }
}
