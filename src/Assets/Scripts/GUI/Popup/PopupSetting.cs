/*
 * Runs the settings popup. It has toggles for music, sound effects and vibration, a language
 * picker, Facebook login, and in debug builds a save reset. Init sets each toggle from the current
 * stored state and writes changes straight back through OnStatusChange. The language label follows
 * LocalizationManager through an event that is subscribed in Init and removed in OnDestroy. Update
 * keeps the Facebook button in step with the login state every frame.
 */
using RalraLia;
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupSetting : PopupBase
    {
        public ToggleButton MusicButton;
        public ToggleButton SoundButton;
        public ToggleButton VibrateButton;

        public RectTransform GoogleSignInRect;

        public Button GoogleButton;
        public Button ResetButton;
        public Button CloseButton;
        public Button FacebookButton;
        public Button LanguageButton;

        public override void Init(object[] initParams)
        {
            CloseButton.onClick.AddListener(OnClosePressed);

            // Only debug builds keep the reset button; it deletes all saved data and then quits
            // the application.
            if (Debug.isDebugBuild)
            {
                ResetButton.onClick.AddListener(
                    () =>
                    {
                        SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);

                        Singleton<SaveGameManager>.instance.DeleteAll();

                        Application.Quit();
                    }
                );
            }
            else
            {
                ResetButton.gameObject.SetActive(false);
            }

            // Each toggle starts from the value currently stored, so opening the popup shows the
            // current settings.
            this.MusicButton.Init(SoundManager.instance.MusicState);
            this.MusicButton.OnStatusChange += delegate (bool state)
            {
                SoundManager.instance.SetMusicState(state);
            };

            this.SoundButton.Init(SoundManager.instance.SFXState);
            this.SoundButton.OnStatusChange += delegate (bool state)
            {
                SoundManager.instance.SetSFXState(state);
            };

            this.VibrateButton.Init(GameSetting.instance.VibrateState);
            this.VibrateButton.OnStatusChange += delegate (bool state)
            {
                GameSetting.instance.VibrateState = state;
            };

            // The Google sign-in area is always hidden here.
            GoogleSignInRect.gameObject.SetActive(false);

            FacebookButton.onClick.AddListener(() =>
            {
                GameManager.instance.OnLoginFB_Clicked();
            });

            LanguageButton.onClick.AddListener(() =>
            {
                PopupManager.instance.Push("PopupLanguage");
            });

            LanguageButton.GetComponentInChildren<Text>().text = Singleton<LocalizationManager>.instance.CurrentLanguage;
            // The subscription keeps the label current when PopupLanguage changes the language
            // while this popup is open.
            Singleton<LocalizationManager>.instance.EventOnLanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged()
        {
            LanguageButton.GetComponentInChildren<Text>().text = Singleton<LocalizationManager>.instance.CurrentLanguage;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops LocalizationManager from calling back into a destroyed popup.
            Singleton<LocalizationManager>.instance.EventOnLanguageChanged -= OnLanguageChanged;
        }

        private void OnClosePressed()
        {
            SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);

            Pop();
        }

        private void Update()
        {
            // The Facebook button stays disabled while a login is active and is enabled again once
            // FBHelper reports logged out.
            if (FBHelper.IsLogin)
            {
                FacebookButton.interactable = false;
            }
            else
            {
                FacebookButton.interactable = true;
            }
        }
    }
}
