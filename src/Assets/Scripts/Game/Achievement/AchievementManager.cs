/*
 * Tracks progress and claimed tier for each eAchievementType, saved under the "achievement" key,
 * against tier arrays from the AchievementConfig resource. The call order is SetData, then Init,
 * which loads the config and grows the saved arrays, before any getter.
 * CRCheckUpgradeRequirementProgress recomputes the three upgrade totals; ClaimReward pays hard
 * currency for the current tier and advances it. UpdateNotify tells listeners whether any
 * achievement is claimable.
 */
using System;
using System.Collections;
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class AchievementManager : Singleton<AchievementManager>, ISaveData
    {
        [Serializable]
        public class AchievementSaveData
        {
            public long[] Progress;
            public int[] ClaimedLevel;
        }

        /// <summary>
        /// Static, so listeners are shared by every instance and stay until removed.
        /// </summary>
        public static event Action<bool> EventOnAchievementStateChanged;
        public static event Action EventOnClaimed;

        private AchievementSaveData mData;
        private AchievementConfig mConfig;

        public AchievementConfigData[] ConfigData
        {
            get { return mConfig.Record; }
        }

        public object GetData()
        {
            return mData;
        }

        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                mData = new AchievementSaveData();
            }
            else
            {
                mData = JsonUtility.FromJson<AchievementSaveData>(data);
            }
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("achievement", this);
        }

        public void Init()
        {
            mConfig = Resources.Load<AchievementConfig>("Config/AchievementConfig");
            int num = (int)eAchievementType.NUM;
            // Older saves with fewer entries are extended; Array.Resize keeps old values, fills
            // new slots with 0 and makes a new array from null.
            if (mData.Progress == null || mData.Progress.Length < num)
            {
                Array.Resize(ref mData.Progress, num);
            }
            if (mData.ClaimedLevel == null || mData.ClaimedLevel.Length < num)
            {
                Array.Resize(ref mData.ClaimedLevel, num);
            }
        }

        public void SetProgress(eAchievementType type, long value)
        {
            // Replaces the stored progress rather than adding to it.
            mData.Progress[(int)type] = value;
        }

        // runs after the upgrade that paid, when its level has gone up
        public IEnumerator CRCheckUpgradeRequirementProgress()
        {
            // Resumes a frame later, so level changes made later in the same frame are counted.
            yield return null;
            GameManager game = SingletonMono<GameManager>.instance;
            long knifeLevel = 0;
            // Sums levels over unlocked knives only.
            for (int i = 0; i < game.GetNumUnlockedKnife(); i++)
            {
                knifeLevel += game.GetKnifeLevel(i);
            }
            SetProgress(eAchievementType.UpgradeKnife, knifeLevel);

            long statLevel = 0;
            for (int i = 0; i < 6; i++)
            {
                // One is taken off each of the six stats, so levels 3, 1, 1, 1, 1, 2 give 2 + 0 +
                // 0 + 0 + 0 + 1 = 3.
                statLevel += game.GetStatLevel((eStat)i) - 1;
            }
            SetProgress(eAchievementType.UpgradeStat, statLevel);

            long boosterLevel = 0;
            for (int i = 0; i < (int)BoosterManager.eBoosterType.NUM; i++)
            {
                boosterLevel += ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel((BoosterManager.eBoosterType)i);
            }
            SetProgress(eAchievementType.UpgradeBooster, boosterLevel);
        }

        public void UpdateNotify()
        {
            bool canClaim = false;
            for (int i = 0; i < ConfigData.Length; i++)
            {
                // The OR keeps every record checked and is true if any one is claimable.
                canClaim |= CanClaim(ConfigData[i].AchievementType);
            }
            if (EventOnAchievementStateChanged != null)
            {
                EventOnAchievementStateChanged(canClaim);
            }
        }

        private AchievementConfigData GetConfig(eAchievementType type)
        {
            // A type with no config record gives null.
            return Array.Find(ConfigData, x => x.AchievementType == type);
        }

        public int GetClaimedLevel(eAchievementType type)
        {
            return mData.ClaimedLevel[(int)type];
        }

        public bool IsMaxClaim(eAchievementType type)
        {
            // A claimed level equal to the number of requirement tiers means every tier is paid.
            return GetClaimedLevel(type) >= GetConfig(type).Requirement.Length;
        }

        public long GetProgress(eAchievementType type)
        {
            return mData.Progress[(int)type];
        }

        public long GetRequirement(eAchievementType type)
        {
            long[] requirement = GetConfig(type).Requirement;
            // Clamped to the last tier: with Requirement {10, 50, 200}, claimed level 1 gives 50
            // and 3 gives 200.
            return requirement[Mathf.Min(GetClaimedLevel(type), requirement.Length - 1)];
        }

        public int GetCurrentReward(eAchievementType type)
        {
            int[] reward = GetConfig(type).Reward;
            return reward[Mathf.Min(GetClaimedLevel(type), reward.Length - 1)];
        }

        public bool CanClaim(eAchievementType type)
        {
            // Progress 60 at claimed level 1 with a tier of 50 is claimable.
            return !IsMaxClaim(type) && GetProgress(type) >= GetRequirement(type);
        }

        public void ClaimReward(eAchievementType type)
        {
            if (!CanClaim(type))
                return;

            // Paid before the level goes up, so the reward comes from the tier just reached; the
            // other order would pay the next tier's reward.
            SingletonMono<GameManager>.instance.AddHardCurrency(GetCurrentReward(type));
            mData.ClaimedLevel[(int)type]++;
            if (EventOnClaimed != null)
            {
                EventOnClaimed();
            }
        }
    }
}
