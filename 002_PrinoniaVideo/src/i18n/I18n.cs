using System.Globalization;
using System.Resources;

namespace PrinoniaVideo.i18n
{
    /// <summary>Translated strings of the video process (i18n/strings.resx); null for an unknown key.</summary>
    public static class I18n
    {
        private static readonly ResourceManager Strings = new ResourceManager("PrinoniaVideo.i18n.strings", typeof(I18n).Assembly);
        private static CultureInfo culture = CultureInfo.CurrentUICulture;

        /// <summary>Takes the parent's language code (LANGUAGE_CODE); null keeps the system language.</summary>
        public static void SetLanguage(string languageCode)
        {
            if (!string.IsNullOrEmpty(languageCode)) culture = CultureInfo.GetCultureInfo(languageCode);
        }

        public static string tr(string key) => Strings.GetString(key, culture);

        public static string tr(string key, params object[] args)
        {
            string format = tr(key);
            return format == null ? null : string.Format(format, args);
        }
    }
}
