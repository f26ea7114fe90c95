/*
 * Offers to upgrade the KnifeContent in initParams[0] by watching a rewarded video; Close
 * dismisses it without one.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupUnlockWithAds : PopupBase
    {
        public Button AdsButton;
        public Button CloseButton;

        public override void Init(object[] initParams)
        {
            KnifeContent knifeContent = initParams[0] as KnifeContent;

            AdsButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);

                // With internet and a ready video the video plays; without internet
                // PopupNoInternet opens; with internet but no video ready the press does nothing.
                if (GameManager.instance.IsInternetAvailable() && AdsManager.instance.IsVideoAvaiable())
                {
                    AdsManager.instance.ShowVideo((error) =>
                    {
                        Pop();
                        // The popup closes first, then the knife is told whether the video ended
                        // with no error.
                        knifeContent.UpgradeWithAds(error == AdsManager.AdsVideoEndError.None);
                    });
                }
                else if (!GameManager.instance.IsInternetAvailable())
                {
                    PopupManager.instance.Push("PopupNoInternet");
                }
            });

            CloseButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
