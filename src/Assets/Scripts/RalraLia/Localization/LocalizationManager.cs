/*
 * Loads a tab-separated string table from Resources on first use and keeps one row of translations
 * per id. It picks the starting language from PlayerPrefs. GetString looks an id up by its enum
 * name. ChangeLanguage switches the column, saves it and raises EventOnLanguageChanged.
 * CurrentLanguage and ChangeLanguage read mLanguages, which only Init fills, so Init or a
 * GetString call must come before them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalraLia.Localization
{
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        private const string LANGUAGE_KEY = "language";

        private string[] mLanguages;
        private Dictionary<string, string[]> mStrings;
        private int mLanguageIndex;

        public event Action EventOnLanguageChanged;

        public string CurrentLanguage
        {
            get { return mLanguages[mLanguageIndex]; }
        }

        // the string table: a header row of language codes, then one row per id, tab separated
        public void Init()
        {
            if (mStrings != null)
                return;

            string[] lines = Resources.Load<TextAsset>("Localization").text.Replace("\r", "").Split('\n');
            string[] header = lines[0].Split('\t');
            mLanguages = new string[header.Length - 1];
            Array.Copy(header, 1, mLanguages, 0, mLanguages.Length);
            mStrings = new Dictionary<string, string[]>();
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split('\t');
                if (cells.Length > 1)
                {
                    string[] row = new string[mLanguages.Length];
                    // A short row leaves its missing cells null, and cells beyond the header's
                    // languages are dropped; with header "id en fr" and row "hello Hello", the row
                    // becomes {"Hello", null}.
                    Array.Copy(cells, 1, row, 0, Math.Min(row.Length, cells.Length - 1));
                    mStrings[cells[0]] = row;
                }
            }
            // With nothing saved, the first language is used; a saved code absent from the header
            // gives IndexOf -1, which Math.Max turns back into column 0.
            mLanguageIndex = Math.Max(0, Array.IndexOf(mLanguages, PlayerPrefs.GetString(LANGUAGE_KEY, mLanguages[0])));
        }

        public void ChangeLanguage(string language)
        {
            int index = Array.IndexOf(mLanguages, language);
            if (index < 0)
                return;

            mLanguageIndex = index;
            PlayerPrefs.SetString(LANGUAGE_KEY, language);
            if (EventOnLanguageChanged != null)
            {
                EventOnLanguageChanged();
            }
        }

        public string GetString(eLocalizationID id)
        {
            Init();
            string[] row;
            if (!mStrings.TryGetValue(id.ToString(), out row))
            {
                return id.ToString();
            }
            // An id with no row yields its enum name; an empty or null cell for the current
            // language falls back to column 0, the first language.
            return string.IsNullOrEmpty(row[mLanguageIndex]) ? row[0] : row[mLanguageIndex];
        }
    }
}
