/*
 * Fills the sibling Text with LocalizationManager's string for StringID, formatted with any stored
 * arguments, and redoes it on every language change while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia.Localization
{
    [RequireComponent(typeof(Text))]
    public class LocalizationText : MonoBehaviour
    {
        public eLocalizationID StringID = eLocalizationID.NONE;

        private object[] mArgs;

        public void SetStringID(eLocalizationID id, params object[] args)
        {
            StringID = id;
            // Kept so a later language change formats the new string with the same values.
            mArgs = args;
            UpdateText();
        }

        private void OnEnable()
        {
            // Subscribed only while enabled; a text disabled during a language change is refreshed
            // by this OnEnable.
            Singleton<LocalizationManager>.instance.EventOnLanguageChanged += UpdateText;
            if (StringID != eLocalizationID.NONE)
            {
                UpdateText();
            }
        }

        private void OnDisable()
        {
            Singleton<LocalizationManager>.instance.EventOnLanguageChanged -= UpdateText;
        }

        private void UpdateText()
        {
            // a text without an id is written by its own code
            if (StringID == eLocalizationID.NONE)
            {
                return;
            }
            string text = Singleton<LocalizationManager>.instance.GetString(StringID);
            // Without arguments the string is used as is, so braces in it are not read as format
            // items.
            GetComponent<Text>().text = mArgs != null && mArgs.Length > 0 ? string.Format(text, mArgs) : text;
        }
    }
}
