/*
 * Maps the device's default locale to a two-letter language code, using "en" when no match is
 * found. A lookup table from lowercase three-letter codes to locales is built once in the static
 * constructor from every ISO language the platform lists.
 */
using System.Collections.Generic;
using System.Text;
using Android.OS;
using Android.Content;
using Android.Webkit;
using Java.Lang;
using Java.Util;
using StringBuilder = System.Text.StringBuilder;

namespace com.brilavan.utils
{
    public class ISOLanguageHelper
    {
        private static Dictionary<string, Locale> localeMap;

        static ISOLanguageHelper()
        {
            InitLanguageCodeMapping();
        }

        private static void InitLanguageCodeMapping()
        {
            var languages = Locale.GetISOLanguages();
            // The table is sized to the number of listed languages, its upper bound.
            localeMap = new Dictionary<string, Locale>(languages.Length);
            foreach (var language in languages)
            {
                var locale = new Locale(language, "");
                var iso3Language = locale.ISO3Language.ToLower();
                // Several two-letter codes can map to the same three-letter code. The first one
                // listed is kept, and later ones are skipped to avoid a duplicate-key error.
                if (!localeMap.ContainsKey(iso3Language))
                {
                    localeMap.Add(iso3Language, locale);
                }
            }
        }

        private static string ISO3LanguageCodeToISO2LanguageCode(string iso3LanguageCode)
        {
            if (localeMap.ContainsKey(iso3LanguageCode))
            {
                // Language on the stored locale is the two-letter code, so "deu" returns "de".
                return localeMap[iso3LanguageCode].Language;
            }
            else
            {
                // Unknown three-letter codes fall back to English.
                return "en";
            }
        }

        public static string GetCurrentLanguage()
        {
            // The lookup is exact, relying on the platform returning the three-letter code in
            // lowercase like the table keys.
            return ISO3LanguageCodeToISO2LanguageCode(Locale.Default.ISO3Language);
        }
    }
}
