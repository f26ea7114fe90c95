/*
 * Shows the icon and localized name of the booster passed as a boxed eBoosterType in
 * initParams[0]; OK closes it.
 */
using RalraLia;
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupUnlockBooster : PopupBase
    {
        public Button OKButton;
        public Image BoosterImage;
        public Text NameText;

        /// <summary>
        /// Indexed by the eBoosterType value, so entry 0 names booster 0; a value of 6 or more is
        /// out of range.
        /// </summary>
        private static eLocalizationID[] sBoosterNames = new eLocalizationID[]
        {
            eLocalizationID.ROCKET, eLocalizationID.SHURIKEN, eLocalizationID.SAW,
            eLocalizationID.SCISSOR, eLocalizationID.BIG_KNIFE, eLocalizationID.FORK
        };

        public override void Init(object[] initParams)
        {
            BoosterManager.eBoosterType booster = (BoosterManager.eBoosterType)initParams[0];

            // UIBoosterIcon is indexed the same way.
            BoosterImage.sprite = BoosterManager.instance.UIBoosterIcon[(int)booster];
            BoosterImage.preserveAspect = true;
            NameText.GetComponent<LocalizationText>().SetStringID(sBoosterNames[(int)booster]);

            OKButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
