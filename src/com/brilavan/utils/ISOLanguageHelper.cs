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
            var countries = Locale.GetISOLanguages();
            localeMap = new Dictionary<string, Locale>(countries.Length);
            foreach (var country in countries)
            {
                var locale = new Locale(country, "");
                var iso3Language = locale.ISO3Language.ToLower();
                if (!localeMap.ContainsKey(iso3Language))
                {
                    localeMap.Add(iso3Language, locale);
                }
            }
        }

        private static string ISO3CountryCodeToISO2CountryCode(string iso3CountryCode)
        {
            if (localeMap.ContainsKey(iso3CountryCode))
            {
                return localeMap[iso3CountryCode].Language;
            }
            else
            {
                return "en";
            }
        }

        public static string GetCurrentLanguage()
        {
            return ISO3CountryCodeToISO2CountryCode(Locale.Default.ISO3Language);
        }
    }
}
