namespace Prinonia.Video;

// To customize application configuration such as set high DPI settings or default font,
// see https://aka.ms/applicationconfiguration.
static class ApplicationConfiguration
{
    /// <summary>
    /// Main also makes these calls and then calls this method, so the visual style and text
    /// rendering defaults are set twice before any window is created.
    /// </summary>
    public static void Initialize()
    {
        // This is called when the application starts
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET // .NET Framework 4.8 has neither SetHighDpiMode nor SetDefaultFont.
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
        
        // The default font must be set before the first form is created.
        Application.SetDefaultFont(new Font(new FontFamily("Segoe UI"), 9F));
#endif
    }
}
