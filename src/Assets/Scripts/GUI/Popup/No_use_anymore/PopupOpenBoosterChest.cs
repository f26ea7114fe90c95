/*
 * Shows the boosters a chest yielded. Init collapses the incoming booster list into per-type
 * counts, fills one reward slot per distinct type with its icon and an "x" count, and scales each
 * icon in on a staggered timer. The claim button stays disabled until the last icon finishes, then
 * closes the popup through Pop, which ignores a second close and shrinks the background before
 * destroying the object.
 */
using RalraLia;
using RalraLia.Localization;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupOpenBoosterChest : PopupBase
    {
        public Button ClaimButton;

        public GridLayoutGroup GroupLayout;

        public GameObject[] RewardHolder;
        public Image[] RewardImage;
        public Text[] RewardAmount;

        public override void Init(object[] initParams)
        {
            // initParams[0] must be a list of booster types; repeats of a type are allowed and
            // become that type's count.
            List<BoosterManager.eBoosterType> boosters = initParams[0] as List<BoosterManager.eBoosterType>;

            // Tally per type: for example, [A, B, A] gives A→2 and B→1, so two slots show x2 and
            // x1.
            Dictionary<BoosterManager.eBoosterType, int> rewardDict = new Dictionary<BoosterManager.eBoosterType, int>();
            for (int i = 0; i < boosters.Count; i++)
            {
                if (!rewardDict.ContainsKey(boosters[i]))
                {
                    rewardDict[boosters[i]] = 1;
                }
                else
                {
                    rewardDict[boosters[i]]++;
                }
            }

            int size = rewardDict.Count;
            int index = 0;
            // Each distinct type takes the next slot, so there must be no more distinct types than
            // entries in RewardHolder, RewardImage and RewardAmount.
            foreach (var pair in rewardDict)
            {
                RewardHolder[index].gameObject.SetActive(true);

                RewardImage[index].sprite = ManualSingletonMono<BoosterManager>.instance.BoosterIcon[(int)pair.Key];
                RewardImage[index].preserveAspect = true;
                // Starting at zero scale keeps the icon hidden until its tween runs.
                RewardImage[index].transform.localScale = Vector3.zero;

                RewardAmount[index].text = "x" + pair.Value;

                if (index == size - 1)
                {
                    // The delay is 0.9s for slot 0, 1.5s for slot 1 and 2.1s for slot 2, so icons
                    // appear 0.6s apart; only the final slot's tween re-enables the claim button.
                    RewardImage[index].transform.DOScale(1f, .3f).SetDelay(.6f + index * .3f * 2 + .3f).SetEase(Ease.OutBack)
                            .OnComplete(() =>
                            {
                                ClaimButton.interactable = true;
                            })
                    ;
                }
                else
                {
                    RewardImage[index].transform.DOScale(1f, .3f).SetDelay(.6f + index * .3f * 2 + .3f).SetEase(Ease.OutBack);
                }

                index++;
            }

            for (int i = index; i < RewardHolder.Length; i++)
            {
                RewardHolder[i].gameObject.SetActive(false);
            }

            GroupLayout.constraintCount = (size == 4 ? 2 : 3);

            // The button stays disabled until the last icon's tween completes; with an empty list
            // no tween runs, so it is never re-enabled.
            ClaimButton.interactable = false;
            ClaimButton.onClick.AddListener(
                 () =>
                 {
                     SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);

                     Pop();
                 }
                              );
        }

        public override void Pop(bool byBackKey, bool closeEffect = true)
        {
            // mIsClosing makes repeated calls no-ops once closing has begun.
            if (mIsClosing)
            {
                return;
            }
            mIsClosing = true;

            PopupManager.instance.OnPop();

            if (byBackKey)
            {
                OnPop();
            }

            // With the effect and a BG, BG shrinks to half size over 0.2s before the object is
            // destroyed; otherwise destruction is immediate.
            if (closeEffect)
            {
                if (BG != null)
                {
                    BG.DOScale(.5f, .2f).SetEase(Ease.InBack).OnComplete(delegate
                    {
                        Destroy(gameObject);
                    });
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
