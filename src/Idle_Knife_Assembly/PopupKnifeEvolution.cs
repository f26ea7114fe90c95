/*
 * Shows a knife evolution: every slot shows the chosen knife's sprite, some slots are hidden
 * according to its spawn rate, and the text states the rate. OK closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupKnifeEvolution : PopupBase
    {
        public Button OKButton;
        public Text DescriptionText;
        public Image[] KnifeImage;

        public override void Init (object[] initParams)
        {
            int knifeIndex = (int)initParams [0];
            int knifePerSecond = GameManager.instance.GetKnifePerSecond (knifeIndex);

            for (int i = 0; i < KnifeImage.Length; i++) {
                KnifeImage [i].sprite = GameManager.instance.KnivesConfig.Configs [knifeIndex].KnifeUISprite;
                KnifeImage [i].preserveAspect = true;

                // Slots below knifePerSecond - 1 show, and so do slots 6 up to 5 + knifePerSecond.
                // For a rate of 3, slots 0–1 and 6–8 are visible and the rest are hidden.
                if (i >= (knifePerSecond - 1) && (i >= (6 + knifePerSecond) || i < 6)) {
                    KnifeImage [i].gameObject.SetActive (false);
                } else {
                    KnifeImage [i].gameObject.SetActive (true);
                }
            }

            // The spawn rate fills the localized description.
            DescriptionText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.KNIFE_SPAWN_RATE, knifePerSecond);

            OKButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                Pop (false, true);
            });
        }
    }
}
