/*
 * Language picker popup. Init attaches one listener per button. Each language button passes a
 * fixed code string to the LocalizationManager singleton's ChangeLanguage and then pops itself
 * with the same Pop(false, true) call the other popups use. The close button only pops, and none
 * of these listeners plays a click sound.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupLanguage : PopupBase
    {
        public Button CloseButton;
        public Button LanguageENButton;
        public Button LanguageFRButton;
        public Button LanguageDEButton;
        public Button LanguageESButton;
        public Button LanguageBRButton;
        public Button LanguageRUButton;
        public Button LanguageCNButton;
        public Button LanguageHKButton;
        public Button LanguageJAButton;
        public Button LanguageKRButton;


        /// <summary>
        /// AddListener appends rather than replaces, so calling Init twice on one instance would
        /// make each click run its handler twice.
        /// </summary>
        public override void Init (object[] initParams)
        {
            CloseButton.onClick.AddListener (() => {
                Pop (false, true);
            });

            LanguageENButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("EN");
                Pop (false, true);
            });

            LanguageFRButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("FR");
                Pop (false, true);
            });

            LanguageDEButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("DE");
                Pop (false, true);
            });

            LanguageESButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("ES");
                Pop (false, true);
            });

            LanguageBRButton.onClick.AddListener (() => {
                // The codes do not share one format: most are two upper-case letters, but this one
                // and the two Chinese entries use a lower-case language, an underscore and a
                // region. A new entry should copy the exact string form given here.
                Singleton<LocalizationManager>.instance.ChangeLanguage ("pt_BR");
                Pop (false, true);
            });

            LanguageRUButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("RU");
                Pop (false, true);
            });

            LanguageCNButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("zh_CN");
                Pop (false, true);
            });

            LanguageHKButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("zh_HK");
                Pop (false, true);
            });

            LanguageJAButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("JA");
                Pop (false, true);
            });

            LanguageKRButton.onClick.AddListener (() => {
                Singleton<LocalizationManager>.instance.ChangeLanguage ("KR");
                Pop (false, true);
            });
        }
    }
}
