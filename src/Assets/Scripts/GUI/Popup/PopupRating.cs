/*
 * Asks the player whether to rate the game. Both buttons play the button sound and close the
 * popup, and the yes button first calls GameManager's showRating.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupRating : PopupBase
    {
        public Button NoButton;
        public Button YesButton;

        const string sAppLink = "";

        public override void Init(object[] initParams)
        {
          
            // Each Init call adds one more listener to each button.
            NoButton.onClick.AddListener(delegate
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });

            YesButton.onClick.AddListener(delegate
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                GameManager.instance.showRating();

                Pop();
            });
        }
    }
}
