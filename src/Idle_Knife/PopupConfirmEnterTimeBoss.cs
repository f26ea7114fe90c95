/*
 * Asks the player to confirm entering the time boss; both buttons play the click sound and close
 * the popup, and only Yes then calls TimeBossManager.EnterTimeBoss, after its Pop call.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupConfirmEnterTimeBoss : PopupBase
    {
        public Button NoButton;
        public Button YesButton;

        public override void Init(object[] initParams)
        {
            NoButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop(false, true);
            });

            YesButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop(false, true);
                SingletonMono<TimeBossManager>.instance.EnterTimeBoss();
            });
        }
    }
}
