/*
 * Tracks daily quests through per-type progress counters fed by game events and per-quest claim
 * flags checked against one of two quest configs. Init loads both configs, sizes the saved arrays,
 * subscribes progress handlers and calls CheckNewDay, which resets everything on a new UTC day;
 * SetData must run first. CheckFinish turns met requirements into claimable quests. ClaimQuest
 * pays the reward and itself counts as quest progress. EventQuestUpdated tells listeners when
 * quests or their claim state change.
 */
using System;
using System.Collections.Generic;
using RalraLia;
using UnityEngine;
namespace Idle_Knife
{
    public class DailyQuestManager : Singleton<DailyQuestManager>, ISaveData
    {
        public class DailyQuestSaveData
        {
            public int SAVE_VERSION = 1;
            // progress index match with eDailyQuestType
            public long[] ProgressData;
            public bool[] ClaimedData;
            /// <summary>
            /// Starts at -1 so the first CheckNewDay always sees a different day, since DayOfYear
            /// runs from 1 to 366.
            /// </summary>
            public int CurrentDay = -1;
            public bool Is5Quest;
        }

        private DailyQuestSaveData mData;

        public static Action EventQuestUpdated;
        
        private DailyQuestConfig Daily4Config;
        private DailyQuestConfig Daily5Config;
        
