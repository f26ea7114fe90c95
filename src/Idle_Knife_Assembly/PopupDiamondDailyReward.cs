/*
 * Shows a daily diamond reward as flying icons and counts the displayed balance up from the old
 * amount to the new one as each icon lands. Init reads the old balance and the reward from
 * initParams, shows up to RewardImage.Length icons with staggered pop-in tweens, and sends each
 * one along a path to HardCurrencyIcon. Each arrival calls OnDiamondMoveDone, which advances the
 * shared counter and updates the text. The claim button stays disabled until the counter reaches
 * the number of icons shown.
 */
using System;
using UnityEngine;
using RalraLia;
using DG.Tweening;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupDiamondDailyReward : PopupBase
    {
        public Button ClaimButton;
        public Image[] RewardImage;
        public Text HardCurrencyText;
        public Image HardCurrencyIcon;

        /// <summary>
        /// Icons that have landed so far, against the number of icons shown; their ratio sets how
        /// much of the reward the text displays.
        /// </summary>
        private int mRewardCounter = 0;
        private int mRewardCounterMax = 0;

        private int mOriginalDiamond = 0;
        private int mTargetDiamond = 0;
        private int mRewardDiamond = 0;

        public override void Init (object[] initParams)
        {
            mOriginalDiamond = (int)initParams [0];
            mRewardDiamond = (int)initParams [1];
            mTargetDiamond = mOriginalDiamond + mRewardDiamond;

            HardCurrencyText.text = mOriginalDiamond.ToString ();

            // One icon is shown per diamond, up to the array length; a reward of 2 with 5 images
            // shows images 0 and 1 and hides 2 to 4.
            for (int i = 0; i < RewardImage.Length; i++) {
                if (i < mRewardDiamond) {
                    mRewardCounterMax = i + 1;
                    RewardImage [i].transform.localScale = Vector3.zero;

                    RewardImage [i].rectTransform.anchoredPosition = new Vector2 
                    (UnityEngine.Random.Range (-300.0f, 300.0f), UnityEngine.Random.Range (-300.0f, 300.0f));
                    // The transform is copied to a local so each callback moves its own icon
                    // rather than reading the shared loop variable.
                    var diamond = RewardImage [i].transform;
                    // The random 1.0 to 1.5 s delay staggers the icons so they do not all pop in
                    // together.
                    RewardImage [i].transform.DOScale (1.0f, 0.3f).SetEase (Ease.OutBack).SetDelay (UnityEngine.Random.Range (1.0f, 1.5f)).OnComplete 
                    (() => {
                        // The detour point lies within 300 units of the icon, so the linear path
                        // bends before it heads to the currency icon.
                        Vector3 randomPos = diamond.position + (Vector3)UnityEngine.Random.insideUnitCircle * 300.0f;

                        Vector3[] path = { 
                                diamond.position,
                                randomPos,
                                HardCurrencyIcon.transform.position
                            }; 
                        diamond.DOPath (path, 0.8f, 
                            PathType.Linear, PathMode.Full3D, 10, null).SetEase (Ease.OutCubic).SetDelay (0.5f).OnComplete (
                            () => {
                                // The icon is destroyed before the counter moves, so each icon
                                // counts exactly once.
                                Destroy (diamond.gameObject);
                                OnDiamondMoveDone ();
                            }
                        );                        

                    });
                } else {
                    RewardImage [i].gameObject.SetActive (false);
                }


            }
            // Disabled here; only OnDiamondMoveDone enables it, once the last icon lands.
            ClaimButton.interactable = false;

            ClaimButton.onClick.AddListener (() => {
                SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop (false, true);
            });
        }

        public override void Pop (bool byBackKey, bool closeEffect = true)
        {
            // Guards against a second call destroying the object or notifying PopupManager twice.
            if (mIsClosing)
                return;

            mIsClosing = true;

            PopupManager.instance.OnPop ();

            // OnPop runs only when the popup is closed by the back key.
            if (byBackKey)
                OnPop ();

            if (closeEffect) {
                if (BG != null) {
                    BG.DOScale (0.5f, 0.2f).SetEase (Ease.InBack).OnComplete (() => {
                        Destroy (gameObject);
                    });
                } else {
                    Destroy (gameObject);
                }
            } else
                Destroy (gameObject);
        }

        private void OnDiamondMoveDone ()
        {
            SoundManager.instance.PlaySFX (SoundManager.SOUND_SFX.DIAMOND_GAIN_SINGLE);
            mRewardCounter++;
            // Integer division shows a proportional part of the reward. With 10 original, a reward
            // of 10 and 5 icons, the second landing shows 10 + 10*2/5 = 14, and the last shows 20.
            HardCurrencyText.text = (mOriginalDiamond + mRewardDiamond * mRewardCounter / mRewardCounterMax).ToString ();
            // Killing the running tween and resetting the scale lets rapid landings restart the
            // bounce from scale 1.
            HardCurrencyText.transform.DOKill ();
            HardCurrencyText.transform.localScale = Vector3.one;
            HardCurrencyText.transform.DOScale (1.5f, 0.4f).SetEase (Ease.OutCubic).OnComplete (() => {
                HardCurrencyText.transform.DOScale (1.0f, 0.3f);
            });
            if (mRewardCounter >= mRewardCounterMax) {
                ClaimButton.interactable = true;
            }
        }
    }
}
