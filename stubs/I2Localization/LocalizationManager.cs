// Stand-in for I2 Localization: reads the project's language terms from Resources/I2Languages.json
// ({"languages": [names...], "terms": {"Category/Term": [one translation per language]}}) and keeps the chosen
// language in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string LanguagePrefsKey = "I2 Language";
        private static TermsData _data;
        private static readonly HashSet<string> ReportedMissing = new HashSet<string>();

        private class TermsData
        {
            [JsonProperty("languages")] public List<string> Languages = new List<string>();
            [JsonProperty("terms")] public Dictionary<string, string[]> Terms = new Dictionary<string, string[]>();
        }

        private static TermsData Data
        {
            get
            {
                if (_data == null)
                {
                    var path = Path.Combine(Resources.Root, "I2Languages.json");
                    _data = JsonConvert.DeserializeObject<TermsData>(File.ReadAllText(path));
                }
                return _data;
            }
        }

        /// <summary>The chosen language (saved in PlayerPrefs); the first language of the data until one is chosen.</summary>
        public static string CurrentLanguage
        {
            get
            {
                var saved = PlayerPrefs.GetString(LanguagePrefsKey, string.Empty);
                return Data.Languages.Contains(saved) ? saved : Data.Languages[0];
            }
            set
            {
                if (!Data.Languages.Contains(value) || value == CurrentLanguage) return;
                PlayerPrefs.SetString(LanguagePrefsKey, value);
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            return new List<string>(Data.Languages);
        }

        /// <summary>The term's text in the current language, or null (with a warning) when the term is missing.</summary>
        public static string GetTranslation(string Term)
        {
            int index = Data.Languages.IndexOf(CurrentLanguage);
            if (Term != null && Data.Terms.TryGetValue(Term, out var translations) && index < translations.Length &&
                !string.IsNullOrEmpty(translations[index]))
            {
                return translations[index];
            }
            if (ReportedMissing.Add(Term + "|" + index))
            {
                Debug.LogWarning("Localization: no translation of term '" + Term + "' in " + CurrentLanguage);
            }
            return null;
        }

        public static string GetTermTranslation(string Term)
        {
            return GetTranslation(Term);
        }
    }

    /// <summary>A serialized term reference that reads as its translation.</summary>
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public static implicit operator string(LocalizedString s)
        {
            return LocalizationManager.GetTranslation(s.mTerm);
        }
    }
}
