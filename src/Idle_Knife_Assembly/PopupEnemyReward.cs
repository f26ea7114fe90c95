/*
 * Shows the reward for defeating an enemy and pays it through one of three paths. Claim closes the
 * popup and pays the base soft-currency reward, which may show an interstitial ad. The ads button
 * pays the reward plus a random booster after a video, or at once for VIP players. Init may also
 * grant a random hard-currency bonus immediately. Closing through OnPop also pays the base reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using DG.Tweening;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupEnemyReward : PopupBase
    {
        public Button ClaimButton;
        public Button AdsButton;
        public Text RewardText;
        public Text BonusText;
        public Image RewardImage;
        public Text AdsText;

        private BigInteger mReward;

        public override void Init (object[] initParams)
        {
            // The `as` cast yields null if the first parameter is not a BigInteger.
            BigInteger reward = initParams [0] as BigInteger;
            int enemyCounter = (int)initParams [1];

            mReward = reward;
            // The popup closes first, then the reward is paid, with a possible interstitial.
            ClaimButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop (false, true);
				ClaimNoAds();
            });

            AdsButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.SFX_BTN);

                // VIP players skip the video and get the reward plus one random booster straight
                // away.
                if (GameManager.instance.IsVIPBenefit()){
                    Pop (false, true);
                    GameManager.instance.AddSoftCurrency(reward);

                    List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (1);
                    PopupManager.instance.Push ("PopupBoosterReward", boosterList);
                }  else if (GameManager.instance.IsInternetAvailable() && AdsManager.instance.IsVideoAvaiable ()) {
                    // The reward is paid even if the video fails. The booster and its popup come
                    // only when the video ends with no error.
                    AdsManager.instance.ShowVideo ((error) => {
                        Pop (false, true);
                        GameManager.instance.AddSoftCurrency (reward);
                        if (error == AdsManager.AdsVideoEndError.None) {
                            List<BoosterManager.eBoosterType> boosterList = BoosterManager.instance.AddRandomBooster (1);
                            PopupManager.instance.Push ("PopupBoosterReward", boosterList);
                        }
                    });
                } 
                else if (!GameManager.instance.IsInternetAvailable()){
                    PopupManager.instance.Push ("PopupNoInternet");
                }else {
                    Pop (false, true);
                    GameManager.instance.AddSoftCurrency (reward);
                }
            });

            // There is a 50% chance of a hard-currency bonus. It is granted right here, whichever
            // button is pressed later.
            if (UnityEngine.Random.Range (0, 100) < 50) {
                BonusText.gameObject.SetActive (true);
                // The integer Range excludes its upper bound, so the bonus is 2 or 3.
                int hardCurrencyReward = UnityEngine.Random.Range (2, 4);
                // Every fifth defeat keeps the 2 or 3. For example, enemyCounter 4 is the fifth
                // enemy, so the drop to 1 cannot apply. Other defeats drop to 1 with a 25% chance.
                if ((enemyCounter + 1) % 5 != 0 && UnityEngine.Random.Range (0, 100) < 25) {
                    hardCurrencyReward = 1;
                }

                GameManager.instance.AddHardCurrency (hardCurrencyReward);
                BonusText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.LUCKY_BONUS, hardCurrencyReward);
            } else {
                BonusText.gameObject.SetActive (false);
            }

            RewardText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.DEFEAT_ENEMY, enemyCounter + 1);

            if (GameManager.instance.IsVIPBenefit()){
                AdsText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.BONUS_BOOSTER, 1);
            }else {
                AdsText.GetComponent<LocalizationText> ().SetStringID (eLocalizationID.ADS_BONUS, 1);
            }
        }

        /// <summary>
        /// Closes the popup after ten seconds once it is started as a coroutine.
        /// </summary>
        IEnumerator CRAutoClose ()
        {
            yield return new WaitForSeconds (10.0f);
            Pop (false, true);
        }

		/// <summary>
		/// Closing through OnPop still pays the base reward through ClaimNoAds.
		/// </summary>
		public override void OnPop()
		{
			base.OnPop ();
			ClaimNoAds ();
		}

        private void ClaimNoAds ()
        {
            GameManager.instance.AddSoftCurrency (mReward);

			// An interstitial is shown only for non-VIP players without ad removal, when
			// GameManager allows it and one is loaded. The view time is recorded before it shows.
			if (!GameManager.instance.IsVIPBenefit()) {
				if (GameManager.instance.IsRemoveAds ()) {

				}else {
					if (GameManager.instance.CanShowInter()) {                
						if (AdsManager.instance.IsInterstitialAvaiable ()) {
							AdsManager.instance.SetLastTimeViewAds (DateTime.UtcNow.Ticks);
							AdsManager.instance.ShowInterstitial ();                       
						}
					}
				}
            }
        }
    }
}
