/*
 * Single-button acknowledgement popup: Init makes YesButton play the click sound and close the
 * popup, with no other effect.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;

namespace Idle_Knife
{
    public class PopupLoseTimeBoss : PopupBase
    {
        public Button YesButton;

        public override void Init (object[] initParams)
        {
            YesButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                Pop (false, true);
            });
        }
    }
}
