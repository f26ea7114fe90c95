/*
 * Offers a social login. Both buttons play the button sound and close the popup, and the yes
 * button first starts a login through FBHelper.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupSocial : PopupBase
    {
        public Button NoButton;
        public Button YesButton;

        public override void Init(object[] initParams)
        {
            NoButton.onClick.AddListener(delegate
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });

            YesButton.onClick.AddListener(delegate
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);

                FBHelper.Login();

                // The popup closes as soon as Login returns, not in response to any login result.
                Pop();
            });
        }
    }
}
