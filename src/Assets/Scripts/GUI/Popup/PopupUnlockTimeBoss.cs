/*
 * Announcement popup whose only control, OK, plays the click sound and closes it.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupUnlockTimeBoss : PopupBase
    {
        public Button OKButton;

        public override void Init(object[] initParams)
        {
            OKButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