        public object GetData()
        {
            return mData;
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("dailyquest", this);
        }

        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                mData = new DailyQuestSaveData();
            }
            else
            {
                mData = JsonUtility.FromJson<DailyQuestSaveData>(data);
            }
        }

        /// <summary>
        /// The five-quest config is picked for a day once the time boss is unlocked; ClaimedData
        /// and quest ids index this config's records.
        /// </summary>
        public DailyQuestConfig Config => mData.Is5Quest ? Daily5Config : Daily4Config;

        public DailyQuestConfigData[] ConfigData => Config.Record;

        private BoosterManager.eBoosterType[] mBoosterCache;
        
        /// <summary>
        /// Returns the reward booster type rolled for a quest slot, which is rerolled each new day.
        /// </summary>
        public BoosterManager.eBoosterType GetBoosterForQuest(int index)
        {
            return mBoosterCache[index];
        }

        public bool Is5Daily => mData.Is5Quest;

        public void Init()
        {
            Daily4Config = Resources.Load<DailyQuestConfig>("Config/DailyQuestConfig");
            Daily5Config = Resources.Load<DailyQuestConfig>("Config/DailyQuestConfig2");

            int num = (int)eDailyQuestType.NUM;
            // Array.Resize keeps existing values and pads new slots with zero, so progress
            // survives when quest types are added.
            if (mData.ProgressData == null)
            {
                mData.ProgressData = new long[num];
            }

            else if (mData.ProgressData.Length != num)
            {
                Array.Resize(ref mData.ProgressData, num);
            }

            if (mData.ClaimedData == null)
            {
                // Claim flags follow the active config's record count rather than the number of
                // quest types.
                mData.ClaimedData = new bool[ConfigData.Length];
            }
            else if (mData.ClaimedData.Length != ConfigData.Length)
            {
                Array.Resize(ref mData.ClaimedData, ConfigData.Length);
            }

            // Claimability is not saved, so after a load every quest reads as unclaimable until
            // CheckFinish runs.
            mCanClaim = new bool[mData.ClaimedData.Length];

            // Each of these events adds one to its counter, and none of them calls CheckFinish.
            SingletonMono<KnifeManager>.instance.EventOnTap += () => { AddProgress(eDailyQuestType.Tap, 1); };
            SingletonMono<TimeBossManager>.instance.EventEnteredTimeBoss += () =>
            {
                AddProgress(eDailyQuestType.JoinTimeBoss, 1);
            };
            SingletonMono<GameManager>.instance.EventOnLevelUp += () =>
            {
                AddProgress(eDailyQuestType.CompleteLevel, 1);
            };
            ManualSingletonMono<BoosterManager>.instance.EventOnUseBooster += (_type) =>
            {
                AddProgress(eDailyQuestType.UseSkill, 1);
            };

            CheckNewDay();

            // Rolled after CheckNewDay, so this roll replaces any made by a day change during
            // Init; it falls back to Rocket when no booster comes back.
            mBoosterCache = new BoosterManager.eBoosterType[mData.ProgressData.Length];
            for (int i = 0; i < mBoosterCache.Length; i++)
            {
                List<BoosterManager.eBoosterType> list = ManualSingletonMono<BoosterManager>.instance.GetRandomBooster(1);
                mBoosterCache[i] = list.Count > 0 ? list[0] : BoosterManager.eBoosterType.Rocket;
            }
        }

        public void CheckNewDay()
        {
            if (mData.CurrentDay != DateTime.UtcNow.DayOfYear)
            {
                // Chooses today's config before ClaimedData is resized to that config's record
                // count.
                mData.Is5Quest = SingletonMono<TimeBossManager>.instance.IsTimeBossUnlock();
                mData.CurrentDay = DateTime.UtcNow.DayOfYear;
                Array.Resize(ref mData.ClaimedData, ConfigData.Length);
                mCanClaim = new bool[mData.ClaimedData.Length];

                // A new day clears every counter and claim, so quests never carry over.
                for (int i = 0; mData.ProgressData != null && i < mData.ProgressData.Length; i++)
                {
                    mData.ProgressData[i] = 0;
                }

                for (int i = 0; mData.ClaimedData != null && i < mData.ClaimedData.Length; i++)
                {
                    mData.ClaimedData[i] = false;
                    mCanClaim[i] = false;
                }

                mBoosterCache = new BoosterManager.eBoosterType[mData.ProgressData.Length];
                for (int i = 0; i < mBoosterCache.Length; i++)
                {
                    List<BoosterManager.eBoosterType> list = ManualSingletonMono<BoosterManager>.instance.GetRandomBooster(1);
                    mBoosterCache[i] = list.Count > 0 ? list[0] : BoosterManager.eBoosterType.Rocket;
                }
                
                if (EventQuestUpdated != null)
                {
                    EventQuestUpdated.Invoke();
                }
            }
        }

        public long GetProgress(eDailyQuestType _type)
        {
            // NUM is the count marker rather than a real slot, so it reads as zero instead of
            // indexing past the array.
            if (_type == eDailyQuestType.NUM)
            {
                return 0;
            }
            
            return mData.ProgressData[(int) _type];
        }

        public long GetRequirement(int id)
        {
            return Config.Record[id].RequirementValue;
        }

        private bool[] mCanClaim;
        
        public bool CanClaim(int id)
        {
            // A quest is claimable only when CheckFinish has flagged it and it has not been
            // claimed yet.
            return !mData.ClaimedData[id] && mCanClaim[id];
        }

        public bool IsClaimed(int id)
        {
            return mData.ClaimedData[id];
        }

        public void AddProgress(eDailyQuestType _type, long amount)
        {
            mData.ProgressData[(int) _type] += amount;
        }

        public bool ClaimQuest(int id)
        {
            if (!CanClaim(id))
            {
                return false;
            }

            // Marked claimed before the reward is granted, so a second call returns false.
            mData.ClaimedData[id] = true;

            switch (Config.Record[id].RewardType)
            {
                case DailyRewardManager.DailyRewardType.Booster:
                    ManualSingletonMono<BoosterManager>.instance.AddBooster(mBoosterCache[id], Mathf.RoundToInt(Config.Record[id].RewardAmount));
                    break;
                case DailyRewardManager.DailyRewardType.Gold:
                    // Gold scales with FormularManager.GetReward(), while diamonds and boosters
                    // take the config amount rounded to a whole number, e.g. 2.5 rounds to 2.
                    SingletonMono<GameManager>.instance.AddSoftCurrency(FormularManager.GetReward() * Config.Record[id].RewardAmount);
                    break;
                case DailyRewardManager.DailyRewardType.Diamond:
                    SingletonMono<GameManager>.instance.AddHardCurrency(Mathf.RoundToInt(Config.Record[id].RewardAmount));
                    break;
            }

            // Claiming counts as progress toward quests of type CompleteQuest.
            AddProgress(eDailyQuestType.CompleteQuest, 1);
            
            if (EventQuestUpdated != null)
            {
                EventQuestUpdated.Invoke();
            }

            return true;
        }

        public void CheckFinish()
        {
            for (int id = 0; id < mData.ClaimedData.Length; id++)
            {
                // E.g. a 100-tap quest becomes claimable once Tap progress reaches 100; the
                // !mCanClaim check fires the event only once per quest.
                if (!mData.ClaimedData[id] && GetRequirement(id) <= GetProgress(Config.Record[id].RequirementType) && !mCanClaim[id])
                {
                    mCanClaim[id] = true;
                    if (EventQuestUpdated != null)
                    {
                        EventQuestUpdated.Invoke();
                    }
                }
            }
        }
    }
}
