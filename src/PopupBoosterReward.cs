/*
 * Shows a grid of booster rewards. The list in initParams[0] is grouped into one slot per distinct
 * type with its count. Icons scale in one after another, and the claim button stays locked until
 * the last icon has appeared. Pop replaces the base close with its own sequence.
 */
using RalraLia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RalraLia.Localization;
using TMPro;

namespace Idle_Knife
{
    public class PopupBoosterReward : PopupBase
    {
        public Button ClaimButton;
        public GridLayoutGroup GroupLayout;
        public GameObject[] RewardHolder;

        public Image[] RewardImage;
        public Text[] RewardAmount;

        public override void Init(object[] initParams)
        {
            List<BoosterManager.eBoosterType> boosterType = initParams[0] as List<BoosterManager.eBoosterType>;

            // Counts repeats; a three-entry list with one type twice yields two slots, x2 and x1.
            Dictionary<BoosterManager.eBoosterType, int> boosters = new Dictionary<BoosterManager.eBoosterType, int>();
            for (int i = 0; i < boosterType.Count; ++i)
            {
                if (!boosters.ContainsKey(boosterType[i]))
                {
                    boosters[boosterType[i]] = 1;
                }
                else
                {
                    boosters[boosterType[i]] += 1;
                }
            }

            int rewardCount = boosters.Count;
            int counter = 0;
            foreach (var pair in boosters)
            {
                RewardHolder[counter].gameObject.SetActive(true);
                RewardImage[counter].sprite = ManualSingletonMono<BoosterManager>.instance.BoosterIcon[(int)pair.Key];
                RewardImage[counter].preserveAspect = true;
                RewardImage[counter].transform.localScale = Vector3.zero;
                RewardAmount[counter].text = "x" + pair.Value;
                // The final slot has the longest delay, so its completion marks the end of the
                // sequence; delays run 0.9, 1.5 and 2.1 seconds for slots 0 to 2.
                if (counter == rewardCount - 1)
                {
                    RewardImage[counter].transform.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(0.6f + counter * 0.3f * 2 + 0.3f).OnComplete(() =>
                    {
                        ClaimButton.interactable = true;
                    });
                }
                else
                {
                    RewardImage[counter].transform.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(0.6f + counter * 0.3f * 2 + 0.3f);
                }
                ++counter;
            }

            // Unused slots are hidden; RewardHolder, RewardImage and RewardAmount need at least as
            // many entries as there are distinct types.
            for (int i = counter; i < RewardHolder.Length; ++i)
            {
                RewardHolder[i].gameObject.SetActive(false);
            }

            // Four distinct rewards set the grid constraint count to 2, and any other count sets
            // it to 3.
            GroupLayout.constraintCount = (rewardCount == 4) ? 2 : 3;
            ClaimButton.interactable = false;
            ClaimButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop(false, true);
            });
        }

        /// <summary>
        /// mIsClosing makes repeated calls return at once. OnPop runs only when the popup is closed
        /// with the back key, so the claim button path skips it.
        /// </summary>
        public override void Pop(bool byBackKey, bool closeEffect = true)
        {
            if (mIsClosing)
                return;
            mIsClosing = true;

            SingletonMono<PopupManager>.instance.OnPop();

            if (byBackKey)
            {
                OnPop();
            }

            // With the effect, the background shrinks to half size over 0.2 seconds before the
            // object is destroyed; without a background, the object is destroyed at once.
            if (closeEffect)
            {
                if (BG != null)
                    BG.DOScale(0.5f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
                    {
                        Destroy(gameObject);
                    });
                else
                    Destroy(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
