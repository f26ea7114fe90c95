/*
 * Runs a reusable booster that, once unlocked, can be fired every 20 seconds from a main-menu
 * button. Its save data holds only the unlock flag, so SetData must run before Init, which reads
 * that flag and may set it. Init wires the button so that a click fires PlaySkill only when the
 * countdown has reached zero. Update counts the timer down each frame and refreshes the button
 * state and label. PlaySkill restarts the countdown and hands the effect to the knife manager.
 */
using RalraLia;
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class CooldownBoosterManager : SingletonMono<CooldownBoosterManager>, ISaveData
    {
        /// <summary>
        /// Cooldown length in seconds, and also the starting countdown, so the booster is not ready
        /// until 20 seconds after Init.
        /// </summary>
        private static float sCooldown = 20;
        
        [System.Serializable]
        public class SaveData
        {
            public bool IsUnlocked;
        }
        
        private bool mIsNewSave;
        private SaveData mSaveData;
        
        private float fTimer;
        
        public Sprite IconCooldownBooster;

        public object GetData()
        {
            return mSaveData;
        }

        public void SetData(string data)
        {
            // No stored data means a fresh profile, which starts locked with default values.
            if (string.IsNullOrEmpty(data))
            {
                mSaveData = new SaveData();
                mIsNewSave = true;
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveData>(data);
            }
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("cooldown_booster", this);
        }

        public void Init()
        {
            // Any claimed daily-reward day unlocks the booster, even if the saved flag was false.
            if (Singleton<DailyRewardManager>.instance.GetClaimedDay() > 0)
            {
                mSaveData.IsUnlocked = true;
            }
            
            fTimer = sCooldown;
            SingletonUI<MainMenu>.instance.CooldownBoosterButton.onClick.AddListener(() =>
            {
                if (fTimer <= 0)
                {
                    PlaySkill();
                }
            });

            SingletonUI<MainMenu>.instance.CooldownBoosterButton.image.sprite = IconCooldownBooster;
            SingletonUI<MainMenu>.instance.CooldownBoosterButton.image.preserveAspect = true;
            SingletonUI<MainMenu>.instance.CooldownBoosterButton.gameObject.SetActive(mSaveData.IsUnlocked);
            
            UpdateUI();
        }

        private void Update()
        {
            // Once the timer goes below zero it stays there, and the UI stops refreshing each
            // frame until PlaySkill resets it; a value of exactly zero still ticks once more.
            if (fTimer < 0)
            {
                return;
            }
            
            fTimer -= Time.deltaTime;

            UpdateUI();
        }

        void UpdateUI()
        {
            if (fTimer <= 0)
            {
                SingletonUI<MainMenu>.instance.CooldownBoosterButton.interactable = true;
                
                SingletonUI<MainMenu>.instance.CooldownBoosterText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.READY);
            }
            else
            {
                SingletonUI<MainMenu>.instance.CooldownBoosterButton.interactable = false;
                
                // Truncates to whole seconds, e.g. 19.7 shows as 00:19.
                SingletonUI<MainMenu>.instance.CooldownBoosterText.text = ToTimeStr((int) fTimer);
            }
        }

        public void PlaySkill()
        {
            // Without a ready enemy the call does nothing, so the cooldown is not spent.
            if (!SingletonMono<LevelManager>.instance.CheckReadyEnemy())
            {
                return;
            }
            
            fTimer = sCooldown;
            
            SingletonMono<KnifeManager>.instance.PlayCooldownBooster();
            
            SingletonUI<MainMenu>.instance.CooldownBoosterButton.interactable = false;
            
            SingletonMono<TrackingManager>.instance.TrackingUseBooster("CooldownBooster");
        }

        private string ToTimeStr(int second)
        {
            int min = second / 60;
            // Minutes and leftover seconds, each padded to two digits: 75 gives 01:15.
            return string.Format("{0:00}:{1:00}", min, second - min * 60);
        }

        public void Unlock()
        {
            mSaveData.IsUnlocked = true;
            SingletonUI<MainMenu>.instance.CooldownBoosterButton.gameObject.SetActive(true);
        }

        public bool IsUnlocked()
        {
            return mSaveData.IsUnlocked;
        }
    }
}
