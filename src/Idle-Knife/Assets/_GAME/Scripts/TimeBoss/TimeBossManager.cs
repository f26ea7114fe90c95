/*
 * Manages a timed boss mode that unlocks at a player level and can be entered again only after a
 * cooldown measured from the last win. Save data is a level counter plus a UTC timestamp string,
 * loaded through SetData and returned as an object by GetData. Init must run after SetData,
 * because it wires the main-menu button and calls UpdateUI, which parses that timestamp. Entering
 * and leaving flip a mode flag, refresh the button and raise events for listeners. Lose, OnWin and
 * NextLevel are called from outside during a run, and Update keeps the countdown label current
 * between runs.
 */
using System;
using System.Globalization;
using RalraLia;
using RalraLia.Localization;
using UnityEngine.UI;
using UnityEngine;

namespace Idle_Knife
{
    public class TimeBossManager : SingletonMono<TimeBossManager>, ISaveData
    {
        [Serializable]
        public class SaveGameData
        {
            public int CurrentLevel;
            /// <summary>
            /// Stored with the invariant culture and parsed back the same way by GetRemainTime.
            /// </summary>
            public string LastPlayDay = string.Empty;
        }

        public static int sLimitLevel = 35;
        /// <summary>
        /// Cooldown in seconds: 28800 is 8 hours.
        /// </summary>
        public static int sRefreshTime = 28800;

        private SaveGameData mSaveData;
        private bool mOnTimeBossMode = false;
        private bool mIsLose;

        public event Action EventEnteredTimeBoss;
        public event Action EventLeavedTimeBoss;
        
        public object GetData()
        {
            return mSaveData;
        }

        public void SetData(string data)
        {
            // A new save backdates the timestamp by one day. The 86400 elapsed seconds exceed
            // sRefreshTime, so GetRemainTime returns 0 and the mode is available at once.
            if (string.IsNullOrEmpty(data))
            {
                mSaveData = new SaveGameData();
                mSaveData.LastPlayDay = DateTime.UtcNow.AddDays(-1).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveGameData>(data);
            }
        }

        public void RegisterSaveData()
        {
            // Registered as mandatory under the key "timeboss".
            SaveGameManager.instance.RegisterMandatoryData("timeboss", this);
        }

        public bool OnTimeBoss
        {
            get { return mOnTimeBossMode; }
        }

        public bool IsLose
        {
            get { return mIsLose; }
        }

        public int CurrentLevel()
        {
            return mSaveData.CurrentLevel;
        }

        public void Init()
        {
            SingletonUI<MainMenu>.instance.TimeBossButton.onClick.AddListener(() =>
            {
                // Clicks are ignored until the level manager reports it is ready.
                if (!LevelManager.instance.IsReady)
                {
                    return;
                }

                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);

                if (mOnTimeBossMode)
                {
                    PopupManager.instance.Push("PopupConfirmLeaveTimeBoss", null);
                }
                else
                {
                    // The click sound has already played. A click that cannot enter still returns
                    // without a popup.
                    if (!CanEnterTimeBoss())
                    {
                        return;
                    }

                    PopupManager.instance.Push("PopupConfirmEnterTimeBoss", null);
                }
                
            });

            UpdateUI();
            // Subscribing here lets the label and the unlock popup follow the player's level from
            // now on.
            GameManager.instance.EventOnLevelUp += OnLevelUp;
        }

        private void OnLevelUp()
        {
            UpdateUI();

            // Equality, not >=, makes the unlock popup appear only on the level-up that reaches
            // the limit.
            if (GameManager.instance.CurrentLevel() == sLimitLevel)
            {
                PopupManager.instance.DelayPush(0.5f, "PopupUnlockTimeBoss", null, true);
            }
        }

        private void UpdateUI()
        {
            // While in the mode the button stays clickable so it can be used to leave. Its effect
            // is enabled only when entry is possible.
            SingletonUI<MainMenu>.instance.TimeBossButton.interactable = CanEnterTimeBoss() || mOnTimeBossMode;
            SingletonUI<MainMenu>.instance.TimeBossButton.GetComponent<ButtonFX>().enabled = CanEnterTimeBoss();

            if (mOnTimeBossMode)
            {
                SingletonUI<MainMenu>.instance.TimeBossButton.GetComponentInChildren<LocalizationText>()
                    .SetStringID(eLocalizationID.LEAVE);
            }
            else
            {
                if (GameManager.instance.CurrentLevel() < sLimitLevel)
                {
                    SingletonUI<MainMenu>.instance.TimeBossButton.GetComponentInChildren<LocalizationText>()
                        .SetStringID(eLocalizationID.UNLOCK, sLimitLevel + 1);
                }
                else
                {
                    var remainSecond = GetRemainTime();

                    // While the cooldown runs, the label's Text is overwritten directly with the
                    // time string instead of a localized ID.
                    if (remainSecond > 0)
                    {
                        SingletonUI<MainMenu>.instance.TimeBossButton.GetComponentInChildren<Text>().text =
                            ToTimeStr(remainSecond);
                    }
                    else
                    {
                        SingletonUI<MainMenu>.instance.TimeBossButton.GetComponentInChildren<LocalizationText>()
                            .SetStringID(eLocalizationID.TIME_BOSS);
                    }
                }
            }
        }

