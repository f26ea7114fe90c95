/*
 * Shows a no-internet notice whose OK button plays a click sound and closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;

namespace Idle_Knife
{
    public class PopupNoInternet : PopupBase
    {
        public Button OKButton;

        public override void Init (object[] initParams)
        {
            OKButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                Pop (false, true);
            });
        }
    }
}
