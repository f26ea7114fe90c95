/*
 * Announces the cooldown booster with its icon and an OK button.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupUnlockCooldownBooster : PopupBase
    {
        public Button OKButton;
        public Image SkillImage;

        public override void Init(object[] initParams)
        {
            // The unlock happens in Init, so opening the popup alone unlocks it, whether or not OK
            // is pressed.
            CooldownBoosterManager.instance.Unlock();

            SkillImage.sprite = CooldownBoosterManager.instance.IconCooldownBooster;
            SkillImage.preserveAspect = true;

            OKButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
