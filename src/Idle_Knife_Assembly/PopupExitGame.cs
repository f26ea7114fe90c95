/*
 * Exit-confirmation popup. Init wires two buttons, and each plays the button click sound first.
 * NoButton then calls Application.Quit and pops the popup, while YesButton only pops it and leaves
 * the game running.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;

namespace Idle_Knife
{
    public class PopupExitGame : PopupBase
    {
        public Button NoButton;
        public Button YesButton;

        public override void Init (object[] initParams)
        {
            NoButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                Application.Quit ();
                Pop (false, true);
            });

            YesButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                Pop (false, true);
            });
        }
    }
}
