using System;
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// LanguageCode to the ISO 639-1 string (with a region where the language has one) that the
    /// reader takes as a language argument.
    /// </summary>
    public static class RUALanguageCodes
    {
        private static readonly Dictionary<LanguageCode, string> isoStrings = new Dictionary<LanguageCode, string>
        {
            { LanguageCode.English, "en" }, { LanguageCode.French, "fr" }, { LanguageCode.CHINESE, "zh" },
            { LanguageCode.SPANISH, "es" }, { LanguageCode.PORTUGUESE, "pt" }, { LanguageCode.GERMAN, "de" },
            { LanguageCode.DUTCH, "nl" }, { LanguageCode.ITALIAN, "it" }, { LanguageCode.RUSSIAN, "ru" },
            { LanguageCode.POLISH, "pl" }, { LanguageCode.SWEDISH, "sv" }, { LanguageCode.HONGKONG, "zh-HK" },
            { LanguageCode.JAPANESE, "ja" }, { LanguageCode.ENGLISH_US, "en-US" }, { LanguageCode.TAIWANESE, "zh-TW" },
            { LanguageCode.GREEK, "el" }, { LanguageCode.KOREAN, "ko" }, { LanguageCode.THAI, "th" },
            { LanguageCode.PORTUGUESE_BRAZIL, "pt-BR" }
        };

        /// <summary>
        /// Returns "" for LanguageCode.Unknown.
        /// </summary>
        public static string getIsoStringFromLanguageCode(LanguageCode languageCode)
        {
            string iso;
            return isoStrings.TryGetValue(languageCode, out iso) ? iso : "";
        }
    }
}
