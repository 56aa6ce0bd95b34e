/*
 * Holds the UI language choice in two static fields, reads it from the Language section of
 * .\data\data.dat and applies it to the current thread and to WriterStrings. The static
 * constructor supplies defaults. Initialize must run to load the stored settings and set the
 * thread culture. SaveCurrentLanguage updates only the fields and the file.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using TALDAREN.Writer;

namespace TALDAREN.Writer
{
    public static class LanguageService
    {
        private static bool _useSystemLanguage;
        private static string _currentLanguage;

        static LanguageService()
        {
            _useSystemLanguage = true;
            _currentLanguage = CultureInfo.CurrentCulture.Name;
        }

        public static string CurrentLanguage
        {
            get { return _currentLanguage; }
        }

        public static bool UseSystemLanguage
        {
            get { return _useSystemLanguage; }
        }

        public static void Initialize()
        {
            string useSystemLang = FileUtility.GetKeyValue("Language", "UseSystemLang", @".\data\data.dat");
            if (!string.IsNullOrEmpty(useSystemLang))
            {
                // Any non-empty value other than "1" turns system language off. An absent value
                // keeps the default of true.
                _useSystemLanguage = (useSystemLang == "1") ? true : false;
            }
            if (_useSystemLanguage)
            {
                // InstalledUICulture is the UI language of the OS installation, which can differ
                // from the CurrentCulture used by the constructor.
                _currentLanguage = CultureInfo.InstalledUICulture.Name;
            }
            else
            {
                string lang = FileUtility.GetKeyValue("Language", "Lang", @".\data\data.dat");
                if (!string.IsNullOrEmpty(lang))
                {
                    _currentLanguage = lang;
                }
            }
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_currentLanguage);
            }
            catch (Exception)
            {
                try
                {
                    // If the full name is rejected, the part before "-" is tried, so a rejected
                    // "en-ZZ" retries as "en". If that also fails, the thread's UI culture stays
                    // as it was.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(_currentLanguage.Split('-')[0]);
                }
                catch (Exception)
                {

                }
            }

            WriterStrings.Culture = Thread.CurrentThread.CurrentUICulture;//Change to current language
        }

        public static void SaveCurrentLanguage(string language, bool isUseSystemLanguage)
        {
            _currentLanguage = language;
            _useSystemLanguage = isUseSystemLanguage;

            // With system language on, the language passed in is replaced by the installed UI
            // culture before both keys are written.
            if (_useSystemLanguage)
            {
                _currentLanguage = CultureInfo.InstalledUICulture.Name;
            }

            FileUtility.SetKeyValue("Language", "UseSystemLang", _useSystemLanguage ? "1" : "0",
                @".\data\data.dat");
            FileUtility.SetKeyValue("Language", "Lang", _currentLanguage,
                @".\data\data.dat");
        }
    }
}
