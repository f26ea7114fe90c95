/*
 * Shows the reward screen after an enemy is defeated. The screen offers a plain claim or an ad/VIP
 * claim, and it may grant bonus gems. Init displays the single booster passed in, wires both
 * buttons and rolls the lucky-gem bonus, which is added to hard currency right away whether or not
 * the player then claims. The plain claim and OnPop both route through ClaimNoAds, which may show
 * an interstitial for players without VIP or ad removal. The ad button grants the booster only on
 * a VIP account or on a video that ends without error, then pushes PopupBoosterReward.
 */
using RalraLia;
using RalraLia.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupReward : PopupBase
    {
        public Button ClaimButton;
        public Button AdsButton;

        public Text RewardText;
        public Text BonusText;
        public Image[] RewardImage;
        public Text AdsText;

        public override void Init(object[] initParams)
        {
            // initParams[0] is the booster type and initParams[1] the defeated level, which is
            // zero-based because the shown text and the boss check use level + 1.
            BoosterManager.eBoosterType reward = (BoosterManager.eBoosterType)initParams[0];
            int level = (int)initParams[1];

            // The list holds exactly one booster, and the loop below shows one image per entry and
            // hides the rest.
            List<BoosterManager.eBoosterType> boosters = new List<BoosterManager.eBoosterType>();
            boosters.Add(reward);

            for (int i = 0; i < RewardImage.Length; i++)
            {
                if (i < boosters.Count)
                {
                    RewardImage[i].gameObject.SetActive(true);
                    RewardImage[i].sprite = BoosterManager.instance.UIBoosterIcon[(int)boosters[i]];
                    RewardImage[i].preserveAspect = true;
                }
                else
                {
                    RewardImage[i].gameObject.SetActive(false);
                }
            }

            // A lone reward is moved to the centre of its parent.
            if (boosters.Count == 1)
            {
                RewardImage[0].rectTransform.anchoredPosition = Vector2.zero;
            }

            ClaimButton.onClick.AddListener(
                () =>
                {
                    SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);

                    // The popup closes first, and the interstitial check runs after it.
                    Pop();

                    ClaimNoAds();
                }
            );

            AdsButton.onClick.AddListener(
                () =>
                {
                    SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                    
                    // VIP players get the booster at once, with no video.
                    if (GameManager.instance.IsVIPBenefit())
                    {
                        Pop();

                        for (int i = 0; i < boosters.Count; i++)
                        {
                            ManualSingletonMono<BoosterManager>.instance.AddBooster(boosters[i], 1);
                        }

                        PopupManager.instance.Push("PopupBoosterReward", boosters);
                    }
                    else
                    {
                        if (GameManager.instance.IsInternetAvailable() && AdsManager.instance.IsVideoAvaiable())
                        {
                            // The popup closes whatever the video result is; the booster is
                            // granted only when the error is None.
                            AdsManager.instance.ShowVideo((error) =>
                            {
                                Pop();

                                if (error == AdsManager.AdsVideoEndError.None)
                                {
                                    for (int i = 0; i < boosters.Count; i++)
                                    {
                                        ManualSingletonMono<BoosterManager>.instance.AddBooster(boosters[i], 1);
                                    }

                                    PopupManager.instance.Push("PopupBoosterReward", boosters);
                                }

                            });
                        }
                        else if (!SingletonMono<GameManager>.instance.IsInternetAvailable())
                        {
                            // Without internet the reward popup stays open and the no-internet
                            // popup is pushed on top.
                            PopupManager.instance.Push("PopupNoInternet", (object)null);
                        }
                        else
                        {
                            // Online but with no video ready, the popup closes without granting
                            // the booster.
                            Pop();
                        }
                    }
                }
            );

            //random lucky gem
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                BonusText.gameObject.SetActive(true);

                // Unity's integer Random.Range excludes its upper bound, so this gives 2 or 3.
                int gem = UnityEngine.Random.Range(2, 4);

                //not a boss level (every 5)
                if ((level + 1) % 5 != 0)
                {
                    //50% only one gem
                    if (UnityEngine.Random.Range(0, 100) < 50)
                    {
                        // Example: level 4 gives (4 + 1) % 5 == 0, a boss level, so it keeps 2 or
                        // 3 gems; level 3 may drop to 1.
                        gem = 1;
                    }
                }

                // The gems are credited here during Init, before either button is pressed.
                SingletonMono<GameManager>.instance.AddHardCurrency(gem);

                BonusText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.LUCKY_BONUS, gem);
            }
            else
            {
                BonusText.gameObject.SetActive(false);
            }

            // The message shows the one-based level number, level + 1.
            RewardText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.DEFEAT_ENEMY, level + 1);

            // The ad button's label shows the VIP text for VIP players and the double-reward text
            // for everyone else.
            if (SingletonMono<GameManager>.instance.IsVIPBenefit())
            {
                AdsText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.VIP);
            }
            else
            {
                AdsText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.DOUBLE_REWARD);
            }
        }

        IEnumerator CRAutoClose()
        {
            // Waits 10 seconds of scaled game time and then closes the popup.
            yield return new WaitForSeconds(10);

            Pop();
        }

        public override void OnPop()
        {
            // After the base handling, the same interstitial check runs as for the claim button.
            base.OnPop();

            ClaimNoAds();
        }

        /// <summary>
        /// claim reward mean no ads, check interstitial ads here
        /// </summary>
        void ClaimNoAds()
        {
            //full ads here
            if (!GameManager.instance.IsVIPBenefit() && !GameManager.instance.IsRemoveAds() && GameManager.instance.CanShowInter())
            {
                // The interstitial is shown only when VIP, ad removal and CanShowInter all allow
                // it and one is loaded.
                if (AdsManager.instance.IsInterstitialAvaiable())
                {

                    // The current UTC time is stored in ticks before the interstitial is shown.
                    AdsManager.instance.SetLastTimeViewAds(System.DateTime.UtcNow.Ticks);
                    AdsManager.instance.ShowInterstitial();
                }
            }
        }
    }
}
