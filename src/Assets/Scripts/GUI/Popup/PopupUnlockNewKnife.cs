/*
 * Shows the sprite and localized name of the knife at the index in initParams[0] of KnivesConfig;
 * OK closes it.
 */
using RalraLia;
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupUnlockNewKnife : PopupBase
    {
        public Button OKButton;
        public Image KnifeImage;
        public Text NameText;

        public override void Init(object[] initParams)
        {
            int knifeIndex = (int)initParams[0];
            KnifeConfig config = GameManager.instance.KnivesConfig.Configs[knifeIndex];

            KnifeImage.sprite = config.KnifeUISprite;
            KnifeImage.preserveAspect = true;
            // KnifeName must match an eLocalizationID member exactly, case included, such as
            // "KATANA"; otherwise Enum.Parse throws ArgumentException.
            NameText.GetComponent<LocalizationText>().SetStringID((eLocalizationID)System.Enum.Parse(typeof(eLocalizationID), config.KnifeName));

            OKButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
