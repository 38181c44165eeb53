using System.Globalization;

namespace AlreNor.Services.DevTools.Language
{
    public static class LanguageConverter
    {
        /// <summary>
        /// The system's two-letter language code, e.g. "en".
        /// </summary>
        public static string GetSystemLanguageFormated()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The language as the backend expects it: the same two-letter code.
        /// </summary>
        public static string GetSystemLanguageFormatedForBack()
        {
            return GetSystemLanguageFormated();
        }
    }
}
