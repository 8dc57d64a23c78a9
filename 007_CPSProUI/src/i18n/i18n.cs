/*
 * Looks up UI strings and images in the assembly's ".i18n.strings" resources and exposes them to
 * XAML three ways: a binding converter that translates its parameter, a Tr markup extension, and a
 * dynamic adapter that translates any member name read from it. I18n's static constructor sets the
 * UI culture to "en" and copies that culture's resource set into a ResourceDictionary merged into
 * the application resources. ChangeLanguage swaps that dictionary for one built for a new culture.
 * GetString returns the key itself when a lookup comes back null or empty, and the converter and
 * Tr fall back to "I18N:" plus the key when an exception is thrown.
 */
using System;
using System.Resources;
using System.Windows.Data;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Windows.Markup;

namespace CPSProUI.i18n
{
    internal partial class strings {
        
        /// <summary>
        /// Each property below reads the resource with its own name through ResourceManager for
        /// resourceCulture. ResourceManager.GetString returns null when the name is absent.
        /// </summary>
        internal static string cpsproi18n_usermeasurementsprefs__type {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__type", resourceCulture);
            }
        }

        internal static string cpsproi18n_videowin__ {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__close {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__minimize {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__minimize", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__open_a_video_file {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__open_a_video_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__open_file {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__open_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__open_video_file {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__open_video_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_videowin__video_window {
            get {
                return ResourceManager.GetString("cpsproi18n_videowin__video_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_view_numerical_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_view_numerical_scoresheets_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_view_oss_ss_title {
            get {
                return ResourceManager.GetString("cpsproi18n_view_oss_ss_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_view_prob_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_view_prob_scoresheets_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_view_respmags_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_view_respmags_scoresheets_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_viewingtempworkspace_text {
            get {
                return ResourceManager.GetString("cpsproi18n_viewingtempworkspace_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_window__could_not_open {
            get {
                return ResourceManager.GetString("cpsproi18n_window__could_not_open", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_window__error_opening_file {
            get {
                return ResourceManager.GetString("cpsproi18n_window__error_opening_file", resourceCulture);
            }
        }
    }


    [ValueConversion(typeof(string), typeof(string))]
    public class TranslationConverter : IValueConverter
    {
       
        /// <summary>
        /// Used only to log translation failures.
        /// </summary>
        static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        public virtual object Convert(object value, System.Type targetType,
                             object parameter, CultureInfo culture)
        {
            // A missing or non-string ConverterParameter yields UnsetValue so the binding falls
            // back. The bound value itself is never used; the text comes from the parameter.
            if (parameter == null || !(parameter is string))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            try
            {

                string translation = I18n.tr((string)parameter);
                if (translation == null)
                {
                    translation = "I18N:" + parameter ;
                    
                }

                return translation;

            }
            catch (Exception ex)
            {

                // Logs the exception and returns a visible "I18N:" marker instead of failing the
                // binding.
                logger.Error(ex,
    "Error translating prompt ({0})", parameter);

                return "I18N:" + parameter;
            }

        }

        public virtual object ConvertBack(object value, System.Type targetType,
                                object parameter, CultureInfo culture)
        {
            // Converting back translates the parameter again, exactly as Convert does.
            return Convert(value, targetType, parameter, culture);
        }
    }

    public class Tr : MarkupExtension
    {
        static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        public Tr()
        {

        }
        public Tr(string key)
        {
            Key = key;
        }

        public Tr(string key, string param)
        {
            Key = key;
            Param = param;
        }

        public string Key { get; set; }
        public string Param { get; set; }

        /// <summary>
        /// With Param set, the key's text is used as a format string and Param fills {0}. Without
        /// it, the plain text is returned.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {

            try
            {
                if (Param != null)
                {
                    return I18n.tr(Key,Param);
                }
                else
                {
                    return I18n.tr(Key);
                }

            }
            catch (Exception ex)
            {

                logger.Error(ex,
    "Error providing translation for ({0})", Key);

                return "I18N:" + Key;
            }
        }
    }

    /// <summary>
    /// Theme resource "TranslationAdapter": XAML binds {Binding GlobalStrings.Key, Source=...}, and each
    /// member name read from GlobalStrings is translated as a key.
    /// </summary>
    public class TranslationAdapter
    {
        /// <summary>
        /// Each read of GlobalStrings.X calls I18n.tr("X").
        /// </summary>
        public object GlobalStrings { get; } = new TranslatedStrings();

        private class TranslatedStrings : System.Dynamic.DynamicObject
        {
            public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
            {
                result = I18n.tr(binder.Name);
                // Returning true makes every member name resolve, so a binding to an unknown key
                // shows the key rather than failing.
                return true;
            }
        }
    }

    public class I18n
    {
        public const string kSTRING_APPLICATION_NAME = "cpsproi18n_universal__appname";
        private static string m_CurrentLanguageCode;
        private static ResourceManager mResMgr;
        private static I18n mInstance;

        private System.Windows.ResourceDictionary mResDic;

        static I18n()
        {
            // The resource base name is the assembly's simple name followed by ".i18n.strings".
            Assembly asembly = typeof(App).Assembly; //Anything from the reference dll
            AssemblyName assemblyName = asembly.GetName();
            mResMgr = new ResourceManager(assemblyName.Name + ".i18n.strings", asembly);
            m_CurrentLanguageCode = "en";
            // The starting language is always "en".
            mInstance = new I18n(m_CurrentLanguageCode);
        }

        private I18n(string langcode)
        {
            // This sets only the calling thread's UI culture. GetString and GetObject without a
            // culture argument use that thread's CurrentUICulture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(langcode);
        
            m_CurrentLanguageCode = langcode;
            // createIfNotExists and tryParents are both true, so the set can be loaded on demand
            // and may come from a parent culture.
            ResourceSet sts = mResMgr.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

            mResDic = new System.Windows.ResourceDictionary();
            foreach (System.Collections.DictionaryEntry entry in sts)
            {
                // Each resource key becomes an application resource key that XAML resource lookups
                // can find.
                mResDic.Add(entry.Key, entry.Value);
            }

            // Requires Application.Current, so I18n must first be touched after the WPF
            // application exists.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(mResDic);
        }

        public static bool ChangeLanguage(string newLanguage)
        {
            try
            {
                // A null or empty code returns false and changes nothing.
                if (newLanguage != null && newLanguage != "")
                {
                    // The old dictionary is removed before the new one is built. If the
                    // constructor throws, for example on an unknown culture name, false is
                    // returned and mInstance keeps the old instance.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(mInstance.mResDic);
                    mInstance = new I18n(newLanguage);
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// The body is empty; calling this only forces the static constructor to run.
        /// </summary>
        public static void Initialize()
        {
           
        }

        public static System.Windows.Media.Imaging.BitmapSource trImage(string key)
        {
            // Only an object whose type is exactly System.Drawing.Bitmap is converted; anything
            // else, including a missing key, gives null.
            object rv = mResMgr.GetObject(key);
            if (rv != null  && rv.GetType() == typeof(System.Drawing.Bitmap))
            {
                return loadBitmap((System.Drawing.Bitmap)rv);
            }
            return null;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        static System.Windows.Media.Imaging.BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a GDI handle for every call; it is released once copied.
            System.IntPtr hBitmap = source.GetHbitmap();
            try
            {
                // Copies the whole bitmap (Int32Rect.Empty) with no palette into a WPF
                // BitmapSource.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                              hBitmap,
                              System.IntPtr.Zero,
                              System.Windows.Int32Rect.Empty,
                              System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The finally block frees the GDI handle even when the conversion throws.
                DeleteObject(hBitmap);
            }
        }

        public static string tr(string key)
        { 
            return GetString(key);
        }

        public static string tr(string key, params string[] values)
        {
            try
            {
               
                // The values fill {0}, {1} and so on; "Open {0}" with "a.txt" gives "Open a.txt".
                // If formatting throws, for example when there are more placeholders than values,
                // the unformatted text is returned.
                return string.Format(GetString(key), values);
            }
            catch
            {
                return GetString(key);
            }
        }

        public static I18n i18n
        {
            // The current instance, which ChangeLanguage replaces.
            get { return mInstance; }
        }

        public string CurrentLanguage
        {
            // Reads the static field, so any instance reports the most recently set language.
            get { return m_CurrentLanguageCode; }
        }

        #region Properties

        public object GetValue(string path)
        {
            // The path is treated directly as a resource key.
            return GetString(path);
        }

        #endregion

        #region Static Members

        public static string GetCurrentLanguageCode()
        {
            return m_CurrentLanguageCode;
        }

        private static string GetString(string key)
        {
            // The lookup uses the calling thread's CurrentUICulture.
            string rv = mResMgr.GetString(key);

            // If we didn't find the key in the language, just return it.
            if (string.IsNullOrEmpty(rv)) return key;

            return rv;
        }

        #endregion
    }
}
