/*
 * Shows the daily reward track, filling each day element from the DailyRewardManager config record
 * at the same index. The current reward is claimed through the claim button and again in OnPop.
 */
using UnityEngine;
using UnityEngine.UI;
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    public class PopupDailyReward : PopupBase
    {
        public DailyRewardElement[] RewardDay;
        public Button ClaimButton;

        public override void Init(object[] initParams)
        {
            var Config = Singleton<DailyRewardManager>.instance.Config;
            int claimedDay = Singleton<DailyRewardManager>.instance.GetClaimedDay();

            // Config.Record must hold at least as many entries as there are day elements.
            for (int i = 0; i < RewardDay.Length; ++i)
            {
                RewardDay[i].RewardIcon.sprite = Config.Record[i].Icon;
                RewardDay[i].RewardIcon.preserveAspect = true;
                // The day at claimedDay is tinted yellow and every other day blue; with claimedDay
                // 2, the third element is highlighted.
                RewardDay[i].GetComponent<Image>().color = i == claimedDay ? new Color(1f, 0.9137f, 0, 1) : new Color(0, 0.47f, 1f, 1);
                // Days before claimedDay read as claimed, and the rest show their 1-based number,
                // so index 2 reads as day 3.
                if (i < claimedDay)
                {
                    RewardDay[i].DayText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.CLAIMED);
                }
                else
                {
                    RewardDay[i].DayText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.DAY, i + 1);
                }
                RewardDay[i].AmountText.text = string.Format("{0}", Config.Record[i].Amount);
                // Gold and booster chest rewards hide the amount text; any other reward type keeps
                // it visible.
                switch (Config.Record[i].Reward)
                {
                    case DailyRewardManager.DailyRewardType.BoosterChest:
                        RewardDay[i].AmountText.gameObject.SetActive(false);
                        break;
                    case DailyRewardManager.DailyRewardType.Gold:
                        RewardDay[i].AmountText.gameObject.SetActive(false);
                        break;
                }
            }

            ClaimButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                Pop(false, true);
                var reward = Singleton<DailyRewardManager>.instance.GetReward();
                Singleton<DailyRewardManager>.instance.ClaimReward();
            });
        }

        /// <summary>
        /// Runs the base handling, then fetches and claims the current reward through
        /// DailyRewardManager.
        /// </summary>
        public override void OnPop()
        {
            base.OnPop();
            var reward = Singleton<DailyRewardManager>.instance.GetReward();
            Singleton<DailyRewardManager>.instance.ClaimReward();
        }
    }
}
