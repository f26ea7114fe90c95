/*
 * Tracks a repeating cycle of daily rewards read from a config asset, and saves the player's
 * position in it through the save system. SetData restores or creates the saved state. Init then
 * loads the config, numbers its records and calls CheckReward, which pushes the reward popup when
 * the UTC day of year differs from the last claim day. ClaimReward grants the record at the
 * current position, shows the popup that matches its type, stores today and moves to the next
 * record, wrapping to the first after the last. SetData must run before Init or CheckReward,
 * because both read mData.
 */
using System;
using System.Collections.Generic;
using RalraLia;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Idle_Knife
{
    public class DailyRewardManager : Singleton<DailyRewardManager>, ISaveData
    {
        /// <summary>
        /// Persisted state: ClaimedDay is the index of the next record to grant, and LastClaimDay
        /// is the UTC day of year of the last claim, with -1 meaning not set yet.
        /// </summary>
        [System.Serializable]
        public class DailyRewardSaveData
        {
            #region :: Main ::
            public int SAVE_VERSION = 1;
            #endregion

            public int ClaimedDay;
            public int LastClaimDay = -1;
        }
        /// <summary>
        /// ClaimReward maps each value to a grant: Booster_1 to Booster_6 give a fixed booster
        /// kind, while Booster and BoosterChest give random kinds.
        /// </summary>
        public enum DailyRewardType
        {
            Booster = 0,
            Gold = 1,
            Diamond = 2,
            BoosterChest = 3,
            Booster_1 = 4,
            Booster_2 = 5,
            Booster_3 = 6,
            Booster_4 = 7,
            Booster_5 = 8,
            Booster_6 = 9,
            Cooldown_Booster = 10,
        }
        private DailyRewardSaveData mData;
        public DailyRewardConfig Config;
        /// <summary>
        /// Set when the popup is pushed and cleared only at the end of ClaimReward, so repeated
        /// CheckReward calls before the claim do not stack popups.
        /// </summary>
        private bool mIsClaiming;
        public object GetData()
        {
            return mData;
        }

        public void RegisterSaveData()
        {
            // Stored under the key "dailyreward", so the saved JSON comes back through SetData.
            SaveGameManager.instance.RegisterMandatoryData("dailyreward", this);
        }

        public void SetData(string data)
        {
            // Null or empty data starts a fresh cycle at record 0.
            if (string.IsNullOrEmpty(data))
            {
                mData = new DailyRewardSaveData();
            }
            else
            {
                mData = JsonUtility.FromJson<DailyRewardSaveData>(data);
            }

            // A new state counts today as already claimed, so the first popup appears only on a
            // later day of year.
            if (mData.LastClaimDay == -1)
                mData.LastClaimDay = DateTime.UtcNow.DayOfYear;
        }
        
        public void Init()
        {
            Config = Resources.Load<DailyRewardConfig>("Config/DailyRewardConfig");
            // Each record's DayIndex is its list position, which matches the ClaimedDay value that
            // points at it.
            for (int i = 0; i < Config.Record.Count; i++)
            {
                Config.Record[i].DayIndex = i;
            }

            CheckReward();
        }

        public void CheckReward()
        {
            // If ClaimedDay is at or past the record count, no popup is shown, since there is no
            // record to grant.
            if (mData.ClaimedDay >= Config.Record.Count)
                return;
            
            if (DateTime.UtcNow.DayOfYear != mData.LastClaimDay && !mIsClaiming)
            {
                mIsClaiming = true;
                // The popup gets the index of the record that will be granted.
                PopupManager.instance.Push("PopupDailyReward", new object[] { mData.ClaimedDay });
            }
        }

        public int GetClaimedDay()
        {
            return mData.ClaimedDay;
        }

        public void ClaimReward()
        {
            // Requires ClaimedDay to be a valid index, which the wrap at the end of this method
            // keeps true.
            DailyRewardConfigData reward = Config.Record[mData.ClaimedDay];

            switch (reward.Reward)
            {
                case DailyRewardType.Booster:
                    List<BoosterManager.eBoosterType> boosters = BoosterManager.instance.AddRandomBooster(reward.Amount);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Gold:
                    // The balance is read before the currency is added, so the popup can start
                    // from the old amount; the gold comes from the record's Amount times the
                    // current basic stage reward, e.g. Amount 3 with basic reward 361 gives 1083.
                    BigInteger goldBefore = GameManager.instance.GetSoftCurrency();
                    BigInteger goldAmount = reward.Amount * FormularManager.GetBasicReward();
                    PopupManager.instance.Push("PopupOrangeDailyReward", new object[] { goldBefore, goldAmount });
                    GameManager.instance.AddSoftCurrency(goldAmount);
                    break;
                case DailyRewardType.Diamond:
                    PopupManager.instance.Push("PopupDiamondDailyReward", new object[] { GameManager.instance.GetHardCurrency(), reward.Amount });
                    GameManager.instance.AddHardCurrency(reward.Amount);
                    break;
                case DailyRewardType.BoosterChest:
                    // The chest ignores the record's Amount and always grants 10 random boosters.
                    boosters = BoosterManager.instance.AddRandomBooster(10);
                    PopupManager.instance.Push("PopupOpenBoosterChest", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_1:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.BigKnife, reward.Amount);
                    // The popup gets one list entry per booster granted, e.g. Amount 3 gives three
                    // BigKnife entries.
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.BigKnife);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_2:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.Fork, reward.Amount);
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.Fork);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_3:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.Saw, reward.Amount);
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.Saw);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_4:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.Scissor, reward.Amount);
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.Scissor);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_5:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.Shuriken, reward.Amount);
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.Shuriken);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Booster_6:
                    BoosterManager.instance.AddBooster(BoosterManager.eBoosterType.Rocket, reward.Amount);
                    boosters = new List<BoosterManager.eBoosterType>();
                    for (int i = 0; i < reward.Amount; i++)
                        boosters.Add(BoosterManager.eBoosterType.Rocket);
                    PopupManager.instance.Push("PopupAdsBoosterReward", new object[] { boosters });
                    break;
                case DailyRewardType.Cooldown_Booster:
                    CooldownBoosterManager.instance.Unlock();
                    PopupManager.instance.Push("PopupUnlockCooldownBooster", null);
                    break;
            }

            // Claiming stores today and advances the position; with 7 records, claiming at index 6
            // moves to 7, which wraps to 0 and starts the cycle again.
            mData.LastClaimDay = DateTime.UtcNow.DayOfYear;
            mData.ClaimedDay++;
            if (mData.ClaimedDay >= Config.Record.Count)
                mData.ClaimedDay = 0;
            mIsClaiming = false;
        }

        /// <summary>
        /// Returns the record the next claim will grant, not the one last claimed.
        /// </summary>
        public DailyRewardConfigData GetReward()
        {
            return Config.Record[mData.ClaimedDay];
        }
    }
}
