/*
 * Holds the player's persistent progress (currencies, stat levels, game level, knife levels,
 * purchase flags) and routes every change to it through methods that update derived values, fire
 * change events and trigger popups, ads, tracking and leaderboard calls. At startup it registers
 * itself and the other managers with SaveGameManager, loads the save, and only then initialises
 * those managers so they read loaded values. Each frame it counts down the bonus-button timer.
 * Pausing or quitting saves and reschedules local notifications. Clearing notifications rebuilds
 * the same id sequence from the time they were scheduled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using RalraLia;
using RalraLia.Localization;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

namespace Idle_Knife
{
    /// <summary>
    /// Singleton MonoBehaviour that owns SaveGameData and is also an ISaveData source, so
    /// SaveGameManager reads and writes its state through GetData and SetData.
    /// </summary>
    public class GameManager : SingletonMono<GameManager>, ISaveData
    {
        /// <summary>
        /// Serialized with JsonUtility, so only these public fields are persisted; anything else
        /// about progress is recomputed from them by FormularManager.
        /// </summary>
        [Serializable]
        public class SaveGameData
        {
            /// <summary>
            /// Soft currency grows without a fixed bound, hence the BigInteger, while hard currency
            /// stays a plain int.
            /// </summary>
            public BigInteger SoftCurrency = 0;
            public int HardCurrency = 0;
            /// <summary>
            /// One entry per eStat, indexed by casting the enum to int; SetData pads shorter arrays
            /// back to six entries.
            /// </summary>
            public int[] StatLevel = new int[6];
            /// <summary>
            /// Stored level that LevelUp increments; the leaderboard calls submit this value plus
            /// one.
            /// </summary>
            public int GameLevel;
            /// <summary>
            /// Entry i is the level of knife i; the list length is the number of unlocked knives,
            /// and a knife counts as unlocked only while its level is above zero.
            /// </summary>
            public List<int> KnivesLevel;
            /// <summary>
            /// Set once showRating runs, which stops LevelUp from queuing the rating popup again.
            /// </summary>
            public bool ShowedRating = false;
            public bool RemovedAds = false;
            public bool PurchaseVIP = false;
        }

        private SaveGameData mSaveData;

        /// <summary>
        /// Seconds the bonus button waits between activations in Update.
        /// </summary>
        private static float sFairyFrequency = 45f;

        public TextFX TextFXPrefab;

        [HideInInspector]
        public ObjectPool TextFXPool;


        public KnivesConfig KnivesConfig;

        /// <summary>
        /// Level thresholds compared against GameLevel: banner from 6, push notifications above 5,
        /// interstitials from 10, social popup on multiples of 7, rating popup on multiples of 15.
        /// </summary>
        public const int LEVEL_SHOW_BANNER = 6;
        public const int LEVEL_SHOW_SOCIAL = 7;
        public const int LEVEL_SHOW_PUSH = 5;
        public const int LEVEL_SHOW_RATING = 15;
        public const int LEVEL_SHOW_INTER = 10;

        /// <summary>
        /// Signature of the handlers behind canPushNotifyIOS; canPushNotification invokes them and
        /// returns the result.
        /// </summary>
        public delegate bool CanPushNotifyIOS();

        public delegate void OnShowRatingIOS();


        /// <summary>
        /// Seconds accumulated toward sFairyFrequency; Update and ForceBonus reset it to zero.
        /// </summary>
        private float mFairyTimer;

        private const string RATING_GAME_ID = "";

        /// <summary>
        /// Returns the live object rather than a copy, so a save always sees the latest in-memory
        /// values.
        /// </summary>
        public object GetData()
        {
            return mSaveData;
        }

        /// <summary>
        /// An empty string means no save exists: a fresh record is built with an empty knife list.
        /// Both branches then go through the same repairs below.
        /// </summary>
        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                mSaveData = new SaveGameData();
                mSaveData.KnivesLevel = new List<int>();
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveGameData>(data);
            }

            // Array.Resize keeps the existing values and fills the new slots with 0, which
            // GetStatLevel later lifts to 1.
            if (mSaveData.StatLevel.Length < 6)
            {
                Array.Resize(ref mSaveData.StatLevel, 6);
            }

            // Guarantees knife 0 is unlocked at level 1. Without it a new game would report no
            // unlocked knives and zero DPS.
            if (mSaveData.KnivesLevel.Count == 0)
            {
                mSaveData.KnivesLevel.Add(1);
            }
        }

        /// <summary>
        /// Registers under the key "game_data". Start calls this before Load so this record is
        /// filled during loading.
        /// </summary>
        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("game_data", this);
        }

        public SaveGameData SaveData
        {
            get { return mSaveData; }
        }

        /// <summary>
        /// The order matters: all RegisterSaveData calls, then localisation, then Load, then the
        /// Init calls. A manager that initialised before Load would read default data instead of
        /// the saved game.
        /// </summary>
        void Start()
        {
            // Turns off every Debug.Log in the build, including the notification logs further
            // down.
            Debug.unityLogger.logEnabled = false;

            KnivesConfig = Resources.Load<KnivesConfig>("Config/KnivesConfig");
            RegisterSaveData();
            ManualSingletonMono<BoosterManager>.instance.RegisterSaveData();
            SingletonMono<OfflineGold>.instance.RegisterSaveData();
            Singleton<GameSetting>.instance.RegisterSaveData();
            SingletonMono<TutorialManager>.instance.RegisterSaveData();
            SingletonMono<AdsManager>.instance.RegisterSaveData();
            Singleton<DailyRewardManager>.instance.RegisterSaveData();
            Singleton<AchievementManager>.instance.RegisterSaveData();
            Singleton<DailyQuestManager>.instance.RegisterSaveData();
            Singleton<CollectionManager>.instance.RegisterSaveData();
            SingletonMono<TimeBossManager>.instance.RegisterSaveData();
            SingletonMono<CooldownBoosterManager>.instance.RegisterSaveData();

            Singleton<LocalizationManager>.instance.Init();
            // The save is loaded here, so mSaveData is null before this line. Code that runs
            // earlier must not touch the currency or level accessors.
            Singleton<SaveGameManager>.instance.Load(true, true);

            // Initialised first among the Init calls because the stat, knife and enemy values that
            // later managers and the UI display come from FormularManager.
            FormularManager.Init();
            SingletonMono<LevelManager>.instance.Init();
            SingletonMono<KnifeManager>.instance.Init();
            ManualSingletonMono<BoosterManager>.instance.Init();
            SingletonMono<OfflineGold>.instance.Init();
            Singleton<DailyRewardManager>.instance.Init();
            Singleton<AchievementManager>.instance.Init();
            Singleton<DailyQuestManager>.instance.Init();
            Singleton<CollectionManager>.instance.Init();
            SingletonMono<TimeBossManager>.instance.Init();
            SingletonMono<CooldownBoosterManager>.instance.Init();

            SingletonMono<TrackingManager>.instance.Init();
            SingletonUI<MainMenu>.instance.Init();

            // vSync is turned off so the targetFrameRate of 30 takes effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 30;

            // The pool is fetched and 20 TextFX instances are pre-created, so GenerateTextFX does
            // not have to instantiate during play.
            TextFXPool = ObjectPool.GetPool(TextFXPrefab);
            ObjectPool.CachePool(TextFXPrefab, 20);

            // Both coroutines poll once per second for the lifetime of this object.
            StartCoroutine(CRAchievementUpdateNotify());
            StartCoroutine(CRDailyQuestCheckFinish());

            // Notification
            LocalNotification.ClearNotifications();
            // Push notifications are allowed only once GameLevel exceeds LEVEL_SHOW_PUSH, so from
            // level 6 onward.
            canPushNotifyIOS += delegate ()
            {
                return mSaveData.GameLevel > GameManager.LEVEL_SHOW_PUSH;
            };

            // Once a Facebook profile loads, OnLoadFBProfileSuccess initialises the leaderboard
            // with the current level.
            FBHelper.LoadProfileSuccessCallback = OnLoadFBProfileSuccess;
            if (mSaveData.GameLevel >= 1)
            {
                SingletonMono<SoundManager>.instance.PlayMusic(SoundManager.SOUND_MUSIC.BOSS);
            }
        }

        /// <summary>
        /// Shows the banner from level 6 unless VIP or ad removal was bought, and hides it
        /// otherwise. LevelUp calls this after each level so the banner appears once the threshold
        /// is reached.
        /// </summary>
        public void CheckCanShowBanner()
        {
            if (mSaveData.GameLevel >= LEVEL_SHOW_BANNER && !IsVIPBenefit() && !IsRemoveAds())
            {
                SingletonMono<AdsManager>.instance.ShowBanner();
            }
            else
            {
                SingletonMono<AdsManager>.instance.HideBanner();
            }
        }

        /// <summary>
        /// The bonus timer only runs after level 1 and stops while any popup is open, so time spent
        /// in popups does not count toward the 45 seconds.
        /// </summary>
        void Update()
        {
            if (mSaveData.GameLevel > 1 && !SingletonMono<PopupManager>.instance.HavePopup())
            {
                mFairyTimer += Time.deltaTime;
                // When the timer reaches 45 seconds it resets and the bonus button is enabled.
                // Until then, the countdown text is refreshed only while the button is not
                // interactable.
                if (mFairyTimer >= sFairyFrequency)
                {
                    mFairyTimer = 0;
                    SingletonUI<MainMenu>.instance.BonusButton.Enable();
                }
                else
                {
                    if (!SingletonUI<MainMenu>.instance.BonusButton.GetComponent<Button>().interactable)
                    {
                        // The remaining seconds are truncated before formatting. For example, with
                        // a timer of 30.4 the text is (int)14.6 = 14, shown as "00:14".
                        SingletonUI<MainMenu>.instance.BonusButton.CooldownText.text = ToTimeStr((int)(sFairyFrequency - mFairyTimer));
                    }
                }
            }
        }

        /// <summary>
        /// Enables the bonus button at once and hands it a remaining duration. Resetting the timer
        /// starts the next 45-second wait from this moment.
        /// </summary>
        public void ForceBonus(float remain)
        {
            mFairyTimer = 0;
            SingletonUI<MainMenu>.instance.BonusButton.Enable();
            SingletonUI<MainMenu>.instance.BonusButton.SetRemainTime(remain);
        }

        /// <summary>
        /// Formats whole seconds as mm:ss. For example, 125 gives minute 2 and 125 - 120 = 5, so
        /// "02:05".
        /// </summary>
        string ToTimeStr(int second)
        {
            int minute = second / 60;
            return string.Format("{0:00}:{1:00}", minute, second - minute * 60);
        }

        /// <summary>
        /// On pause the game saves, then cancels the previously scheduled notifications before
        /// scheduling new ones. clearNotification must run first because scheduleNotification
        /// overwrites the time the old ids were derived from.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Singleton<SaveGameManager>.instance.Save(true, true);
                clearNotification();
                scheduleNotification();
            }
            else
            {
                // On resume the pending notifications are cancelled and none are rescheduled until
                // the next pause or quit.
                clearNotification();
            }
        }

        void OnApplicationQuit()
        {
            Singleton<SaveGameManager>.instance.Save(true, true);
            clearNotification();
            scheduleNotification();
        }

        public event Action EventSoftCurrencyChanged;

        public event Action EventOnHardCurrencyChanged;

        public BigInteger GetSoftCurrency()
        {
            return mSaveData.SoftCurrency;
        }

        public int GetHardCurrency()
        {
            return mSaveData.HardCurrency;
        }

        /// <summary>
        /// The amount is rounded and raised to at least 1, so a fractional, zero or negative reward
        /// still adds 1 coin.
        /// </summary>
        public void AddSoftCurrency(BigInteger _number)
        {
            mSaveData.SoftCurrency += BigInteger.Max(1, BigInteger.RoundToInt(_number));
            if (EventSoftCurrencyChanged != null)
                EventSoftCurrencyChanged();

        }

        public void AddHardCurrency(int _number)
        {
            mSaveData.HardCurrency += _number;
            if (EventOnHardCurrencyChanged != null)
                EventOnHardCurrencyChanged();
        }

        /// <summary>
        /// Every soft-currency spend also advances the upgrade achievement check and adds one
        /// Upgrade daily-quest step. Stat and knife upgrades bought with coins therefore count
        /// automatically.
        /// </summary>
        public void UseSoftCurrency(BigInteger _number)
        {
            mSaveData.SoftCurrency -= _number;
            // The balance is clamped at zero, so an oversized spend empties it instead of going
            // negative.
            if (mSaveData.SoftCurrency < 0)
                mSaveData.SoftCurrency = 0;
            if (EventSoftCurrencyChanged != null)
                EventSoftCurrencyChanged();

            StartCoroutine(Singleton<AchievementManager>.instance.CRCheckUpgradeRequirementProgress());
            Singleton<DailyQuestManager>.instance.AddProgress(eDailyQuestType.Upgrade, 1);
        }

        /// <summary>
        /// Clamps at zero like UseSoftCurrency, but has no achievement or quest side effects.
        /// </summary>
        public void UseHardCurrency(int _number)
        {
            mSaveData.HardCurrency -= _number;
            if (mSaveData.HardCurrency < 0)
                mSaveData.HardCurrency = 0;
            if (EventOnHardCurrencyChanged != null)
                EventOnHardCurrencyChanged();
        }

        // LEVEL
        public event Action EventOnStatChanged;
        public event Action EventOnLevelUp;

        /// <summary>
        /// Returns false without changing anything when the player cannot pay.
        /// </summary>
        public bool UpgradeStatLevel(eStat stat)
        {
            // The price is read before the level changes, so the player pays for the current
            // level.
            BigInteger price = FormularManager.GetUpgradeRequire(stat);
            if (GetSoftCurrency() < price)
            {
                return false; // not enough money
            }
            UseSoftCurrency(price);
            mSaveData.StatLevel[(int)stat]++;
            // The stat value and the next price are recomputed after the level increment, so
            // FormularManager sees the new level. Listeners are notified only after both are
            // updated.
            FormularManager.UpdateStatValue(stat);
            FormularManager.UpdateStatUpgradePrice(stat);
            if (EventOnStatChanged != null)
                EventOnStatChanged();

            return true;
        }

        public bool UpgradeStatLevelCheckShowAdsPopup(eStat stat)
        {
            return false;
        }

        /// <summary>
        /// A free upgrade used for ad rewards. Only Damage, CritDamage and CritChange qualify; any
        /// other stat returns false, and no currency is spent.
        /// </summary>
        public bool UpgradeStatLevelWithAds(eStat stat)
        {
            if (stat != eStat.Damage && stat != eStat.CritDamage && stat != eStat.CritChange)
            {
                return false;
            }
            
            mSaveData.StatLevel[(int)stat]++;
            FormularManager.UpdateStatValue(stat); 
            FormularManager.UpdateStatUpgradePrice(stat);
            if (EventOnStatChanged != null)
                EventOnStatChanged();

            return true;
        }

        /// <summary>
        /// Stat levels start at 1: a stored 0, from a new save or a padded array, is written back
        /// as 1 the first time it is read.
        /// </summary>
        public int GetStatLevel(eStat stat)
        {
            if (mSaveData.StatLevel[(int)stat] < 1)
            {
                mSaveData.StatLevel[(int)stat] = 1;
            }
            return mSaveData.StatLevel[(int)stat];
        }

        /// <summary>
        /// The achievement progress is set to the new level before the stored level changes.
        /// </summary>
        public void SetLevel(int level)
        {
            Singleton<AchievementManager>.instance.SetProgress(eAchievementType.CompleteLevel, level);

            mSaveData.GameLevel = level;
        }

        /// <summary>
        /// Tracks the old level as complete, advances, tracks the new level as started, then saves
        /// right away so the new level persists even if the app is killed.
        /// </summary>
        public void LevelUp()
        {
            SingletonMono<TrackingManager>.instance.TrackingCompleteLevel(mSaveData.GameLevel);

            SetLevel(mSaveData.GameLevel + 1);

            SingletonMono<TrackingManager>.instance.TrackingStartLevel(mSaveData.GameLevel);
            Singleton<SaveGameManager>.instance.Save(true, true);
            // Enemy HP and rewards depend on the level, so they are recomputed after it changes
            // and before EventOnLevelUp listeners run.
            FormularManager.UpdateEnemyHPAndReward();

            if (EventOnLevelUp != null)
                EventOnLevelUp();


            SingletonMono<BackgroudManager>.instance.ChangeBG();

            // Called after the level change so booster unlock thresholds compare against the new
            // level.
            ManualSingletonMono<BoosterManager>.instance.CheckUnlock();

            LeaderboardManager.Instance.SubmitScore(mSaveData.GameLevel + 1, false);

            // The social popup takes priority: on a level that is a multiple of both 7 and 15,
            // such as 105, the rating popup is skipped when the player is not logged in to
            // Facebook.
            if (mSaveData.GameLevel % LEVEL_SHOW_SOCIAL == 0 && !FBHelper.IsLogin)
                SingletonMono<PopupManager>.instance.DelayPush(1f, "PopupSocial");
            else if (mSaveData.GameLevel >= LEVEL_SHOW_RATING && mSaveData.GameLevel % LEVEL_SHOW_RATING == 0 && !mSaveData.ShowedRating)
            {
                SingletonMono<PopupManager>.instance.DelayPush(1f, "PopupRating");
            }
            // Queued on every level-up from level 15 onward until the cooldown booster is
            // unlocked.
            if (mSaveData.GameLevel >= LEVEL_SHOW_RATING && !SingletonMono<CooldownBoosterManager>.instance.IsUnlocked())
                SingletonMono<PopupManager>.instance.DelayPush(1f, "PopupUnlockCooldownBooster");
            // Queues the daily reward popup once, on reaching exactly level 5.
            if (mSaveData.GameLevel == 5)
                SingletonMono<PopupManager>.instance.DelayPush(1f, "PopupDailyReward");

            CheckCanShowBanner();

            // Matches the check in Start, so the boss music also starts when the first level is
            // reached mid-session.
            if (mSaveData.GameLevel == 1)
            {
                SingletonMono<SoundManager>.instance.PlayMusic(SoundManager.SOUND_MUSIC.BOSS);
            }
        }

        public int CurrentLevel()
        {
            return mSaveData.GameLevel;
        }

        /// <summary>
        /// Takes a pooled instance and sets its sorting order to 50 so the text is drawn in front
        /// of other renderers.
        /// </summary>
        public void GenerateTextFX(string content, Vector3 pos, Color color, int fontSize)
        {
            TextFX fx = TextFXPool.GetObject() as TextFX;
            fx.GetComponent<MeshRenderer>().sortingOrder = 50;
            fx.Init(content, pos, color, fontSize);
        }

        /// <summary>
        /// When the banner is on, the main menu's bottom edge is raised by 120 units and the menu
        /// is shifted up 60 (half of 120). When it is off, every offset returns to zero.
        /// </summary>
        public void TurnOnBanner(bool turnOn)
        {
            if (turnOn)
            {
                (SingletonUI<MainMenu>.instance.transform as RectTransform).sizeDelta = new Vector2(0f, -120f);
                (SingletonUI<MainMenu>.instance.transform as RectTransform).offsetMin = new Vector2(0f, 120f);
                (SingletonUI<MainMenu>.instance.transform as RectTransform).offsetMax = Vector2.zero;
                (SingletonUI<MainMenu>.instance.transform as RectTransform).anchoredPosition = new Vector2(0f, 60f);
            }
            else
            {
                (SingletonUI<MainMenu>.instance.transform as RectTransform).sizeDelta = Vector2.zero;
                (SingletonUI<MainMenu>.instance.transform as RectTransform).offsetMin = Vector2.zero;
                (SingletonUI<MainMenu>.instance.transform as RectTransform).offsetMax = Vector2.zero;
                (SingletonUI<MainMenu>.instance.transform as RectTransform).anchoredPosition = Vector2.zero;
            }
        }

        public bool IsVIPBenefit()
        {
            return mSaveData.PurchaseVIP;
        }

        /// <summary>
        /// Interstitials are allowed from level 10 on every third level: 12, 15, 18 and so on.
        /// </summary>
        public bool CanShowInter()
        {
            return mSaveData.GameLevel >= LEVEL_SHOW_INTER && mSaveData.GameLevel % 3 == 0;
        }

        public bool IsRemoveAds()
        {
            return mSaveData.RemovedAds;
        }

        public void EnableVIP()
        {
            mSaveData.PurchaseVIP = true;
        }

        public void RemoveAds()
        {
            mSaveData.RemovedAds = true;
        }

        /// <summary>
        /// Reports only whether any network path is reachable, not whether a request would succeed.
        /// </summary>
        public bool IsInternetAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        // -- Rate
        public event OnShowRatingIOS onShowRatingIOS;
        public event CanPushNotifyIOS canPushNotifyIOS;

        void OnDisable()
        {

        }

        /// <summary>
        /// Marks the rating as shown before opening the store page for this app's identifier, so
        /// LevelUp stops offering it.
        /// </summary>
        public void showRating()
        {
            mSaveData.ShowedRating = true;
            
            Application.OpenURL("market://details?id=" + Application.identifier);
            SingletonMono<TrackingManager>.instance.TrackingShowRating();
        }

        /// <summary>
        /// Guard for ExecuteAfterTime: while one delayed task is waiting, other calls are dropped
        /// rather than queued.
        /// </summary>
        public bool isCoroutineExecuting;
        public bool m_isPushInitDone;
        /// <summary>
        /// Waits time seconds and then runs task. The flag is cleared only after task returns.
        /// </summary>
        IEnumerator ExecuteAfterTime(float time, Action task)
        {
            if (isCoroutineExecuting)
                yield break;

            isCoroutineExecuting = true;

            yield return new WaitForSeconds(time);

            task();

            isCoroutineExecuting = false;
        }


        /// <summary>
        /// With several handlers attached, a multicast delegate call returns the last handler's
        /// result. With none, the answer is false.
        /// </summary>
        public bool canPushNotification()
        {
            if (canPushNotifyIOS != null)
            {
                return canPushNotifyIOS();
            }
            return false;
        }

        public void initNotification()
        {
            m_isPushInitDone = true;
            Debug.Log("ZENNOREL - NOTIFY INIT");
        }

        const int NOTIFICATION_HOUR = 8;
        const int NOTIFICATION_DAYS = 7;
        /// <summary>
        /// 43,200,000 ms is 12 hours, the spacing between the repeated notifications.
        /// </summary>
        const long NOTIFICATION_INTERVAL = 43200000;
        // when the notifications were scheduled: clearing cancels the ids counted from it
        DateTime mNotificationTime;
        /// <summary>
        /// Each scheduled notification picks one of these lines at random; Random.Range with int
        /// bounds excludes the upper bound, so every index is valid.
        /// </summary>
        readonly string[] NOTIFICATION_LIST = {
            "Time to relax a little bit. You earned it!",
            "Let's give yourself some me-time!",
            "It's a good day ahead. Come and enjoy the game!",
            "Let's relax~~",
            "Let's play.",
            "Come and claim the daily bonus!",
            "Offline bonus is available. Get it now!",
            "Getting stressed? Cut some fruits!"
        };

        /// <summary>
        /// Ids start at 1 and rise by one per notification: an optional 8:00 today, an optional
        /// 20:00 today, then 14 more. That gives 14 to 16 notifications.
        /// </summary>
        public void scheduleNotification()
        {
            Debug.Log("ZENNOREL - NOTIFY SCHEDULE");
            // The scheduling time is stored so clearNotification can rebuild the same id sequence.
            DateTime dtNow = mNotificationTime = DateTime.Now;
            int id = 1;

            long nextMs = 0;
            DateTime sendTime = dtNow.AddDays(1).Date.AddHours(NOTIFICATION_HOUR);
            // send this morning if haven't
            if (dtNow.Hour < NOTIFICATION_HOUR)
            {
                sendTime = dtNow.Date.AddHours(NOTIFICATION_HOUR);
                // Delays are whole seconds converted to milliseconds. For example, at 7:00 this
                // gives 3,600,000 ms for id 1.
                nextMs = (long)(sendTime - dtNow).TotalSeconds * 1000;
                scheduleNotification(id, nextMs,
                    NOTIFICATION_LIST[UnityEngine.Random.Range(0, NOTIFICATION_LIST.Length)]);
                id++;
            }
            // At 7:00 the 20:00 slot gives id 2 a delay of 46,800,000 ms (13 hours), and that
            // value becomes the base for the loop.
            if (dtNow.Hour < 20)
            {
                sendTime = dtNow.Date.AddHours(20);
                nextMs = (long)(sendTime - dtNow).TotalSeconds * 1000;
                scheduleNotification(id, nextMs,
                    NOTIFICATION_LIST[UnityEngine.Random.Range(0, NOTIFICATION_LIST.Length)]);
                id++;
            }

            // Each loop notification is sent at the base delay plus id times 12 hours. Continuing
            // the example, id 3 comes 13 + 36 = 49 hours from now. After 20:00 the base stays 0,
            // so ids 1 to 14 arrive every 12 hours starting 12 hours from now.
            for (int i = 0; i < NOTIFICATION_DAYS; ++i)
            {
                scheduleNotification(id, nextMs + id * NOTIFICATION_INTERVAL,
                    NOTIFICATION_LIST[UnityEngine.Random.Range(0, NOTIFICATION_LIST.Length)]);
                id++;
                scheduleNotification(id, nextMs + id * NOTIFICATION_INTERVAL,
                    NOTIFICATION_LIST[UnityEngine.Random.Range(0, NOTIFICATION_LIST.Length)]);
                id++;
            }
        }

        /// <summary>
        /// Sends one local notification with the app's product name as its title and a fixed red
        /// accent colour.
        /// </summary>
        public void scheduleNotification(int id, long nextMs, string sNotificationText)
        {
            LocalNotification.SendNotification(id, nextMs, Application.productName, sNotificationText, new Color32(0xff, 0x44, 0x44, 255), true, true, true, string.Empty, null, "default", new LocalNotification.Action[0]);
        }

        public void scheduleRepeatNotification(int id, long nextMs, long timeOutMs, string sNotificationText)
        {
            LocalNotification.SendRepeatingNotification(id, nextMs, timeOutMs, Application.productName, sNotificationText, new Color32(0xff, 0x44, 0x44, 255), true, true, true, string.Empty, null, "default", new LocalNotification.Action[0]);
        }

        /// <summary>
        /// Rebuilds the ids from the hour stored when scheduling, so it cancels the same ones
        /// scheduleNotification created. If nothing was scheduled this session, the stored time has
        /// hour 0, so both early branches run and ids 1 to 16 are cancelled.
        /// </summary>
        public void clearNotification()
        {
            Debug.Log("ZENNOREL - NOTIFY CLEAR");
            DateTime scheduledTime = mNotificationTime;
            int id = 1;
            //clear morning if haven't
            if (scheduledTime.Hour < NOTIFICATION_HOUR)
            {
                LocalNotification.CancelNotification(id);
                id++;
            }
            if (scheduledTime.Hour < 20)
            {
                LocalNotification.CancelNotification(id);
                id++;
            }
            for (int i = 0; i < NOTIFICATION_DAYS; ++i)
            {
                LocalNotification.CancelNotification(id);
                id++;
                LocalNotification.CancelNotification(id);
                id++;
            }
            // After the id-based cancellations, ClearNotifications runs as a final step.
            LocalNotification.ClearNotifications();
        }

        #region facebook

        /// <summary>
        /// Starts the Facebook login. A loaded profile later reaches OnLoadFBProfileSuccess through
        /// the callback set in Start.
        /// </summary>
        public void OnLoginFB_Clicked()
        {
            FBHelper.Login();
        }

        void OnLoadFBProfileSuccess()
        {
            // Uses the same GameLevel + 1 value that LevelUp submits.
            LeaderboardManager.Instance.InitLeaderboard(mSaveData.GameLevel + 1);
        }

        #endregion

        #region Knife

        /// <summary>
        /// Counts the entries in the knife list, which also includes a knife whose stored level is
        /// zero.
        /// </summary>
        public int GetNumUnlockedKnife()
        {
            return mSaveData.KnivesLevel.Count;
        }

        public int GetTotalNumKnife()
        {
            return KnivesConfig.Configs.Count;
        }

        /// <summary>
        /// A knife counts as unlocked only when its level is above zero; indexes outside the list
        /// read as level 0.
        /// </summary>
        public bool IsKnifeUnlocked(int index)
        {
            return GetKnifeLevel(index) > 0;
        }

        public int GetKnifeLevel(int index)
        {
            if (index < 0 || index >= mSaveData.KnivesLevel.Count)
            {
                return 0;
            }
            return mSaveData.KnivesLevel[index];
        }

        public BigInteger GetKnifeUpgradePrice(int index)
        {
            return FormularManager.GetKnifeUpdatePrice(index);
        }

        public BigInteger GetKnifeDamage(int index)
        {
            return FormularManager.GetKnifePower(index);
        } 

        /// <summary>
        /// True when the next upgrade reaches 10, 20, 30, 40 or 50. These are the same levels that
        /// trigger the evolution popup and raise the knives-per-second tier.
        /// </summary>
        public bool CheckHasNewKnifeNextLevel(int index)
        {
            if (mSaveData.KnivesLevel[index] + 1 == 10 ||
                mSaveData.KnivesLevel[index] + 1 == 20 || 
                mSaveData.KnivesLevel[index] + 1 == 30 ||
                mSaveData.KnivesLevel[index] + 1 == 40 ||
                mSaveData.KnivesLevel[index] + 1 == 50)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// index may equal the list length: that unlocks the next knife by appending level 0 and
        /// incrementing it to 1. Any larger index is rejected.
        /// </summary>
        public bool UpgradeKnife(int index, bool isAds)
        {
            if (index < 0 || index >= mSaveData.KnivesLevel.Count + 1)
            {
                return false;
            }

            // The price is checked before the list grows or the level changes, so it is the price
            // of the upgrade being bought. An ad-paid upgrade skips the check.
            BigInteger price = GetKnifeUpgradePrice(index);
            if (!isAds && price > GetSoftCurrency())
            {
                return false;
            }
            if (index == mSaveData.KnivesLevel.Count)
            {
                mSaveData.KnivesLevel.Add(0);
            }
            mSaveData.KnivesLevel[index]++;
            // The knife values are recomputed before the coins are spent, so listeners triggered
            // by UseSoftCurrency already see the new knife stats.
            FormularManager.UpdateKnifeValue(index);
            
            if (!isAds)
            {
                UseSoftCurrency(price);
            }

            // Direct popup showing new knife after upgrade
            if (mSaveData.KnivesLevel[index] == 10 || 
                mSaveData.KnivesLevel[index] == 20 || 
                mSaveData.KnivesLevel[index] == 30 ||
                mSaveData.KnivesLevel[index] == 40 ||
                mSaveData.KnivesLevel[index] == 50)
            {
                SingletonMono<PopupManager>.instance.Push("PopupKnifeEvolution", new object[] { index });
            }

            return true;
        }

        /// <summary>
        /// The reload time is the reciprocal of the throw rate. For example, level 25 gives 3 per
        /// second, so about 0.333 seconds.
        /// </summary>
        public float GetKnifeReloadTime(int index)
        {
            return 1f / GetKnifePerSecond(index);
        }

        /// <summary>
        /// Rate tiers: below 10 gives 1, then one more per 10 levels up to 6 at level 50 and above.
        /// An unlocked or out-of-range knife reads level 0 and still gets 1.
        /// </summary>
        public int GetKnifePerSecond(int index)
        {
            int knifeLevel = GetKnifeLevel(index);
            int knifePerSecond = 1;
            if (knifeLevel >= 50)
            {
                knifePerSecond = 6;
            }
            else if (knifeLevel >= 40)
            {
                knifePerSecond = 5;
            }
            else if (knifeLevel >= 30)
            {
                knifePerSecond = 4;
            }
            else if (knifeLevel >= 20)
            {
                knifePerSecond = 3;
            }
            else if (knifeLevel >= 10)
            {
                knifePerSecond = 2;
            }
            return knifePerSecond;
        }

        /// <summary>
        /// Adds each unlocked knife's damage divided by its reload time, which equals damage times
        /// throws per second. For example, damage 100 at level 25 contributes about 300.
        /// </summary>
        public BigInteger GetTotalDPS()
        {
            BigInteger total = 0;
            for (int i = 0; i < GetNumUnlockedKnife(); i++)
            {
                total += GetKnifeDamage(i) / GetKnifeReloadTime(i);
            }

            return total;
        }

        #endregion
        #region knife ads upgrade
        /// <summary>
        /// Index of the knife currently offered for an ad-paid upgrade, or -1 when no offer is
        /// pending.
        /// </summary>
        int mAdsKnifeUpdateIndex = -1;
        public event Action<int> EventKnifeAdsUpdateSelected;

        /// <summary>
        /// Clearing the pending index lets CRCheckKnifeAdsUpdate pick a new offer.
        /// </summary>
        public void OnCancleAdsUpdate()
        {
            mAdsKnifeUpdateIndex = -1;
        }

        /// <summary>
        /// Loops forever: waits 30 seconds, then for an available video and no pending offer. It
        /// then offers a random unlocked knife the player cannot afford, and waits 60 seconds
        /// before the next round.
        /// </summary>
        IEnumerator CRCheckKnifeAdsUpdate()
        {
            while (true)
            {
                yield return new WaitForSeconds(30f);
                yield return new WaitUntil(() => SingletonMono<AdsManager>.instance.IsVideoAvaiable());
                yield return new WaitUntil(() => mAdsKnifeUpdateIndex == -1);

                // Only knives whose upgrade price exceeds the current balance qualify. If the
                // player can afford every knife, no offer is made this round.
                List<int> candidates = new List<int>();
                for (int i = 0; i < GetNumUnlockedKnife(); i++)
                {
                    BigInteger price = GetKnifeUpgradePrice(i);
                    if (price > GetSoftCurrency())
                    {
                        candidates.Add(i);
                    }
                }
                if (candidates.Count > 0)
                {
                    mAdsKnifeUpdateIndex = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                    if (EventKnifeAdsUpdateSelected != null)
                    {
                        EventKnifeAdsUpdateSelected(mAdsKnifeUpdateIndex);
                    }
                }

                yield return new WaitForSeconds(60);
            }
        }
        #endregion
        #region daily quest
        /// <summary>
        /// Asks DailyQuestManager to check for finished quests once per second, reusing one
        /// WaitForSeconds object each time.
        /// </summary>
        public IEnumerator CRDailyQuestCheckFinish()
        {
            WaitForSeconds waitTime = new WaitForSeconds(1);
            while (true)
            {
                Singleton<DailyQuestManager>.instance.CheckFinish();
                yield return waitTime;
            }
        }
        #endregion
        #region achievement
        /// <summary>
        /// Refreshes achievement notifications once per second, reusing one WaitForSeconds object.
        /// </summary>
        public IEnumerator CRAchievementUpdateNotify()
        {
            WaitForSeconds waitTime = new WaitForSeconds(1);
            while (true)
            {
                Singleton<AchievementManager>.instance.UpdateNotify();
                yield return waitTime;
            }
        }
        #endregion

        #region coroutine
        /// <summary>
        /// Runs the action on the next frame, after the current frame's work has finished.
        /// </summary>
        public void RunFunctionWithDelay(Action delayFunction)
        {
            StartCoroutine(CRDelayFunction(delayFunction));
        }

        IEnumerator CRDelayFunction(Action delayFunction)
        {
            yield return null; //wait 1 frame
            delayFunction();
        }

        #endregion

    }
}
