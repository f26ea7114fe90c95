/*
 * Pays gold for the time the player was away. The UTC time is saved whenever the app loses focus
 * after Init, and it travels through ISaveData as an invariant-culture string under the
 * "offlinegold" key. After Init the coroutine compares that time with now, caps the gap at 12
 * hours, and for a gap of at least two minutes shows a reward popup once no other popup is open.
 * SetData has to have filled mData before the check reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class OfflineGold : SingletonMono<OfflineGold>, ISaveData
    {
        public BigInteger OfflineGoldValue { get; set; }

        private bool mInited = false;
        private OfflineGoldSaveData mData;

        public void Init()
        {
            mInited = true;
            CheckOfflineGold();
        }

        public void CheckOfflineGold()
        {
            // Restarting the check stops any earlier check that is still waiting.
            StopAllCoroutines();
            StartCoroutine(CRCheckOfflineGold());
        }

        private IEnumerator CRCheckOfflineGold()
        {
            // No reward until a booster is unlocked and the throw-knife tutorial is complete.
            if(ManualSingletonMono<BoosterManager>.instance.GetUnlockedBooster() == 0 || !SingletonMono<TutorialManager>.instance.IsCompleteTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE))
            {
                yield break;
            }
            yield return new WaitForSeconds(2f);
            if (string.IsNullOrEmpty(mData.OfflineGoldDate))
            {
                yield break;
            }
            Singleton<DailyQuestManager>.instance.CheckNewDay();
            Singleton<DailyRewardManager>.instance.CheckReward();

            DateTime currentDate = DateTime.Parse(mData.OfflineGoldDate, CultureInfo.InvariantCulture);
            int diffTime = (int)(DateTime.UtcNow - currentDate).TotalSeconds;
            // Caps the gap at 43200 s (12 hours).
            diffTime = diffTime > 12 * 3600 ? 12 * 3600 : diffTime;
            // Gaps under 120 s pay nothing and keep the old timestamp.
            if (diffTime >= 120)
            {
                // The reward is the basic reward per 5 minutes away, times the OfflineGold stat.
                // One hour gives 12 basic rewards times the stat, with a floor of 50.
                OfflineGoldValue = GetOfflineGoldNumber(diffTime);
                if (OfflineGoldValue < 50)
                {
                    OfflineGoldValue = 50;
                }
                if(OfflineGoldValue > 0)
                {
                    yield return new WaitUntil(() => {
                        return !SingletonMono<PopupManager>.instance.HavePopup(); 
                    });
                    // The gap is passed in quarter-hours: 3600 s gives 4. The timestamp is then
                    // reset, so the same absence cannot be paid twice.
                    SingletonMono<PopupManager>.instance.Push("PopupOfflineGold", OfflineGoldValue, diffTime / 900);
                    mData.OfflineGoldDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                    OfflineGoldValue = 0;
                }
                else if(EventHaveOfflineGold != null)
                {
                    EventHaveOfflineGold();
                }
            }
        }
        public event Action EventHaveOfflineGold;
        private void OnApplicationFocus(bool focusStatus)
        {
            // Stamps the time only after Init and only when focus is lost, which is when the
            // absence starts.
            if (!focusStatus && mInited)
            {
                mData.OfflineGoldDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            }
        }
        public static BigInteger GetOfflineGoldNumber(int seconds)
        {
            BigInteger result = FormularManager.GetBasicReward() * seconds / (5 * 60f) * FormularManager.GetStatValue(eStat.OfflineGold);
            return result;
        }
        
        public object GetData()
        {
            return mData;
        }

        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                // With no saved data the timestamp starts at now, so a first launch pays nothing.
                mData = new OfflineGoldSaveData();
                mData.OfflineGoldDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mData = JsonUtility.FromJson<OfflineGoldSaveData>(data);
            }
        }

        public void RegisterSaveData()
        {
            Singleton<RalraLia.SaveGameManager>.instance.RegisterOptionalData("offlinegold", this);
        }

        [Serializable]
        public class OfflineGoldSaveData
        {
            public string OfflineGoldDate;
        }
    }
}
