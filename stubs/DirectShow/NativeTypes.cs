// Stand-in for the native (C++/CLI) half of Prinonia.Media that is not in the repository: the COM and
// Win32 types and functions its managed half names. Compiled into Prinonia.Media (011 csproj).
// The COM interfaces are opaque: pointers to them are only stored, passed on and released.
using System;
using System.Runtime.InteropServices;
using Prinonia.Media;
using Prinonia.Media.Recording;

public struct IUnknown { }
public struct IClassFactory { }
public struct IMoniker { }
public struct IBaseFilter { }
public struct HWND__ { }
public struct HINSTANCE__ { }

/// <summary>The global functions of the native module.</summary>
internal static unsafe class Module1 {
    [DllImport("ole32.dll")]
    public static extern int CoInitializeEx(void* reserved, uint coInit);

    [DllImport("ole32.dll")]
    public static extern void CoUninitialize();

    [DllImport("user32.dll")]
    public static extern int DestroyWindow(HWND__* hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern HWND__* CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

    /// <summary>Frees a native string buffer.</summary>
    public static void DeleteArray(void* p) {
        if (p != null)
            Marshal.FreeHGlobal((IntPtr)p);
    }
}

internal static class NativeMethods {
    [DllImport("kernel32.dll")]
    public static extern uint SetThreadExecutionState(uint flags);
}

/// <summary>Applies a capture format to a WDM capture filter's output pin.</summary>
internal static unsafe class WDMFilters {
    public static void ApplyConfig(IBaseFilter* filter, AudioConfiguration config) {
        throw new MediaException("Cannot apply " + config + ": capture filters need the DirectShow host, which is not part of this build.");
    }

    public static void ApplyVideoConfig(IBaseFilter* filter, VideoConfiguration config) {
        throw new MediaException("Cannot apply " + config.Width + "x" + config.Height + ": capture filters need the DirectShow host, which is not part of this build.");
    }
}
