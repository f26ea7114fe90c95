/*
 * Shows the boosters and soft currency won from a time boss; closing it, by button or back key,
 * adds the currency and moves TimeBossManager to its next level.
 */
using System.Collections.Generic;
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupTimeBossReward : PopupBase
    {
        public Button ClaimButton;
        public Image[] RewardImage;
        public Text SoftCurrencyText;

        private BigInteger mReward;

        public override void Init(object[] initParams)
        {
            // the boosters are already added by CoconutController
            List<BoosterManager.eBoosterType> boosters = initParams[0] as List<BoosterManager.eBoosterType>;
            // The amount must be a BigInteger; the as cast gives null for anything else.
            mReward = initParams[1] as BigInteger;

            for (int i = 0; i < RewardImage.Length; i++)
            {
                // Images past the booster count are hidden; boosters past the image count are not
                // shown.
                RewardImage[i].gameObject.SetActive(i < boosters.Count);
                if (i < boosters.Count)
                {
                    RewardImage[i].sprite = BoosterManager.instance.UIBoosterIcon[(int)boosters[i]];
                    RewardImage[i].preserveAspect = true;
                }
            }
            // With one decimal, 1234 shows as "+1.2K".
            SoftCurrencyText.text = string.Format("+{0}", mReward.ToDisplayString(true));

            ClaimButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                // Pop() takes the no-back-key path, so OnPop does not claim as well and Claim runs
                // once; the back key instead claims through OnPop.
                Pop();
                Claim();
            });
        }

        public override void OnPop()
        {
            base.OnPop();
            Claim();
        }

        private void Claim()
        {
            GameManager.instance.AddSoftCurrency(mReward);
            SingletonMono<TimeBossManager>.instance.NextLevel();
        }
    }
}