        public void UpdateTimeBar(float time)
        {
            SingletonUI<MainMenu>.instance.TimeBossText.text = time.ToString("0.0");
            // Fill is the ratio of time left to the maximum, so a bar at sTimeBossMaxTime is full.
            SingletonUI<MainMenu>.instance.TimeBossProgressBar.fillAmount = time / TimeBossController.sTimeBossMaxTime;
        }
        
        void Update ()
        {
            // This runs each frame outside the mode. It ticks the countdown label and calls
            // UpdateUI once the cooldown ends, but only if the button is still non-interactable,
            // so the refresh does not repeat every frame.
            if (!mOnTimeBossMode)
            {
                var remainSecond = GetRemainTime();
                
                if (remainSecond > 0)
                {
                    SingletonUI<MainMenu>.instance.TimeBossButton.GetComponentInChildren<Text>().text =
                        ToTimeStr(remainSecond);
                }
                else if (IsTimeBossUnlock() && !SingletonUI<MainMenu>.instance.TimeBossButton.interactable)
                {
                    UpdateUI();
                }
            }
        }

        public void EnterTimeBoss()
        {
            mOnTimeBossMode = true;
            mIsLose = false;
            // UpdateUI runs after the flag is set so the button switches to the leave label before
            // listeners react.
            UpdateUI();
            
            UpdateTimeBar(TimeBossController.sTimeBossMaxTime);

            if (EventEnteredTimeBoss != null)
            {
                EventEnteredTimeBoss();
            }
            
            TrackingManager.instance.TrackingEnterTimeBoss();
        }

        public void LeaveTimeBoss()
        {
            mOnTimeBossMode = false;
            UpdateUI();
            
            if (EventLeavedTimeBoss != null)
            {
                EventLeavedTimeBoss();
            }
        }

        public bool CanEnterTimeBoss()
        {
            return IsTimeBossUnlock() && GetRemainTime() <= 0;
        }

        public bool IsTimeBossUnlock()
        {
            return GameManager.instance.CurrentLevel() >= sLimitLevel;
        }

        public void Lose()
        {
            mIsLose = true;
            // mIsLose is set right away, but leaving and the lose popup wait one second in the
            // coroutine.
            StartCoroutine(CRShowPopupLeaveTimeBoss());
        }

        public void OnWin()
        {
            // Only a win stamps the time, so the cooldown starts from a win.
            mSaveData.LastPlayDay = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        }

        public void NextLevel()
        {
            mSaveData.CurrentLevel++;
            LevelManager.instance.LoadTimeBossLevelConfig();
            StartCoroutine(CRGenerateNewEnemy());
        }

        private System.Collections.IEnumerator CRShowPopupLeaveTimeBoss()
        {
            yield return new WaitForSeconds(1.0f);
            LeaveTimeBoss();
            PopupManager.instance.Push("PopupLoseTimeBoss", null);
        }

        private System.Collections.IEnumerator CRGenerateNewEnemy()
        {
            yield return new WaitForSeconds(1.5f);
            // Resets the time scale to normal before the next enemy spawns, 1.5 seconds after the
            // level advances.
            Time.timeScale = 1f;
            LevelManager.instance.GenerateNewEnemy();
        }

        public int GetRemainTime()
        {
            var lastPlayDay = DateTime.Parse(mSaveData.LastPlayDay, CultureInfo.InvariantCulture);
            var time = DateTime.UtcNow - lastPlayDay;
            // Example: 1000.7 seconds elapsed gives 28800 - 1000 = 27800, because the cast
            // truncates. Any elapsed time of 28800 seconds or more gives 0.
            if (time.TotalSeconds >= sRefreshTime)
            {
                return 0;
            }

            return sRefreshTime - (int)time.TotalSeconds;
        }

        private string ToTimeStr(int second)
        {
            var minute = second / 60;
            var hour = minute / 60;
            // Example: 3725 seconds gives minute 62 and hour 1, so the result is "01:02:05".
            return string.Format("{0:00}:{1:00}:{2:00}", hour, minute - 60 * hour, second - minute * 60);
        }
    }
}
