/*
 * Animates the daily orange reward: the reward images pop in, fly to the soft-currency icon and
 * add their shares to the counter one by one. Init reads the starting and reward amounts and
 * schedules the tweens. Each tween ends in OnOrangeMoveDone, which counts arrivals in
 * mRewardCounter and unlocks ClaimButton after the last one. Claiming closes the popup through the
 * guarded Pop.
 */
using RalraLia;
using RalraLia.Localization;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupOrangeDailyReward : PopupBase
    {
        public Button ClaimButton;

        public Image[] RewardImage;
        public Text SoftCurrencyText;
        public Image SoftCurrencyIcon;

        int mRewardCounter = 0;
        BigInteger mOriginalOrange;
        BigInteger mRewardOrange;

        public override void Init(object[] initParams)
        {
            // Slot 0 holds the amount shown first and slot 1 the total to add; both are read with
            // as casts and become null for any other type.
            mOriginalOrange = initParams[0] as BigInteger;
            mRewardOrange = initParams[1] as BigInteger;

            SoftCurrencyText.text = mOriginalOrange.ToDisplayString(true);

            for (int i = 0; i < RewardImage.Length; i++)
            {
                RewardImage[i].transform.localScale = Vector3.zero;

                // Images start hidden at zero scale and are scattered up to 300 units from their
                // anchor on each axis.
                RewardImage[i].rectTransform.anchoredPosition = new Vector2(UnityEngine.Random.Range(-300f, 300f), UnityEngine.Random.Range(-300f, 300f));

                Transform orange = RewardImage[i].transform;
                // Each image waits a random 1 to 1.5 s before it grows, and the flight starts 0.5
                // s after it reaches full size, so arrivals land at staggered times.
                RewardImage[i].transform.DOScale(1f, .3f).SetDelay(UnityEngine.Random.Range(1f, 1.5f)).SetEase(Ease.OutBack).OnComplete(
                            () =>
                            {
                                // The path bends through a random point 400 units from the icon
                                // and ends on the icon itself.
                                Vector3 mid = SoftCurrencyIcon.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * 400f;
                                Vector3[] path = new Vector3[] { orange.position, mid, SoftCurrencyIcon.transform.position };

                                orange.DOPath(path, .8f, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.OutCubic)
                                .SetDelay(.5f)
                                .OnComplete(() =>
                                {
                                    Destroy(orange.gameObject);

                                    OnOrangeMoveDone();
                                });
                            }
                );
            }

            // The button unlocks only after all images have arrived; an empty RewardImage array
            // leaves it locked.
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
            // mIsClosing stops a second call from notifying PopupManager or starting another
            // destroy.
            if (mIsClosing)
            {
                return;
            }
            mIsClosing = true;

            PopupManager.instance.OnPop();

            // A back-key close additionally runs OnPop; a close from the button does not.
            if (byBackKey)
            {
                OnPop();
            }

            if (closeEffect)
            {
                if (BG != null)
                {
                    // With a background, destruction waits for the 0.2 s shrink to finish;
                    // otherwise the object goes at once.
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

        void OnOrangeMoveDone()
        {
            SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.ORANGE_GAIN_SINGLE);

            ++mRewardCounter;
            // For example, a reward of 100 split over 4 images shows the counter rising by 25 at
            // each arrival.
            mOriginalOrange += mRewardOrange / RewardImage.Length;

            SoftCurrencyText.text = mOriginalOrange.ToDisplayString(true);

            // Resetting before each pulse keeps rapid arrivals from stacking their scale tweens on
            // the text.
            DOTween.Kill(SoftCurrencyText.transform);
            SoftCurrencyText.transform.localScale = Vector3.one;
            SoftCurrencyText.transform.DOScale(1.5f, .4f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                SoftCurrencyText.transform.DOScale(1, .3f);
            });

            // Here the final value stays the accumulated sum; the text is not reread from the
            // game's currency.
            if (mRewardCounter >= RewardImage.Length)
            {
                ClaimButton.interactable = true;
            }
        }
    }
}
