/*
 * Shows ad rewards as a grid of booster icons with counts. When an orange amount is also passed,
 * oranges fly into the currency counter. initParams[0] is the booster list, and the optional
 * initParams[1] is the orange reward. The counter starts below the balance by that reward and
 * climbs as each orange lands. The claim button unlocks when the last icon appears or the last
 * orange lands.
 */
using RalraLia;
using RalraLia.Localization;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Idle_Knife
{
    public class PopupAdsBoosterReward : PopupBase
    {
        public Button ClaimButton;
        public GridLayoutGroup GroupLayout;
        public GameObject[] RewardHolder;

        public Image[] RewardImage;
        public Text[] RewardAmount;
        public Image[] OrangeImage;
        public Text SoftCurrencyText;
        public Image SoftCurrencyIcon;
        public Text TittleText;
        int mRewardCounter;
        BigInteger mOriginalOrange;
        BigInteger mRewardOrange = 0;

        public override void Init(object[] initParams)
        {
            List<BoosterManager.eBoosterType> boosterType = initParams[0] as List<BoosterManager.eBoosterType>;
            // An empty booster list gets the bonus title instead of the booster title.
            TittleText.text = boosterType.Count == 0 ? "BONUS REWARD" : "BOOSTER REWARD";
            if (initParams.Length >= 2)
            {
                mRewardOrange = (initParams[1] as BigInteger);
                // Subtracting the reward from the current balance gives the starting value that
                // the counter climbs up from.
                mOriginalOrange = SingletonMono<GameManager>.instance.GetSoftCurrency() - mRewardOrange;
                SoftCurrencyText.text = mOriginalOrange.ToDisplayString(true);
                for (int i = 0; i < OrangeImage.Length; ++i)
                {
                    OrangeImage[i].transform.localScale = Vector3.zero;
                    // Each orange starts hidden at a random spot within 300 units of its anchor on
                    // both axes.
                    OrangeImage[i].rectTransform.anchoredPosition = new Vector2(Random.Range(-300f, 300f), Random.Range(-300f, 300f));
                    // The transform is captured here because the callbacks run later, after the
                    // shared loop variable i has moved on.
                    Transform tf = OrangeImage[i].transform;
                    // After a random 1 to 1.5 second wait, the orange pops in over 0.3 seconds. It
                    // then waits 0.5 seconds and curves to the icon over 0.8 seconds through a
                    // point 400 units from the icon.
                    OrangeImage[i].transform.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(Random.Range(1f, 1.5f)).OnComplete(() =>
                    {
                        Vector3 middle = SoftCurrencyIcon.transform.position + (Vector3)Random.insideUnitCircle.normalized * 400;
                        Vector3[] paths = new Vector3[] { tf.position, middle, SoftCurrencyIcon.transform.position };
                        tf.DOPath(paths, 0.8f).SetEase(Ease.InBack).SetDelay(0.5f).OnComplete(() =>
                        {
                            Destroy(tf.gameObject);
                            OnOrangeMoveDone();
                        });
                    });
                }
            }
            else
            {
                SoftCurrencyText.gameObject.SetActive(false);
                for (int i = 0; i < OrangeImage.Length; ++i)
                {
                    OrangeImage[i].gameObject.SetActive(false);
                }
            }

            // Duplicate types collapse into one slot with a count; two of one type and one of
            // another give slots x2 and x1.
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
                // Only the last icon's tween unlocks the claim button. The delay is 0.9 plus 0.6
                // times the slot index, giving 0.9, 1.5 and 2.1 seconds for three slots.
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

            // Slots beyond the number of distinct boosters are hidden.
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
        /// Replaces the base close. A repeated call returns at once via mIsClosing, and
        /// PopupManager is told. OnPop runs only for the back key, and with closeEffect the
        /// background shrinks before destruction.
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

        /// <summary>
        /// Called once per landed orange, each adding an equal share of the reward; 100 over 10
        /// images adds 10 per landing.
        /// </summary>
        private void OnOrangeMoveDone()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.ORANGE_GAIN_SINGLE);
            ++mRewardCounter;
            mOriginalOrange += mRewardOrange / OrangeImage.Length;
            SoftCurrencyText.text = mOriginalOrange.ToDisplayString(true);
            // Stopping the running pulse and resetting the scale keeps pulses from stacking when
            // oranges land close together.
            SoftCurrencyText.transform.DOKill(false);
            SoftCurrencyText.transform.localScale = Vector3.one;
            SoftCurrencyText.transform.DOScale(1.5f, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
            {
                SoftCurrencyText.transform.DOScale(1f, 0.3f);
            });

            if (mRewardCounter >= OrangeImage.Length)
            {
                ClaimButton.interactable = true;
            }
        }
    }
}
