/*
 * Offline-earnings popup. Init reads a BigInteger reward and a booster count from initParams,
 * fills the texts, and wires two buttons that credit the reward through
 * GameManager.AddSoftCurrency. ClaimButton closes and credits. AdsButton does one of three things:
 * it grants the reward plus random boosters (for VIP, or after a video that ends without error),
 * it opens a no-internet popup, or it falls back to a plain claim. OnPop also credits mReward
 * whenever it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupOfflineGold : PopupBase
    {
        public Text BonusRewardText;
        public Text OrangeRewardText;
        public Button ClaimButton;
        public Button AdsButton;
        public Text AdsText;

        /// <summary>
        /// Copy of the reward kept so that OnPop, which receives no init parameters, can credit it.
        /// </summary>
        private BigInteger mReward;

        public override void Init (object[] initParams)
        {
            // as yields null instead of throwing when the first parameter has another type.
            BigInteger reward = initParams [0] as BigInteger;
            int boosterBonus = (int)initParams [1];
            // Clamp the booster count into 1..5: 7 becomes 5, 0 or a negative becomes 1, and 3
            // stays 3.
            boosterBonus = boosterBonus > 5 ? 5 : boosterBonus;
            boosterBonus = boosterBonus < 1 ? 1 : boosterBonus;


            mReward = reward;

            ClaimButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop (false, true);
                GameManager.instance.AddSoftCurrency (reward);
            });

            AdsButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                if (GameManager.instance.IsVIPBenefit()){
                    Pop (false, true);
                    GameManager.instance.AddSoftCurrency(reward);

                    List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (boosterBonus);
                    PopupManager.instance.Push ("PopupAdsBoosterReward", boosterList);
                }  else if (GameManager.instance.IsInternetAvailable() && AdsManager.instance.IsVideoAvaiable ()) {
                    // The reward is credited once the video ends, whatever the outcome; only an
                    // error value of None also grants boosters.
                    AdsManager.instance.ShowVideo ((error) => {
                        Pop (false, true);
                        GameManager.instance.AddSoftCurrency (reward);

                        if (error == AdsManager.AdsVideoEndError.None) {
                            List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (boosterBonus);
                            PopupManager.instance.Push ("PopupAdsBoosterReward", boosterList);                           
                        }
                    });
                } else if (!GameManager.instance.IsInternetAvailable()){
                    // When offline, this popup stays open and nothing is credited, and ClaimButton
                    // remains usable.
                    PopupManager.instance.Push ("PopupNoInternet");
                }else {
                    // When online but no video is ready, the button behaves like ClaimButton.
                    Pop (false, true);
                    GameManager.instance.AddSoftCurrency (reward);
                }
            });

            BonusRewardText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.ADS_BONUS, boosterBonus);

            OrangeRewardText.text = string.Format ("+{0}", reward.ToDisplayString (true));

            // Only VIP changes the ads label; otherwise AdsText keeps the text it already has.
            if (GameManager.instance.IsVIPBenefit()){
                AdsText.text = "VIP";
            }
        }

        public override void OnPop ()
        {
            base.OnPop ();
            GameManager.instance.AddSoftCurrency (mReward);
        }
    }
}
