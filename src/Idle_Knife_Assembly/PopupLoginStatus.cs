/*
 * Popup that shows a status message. Init copies the first init parameter into StatusText, and
 * OKButton plays the click sound and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;

namespace Idle_Knife
{
    public class PopupLoginStatus : PopupBase
    {
        public Button OKButton;
        public Text StatusText;

        public override void Init (object[] initParams)
        {
            // initParams needs at least one element. A non-string element throws
            // InvalidCastException, while null just leaves the text null.
            StatusText.text = (string)initParams [0];

            OKButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);
                Pop (false, true);
            });
        }
    }
}
