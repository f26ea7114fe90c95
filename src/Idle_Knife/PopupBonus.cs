/*
 * Offers a soft-currency reward and wires two buttons to pay it out. Claim pays the stored reward,
 * may show an interstitial, and pushes a reward popup with no boosters. The ads button doubles the
 * reward and adds one random booster for VIP players or after a video ends without error. OnPop
 * hands the remaining bonus time back to GameManager whenever the popup closes.
 */
using RalraLia;
using RalraLia.Localization;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupBonus : PopupBase
    {
        public Text BonusRewardText;
        public Text OrangeRewardText;
        public Button ClaimButton;
        public Button AdsButton;
        public Text AdsText;

        private BigInteger mReward;
        private float mRemainBonusTime;

        public override void Init(object[] initParams)
        {
            // Expects the reward in slot 0 and a boxed float with the remaining bonus time in slot
            // 1. The unboxing cast throws if slot 1 holds another type.
            BigInteger reward = initParams[0] as BigInteger;
            mRemainBonusTime = (float)initParams[1];

            // Raises any reward below 12 to 12, so the label and both buttons pay at least that.
            if (reward < 12)
                reward = 12;
            // ClaimNoAds reads this field, while the ads handler doubles the captured local reward
            // instead, so mReward is left unchanged.
            mReward = reward;
            ClaimButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop(false, true);
                ClaimNoAds();
            });
            AdsButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                if (SingletonMono<GameManager>.instance.IsVIPBenefit())
                {
                    Pop(false, true);
                    reward *= 2;
                    SingletonMono<GameManager>.instance.AddSoftCurrency(reward);
                    List<BoosterManager.eBoosterType> result = ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(1);
                    SingletonMono<PopupManager>.instance.Push("PopupAdsBoosterReward", result, reward);
                }
                else if (SingletonMono<GameManager>.instance.IsInternetAvailable() && SingletonMono<AdsManager>.instance.IsVideoAvaiable())
                {
                    // The callback closes the popup and credits the reward whatever the outcome.
                    // It doubles the reward and grants a booster only when the video ended with no
                    // error.
                    SingletonMono<AdsManager>.instance.ShowVideo((AdsManager.AdsVideoEndError error) =>
                    {
                        Pop(false, true);
                        if (error == AdsManager.AdsVideoEndError.None)
                        {
                            reward *= 2;
                        }
                        SingletonMono<GameManager>.instance.AddSoftCurrency(reward);
                        if (error == AdsManager.AdsVideoEndError.None)
                        {
                            List<BoosterManager.eBoosterType> result = ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(1);
                            SingletonMono<PopupManager>.instance.Push("PopupAdsBoosterReward", result, reward);
                        }
                    });
                }
                else if (!SingletonMono<GameManager>.instance.IsInternetAvailable())
                {
                    // Without internet the popup stays open and only the no-internet notice is
                    // pushed.
                    SingletonMono<PopupManager>.instance.Push("PopupNoInternet", new object[] { null });
                }
                else
                {
                    // Reached when online but with no video ready: the plain reward is paid with
                    // no booster and no result popup.
                    Pop(false, true);
                    SingletonMono<GameManager>.instance.AddSoftCurrency(reward);
                }
            });
            BonusRewardText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.ADS_BONUS, 1);
            OrangeRewardText.text = string.Format("+{0}", reward.ToDisplayString(true));

            if (SingletonMono<GameManager>.instance.IsVIPBenefit())
            {
                AdsText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.VIP);
            }
            else
            {
                AdsText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.ADS);
            }
        }

        private void ClaimNoAds()
        {
            SingletonMono<GameManager>.instance.AddSoftCurrency(mReward);
            if (!SingletonMono<GameManager>.instance.IsVIPBenefit() && !SingletonMono<GameManager>.instance.IsRemoveAds())
            {
                // Only players without VIP or ad removal reach this. They get an interstitial at
                // most once per 180 seconds, measured in ticks from the last stored view time.
                TimeSpan span = new TimeSpan(DateTime.UtcNow.Ticks - SingletonMono<AdsManager>.instance.GetLastTimeViewAds());
                if (SingletonMono<AdsManager>.instance.IsInterstitialAvaiable() && span.TotalSeconds >= 180)
                {
                    SingletonMono<AdsManager>.instance.SetLastTimeViewAds(DateTime.UtcNow.Ticks);
                    SingletonMono<AdsManager>.instance.ShowInterstitial();
                }
            }
            SingletonMono<PopupManager>.instance.Push("PopupAdsBoosterReward", new List<BoosterManager.eBoosterType>(), mReward);
        }

        public override void OnPop()
        {
            base.OnPop();
            SingletonMono<GameManager>.instance.ForceBonus(mRemainBonusTime);
        }
    }
}
