/*
 * Offers a timed lucky bonus of soft currency plus a specific booster. Init clamps the reward and
 * wires the buttons. Claim pays the base reward and pushes the booster popup with the lucky
 * booster. The ads path doubles the reward and adds a random booster after a successful video, or
 * at once for VIP players. On closing through OnPop, the remaining bonus time from initParams goes
 * back to GameManager.ForceBonus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupLuckyBonus : PopupBase
    {
        public Text BonusRewardText;
        public Text OrangeRewardText;
        public Button ClaimButton;
        public Button AdsButton;
        public Text AdsText;
        public Image BoosterReward;
        public Text TitleText;

        private BigInteger mReward;
        private BoosterManager.eBoosterType mLuckyBooster;
        /// <summary>
        /// Set from initParams in Init and used only in OnPop.
        /// </summary>
        private float mRemainBonusTime;

        public override void Init (object[] initParams)
        {
            BigInteger reward = initParams [0] as BigInteger;
            mLuckyBooster = (BoosterManager.eBoosterType)initParams [1];
            mRemainBonusTime = (float)initParams [2];

            // Rewards below 12 are raised to 12; for example, 5 becomes 12.
            if (reward < 12) {
                reward = 12;
            }

            mReward = reward;

            // The booster's enum value indexes the icon array, so the array order must match the
            // enum.
            BoosterReward.sprite = BoosterManager.instance.UIBoosterIcon [(int)mLuckyBooster];
            BoosterReward.preserveAspect = true;


            // Claim closes the popup and then, through ClaimNoAds, pays mReward and pushes the
            // booster popup.
            ClaimButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop (false, true);
                ClaimNoAds();
            });

            AdsButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                if (GameManager.instance.IsVIPBenefit()){
                    Pop (false, true);
                    // Only the local copy captured by this lambda doubles, so 12 becomes 24 while
                    // mReward stays 12. The lucky booster is placed first, ahead of one random
                    // booster.
                    reward *= 2;
                    GameManager.instance.AddSoftCurrency(reward);

                    List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (1);
                    boosterList.Insert (0, mLuckyBooster);
                    PopupManager.instance.Push ("PopupAdsBoosterReward", boosterList, reward);
                }  else if (GameManager.instance.IsInternetAvailable() && AdsManager.instance.IsVideoAvaiable ()) {
                    AdsManager.instance.ShowVideo ((error) => {
                        Pop (false, true);
                        // The doubled amount and the booster popup need a video with no error. On
                        // an error, only the undoubled reward is paid and no booster popup
                        // appears.
                        if (error == AdsManager.AdsVideoEndError.None) {
                            reward *= 2;
                        }
                        GameManager.instance.AddSoftCurrency (reward);

                        if (error == AdsManager.AdsVideoEndError.None) {
                            List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (1);
                            boosterList.Insert (0, mLuckyBooster);
                            PopupManager.instance.Push ("PopupAdsBoosterReward", boosterList, reward);
                            
                        }
                    });
                } else if (!GameManager.instance.IsInternetAvailable()){
                    PopupManager.instance.Push ("PopupNoInternet");
                }else {
                    // Online but with no video ready, the undoubled reward is paid and no booster
                    // popup is pushed.
                    Pop (false, true);
                    GameManager.instance.AddSoftCurrency (reward);
                }
            });

            TitleText.text = "LUCKY BONUS";

            BonusRewardText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.ADS_BONUS, 1);

            // Shows the amount after the minimum of 12 has been applied.
            OrangeRewardText.text = string.Format ("+{0}", reward.ToDisplayString (true));

            if (GameManager.instance.IsVIPBenefit()){
                AdsText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.VIP);
            } else {
                AdsText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.ADS);
            }
        }

        public override void OnPop ()
        {
            base.OnPop ();
            // Hands the remaining bonus time back, so the bonus timer can carry on from where it
            // stopped.
            GameManager.instance.ForceBonus (mRemainBonusTime);
        }

        private void ClaimNoAds ()
        {
            GameManager.instance.AddSoftCurrency (mReward);

            if (!GameManager.instance.IsVIPBenefit()) {
                if (GameManager.instance.IsRemoveAds ()) {

                } else {
                    // This is the time since the last recorded ad view. An interstitial needs at
                    // least 180 s; for example, a view 100 s ago blocks it.
                    TimeSpan timeAccess = new TimeSpan (DateTime.UtcNow.Ticks - AdsManager.instance.GetLastTimeViewAds ());
                    if (AdsManager.instance.IsInterstitialAvaiable () && timeAccess.TotalSeconds >= 180.0f) {
                        AdsManager.instance.SetLastTimeViewAds (DateTime.UtcNow.Ticks);
                        AdsManager.instance.ShowInterstitial ();
                    }
                }
            }

            // The booster popup is pushed with only the lucky booster and the undoubled reward,
            // whether or not an interstitial was shown.
            List<BoosterManager.eBoosterType> boosterList = new List<BoosterManager.eBoosterType>();
            boosterList.Add (mLuckyBooster);
            PopupManager.instance.Push ("PopupAdsBoosterReward", boosterList, mReward);
        }
    }
}
