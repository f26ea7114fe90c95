/*
 * Tracks six booster kinds, each with a cooldown, an upgrade level and a count of remaining
 * charges, and saves them as JSON through the save manager under "booster". SetData has to run
 * before Update or any getter, because they all index mSaveData's arrays. Update counts cooldowns
 * down each frame and refreshes the matching main-menu button. PlayBooster checks unlock level,
 * cooldown, charges and enemy readiness, then hands the booster to KnifeManager, spends a charge
 * and restarts the cooldown. Unlocks come from the current game level compared with a fixed table,
 * and random rewards are picked by weight among unlocked boosters.
 */
using System;
using System.Collections.Generic;
using RalraLia;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Idle_Knife
{
    public class BoosterManager : ManualSingletonMono<BoosterManager>, ISaveData
    {
        /// <summary>
        /// The enum values index every per-booster array. NUM is both the count (6) used as a loop
        /// bound and the "nothing picked" marker in random selection.
        /// </summary>
        public enum eBoosterType
        {
            None = -1,
            Rocket,
            Shuriken,
            Saw,
            Scissor,
            BigKnife,
            Fork,

            NUM
        }

        public event Action<eBoosterType> EventOnUseBooster;

        public class SaveData
        {
            /// <summary>
            /// These three arrays are indexed by (int)eBoosterType and padded to 6 entries in
            /// SetData.
            /// </summary>
            public float[] Cooldown;
            public int[] Level;
            public int[] Remain;
        }

        private SaveData mSaveData;

        public Sprite[] BoosterIcon;
        public Sprite[] UIBoosterIcon;

        /// <summary>
        /// Seconds a booster waits after use. Update subtracts Time.deltaTime, which scales with
        /// timeScale, so the countdown runs at half speed while OnBoosterStart has time slowed to
        /// 0.5.
        /// </summary>
        private static float[] sBoosterCooldown =
            new float[6] {3, 3, 5, 10, 5, 5};

        /// <summary>
        /// Game level needed per booster, in ascending order; GetUnlockedBooster relies on that
        /// order to treat the unlocked boosters as a prefix of the enum.
        /// </summary>
        private static int[] sBoosterUnlockLv = new int[6] {2, 10, 30, 50, 100, 150};
        /// <summary>
        /// Pick weights out of 100 (32+22+7+15+7+17 = 100) used by the random booster methods.
        /// </summary>
        private static int[] sBoosterRandomBooster = new int[6] {32, 22, 7, 15, 7, 17};

        /// <summary>
        /// UpgradeBooster stops at this level, so levels run 0..10 and stay inside the 11 price
        /// entries.
        /// </summary>
        public static int sMaxLevel = 10;

        /// <summary>
        /// Upgrade cost indexed by the booster's current level.
        /// </summary>
        private static BigInteger[] sUpgradePrice = new BigInteger[11]
        {
            new BigInteger(1, 5), new BigInteger(1, 9), new BigInteger(1, 15), new BigInteger(1, 25), new BigInteger(1, 40),
            new BigInteger(1, 60), new BigInteger(1, 80), new BigInteger(1, 105), new BigInteger(1, 130), new BigInteger(1, 160), new BigInteger(1, 200)
        };

        private static int[] sDamageMutilPerLv = new int[11]
            {50, 200, 500, 1000, 2000, 4000, 8000, 16000, 32000, 64000, 128000};

        /// <summary>
        /// Booster damage indexed by booster level.
        /// </summary>
        private static BigInteger[] sDamageLv = new BigInteger[12]
        {
            new BigInteger(1, 3), new BigInteger(1, 5), new BigInteger(1, 9), new BigInteger(1, 15),
            new BigInteger(1, 25), new BigInteger(1, 40), new BigInteger(1, 60), new BigInteger(1, 80),
            new BigInteger(1, 105), new BigInteger(1, 130), new BigInteger(1, 160), new BigInteger(1, 200)
        };

        public object GetData()
        {
            return mSaveData;
        }

        /// <summary>
        /// Empty data starts a fresh save with zero cooldowns and levels and one charge of each
        /// booster; otherwise the JSON is parsed. Arrays shorter than 6 are then padded with zeros,
        /// so saves holding fewer boosters can still be indexed by every type.
        /// </summary>
        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                mSaveData = new SaveData();
                mSaveData.Cooldown = new float[6];
                mSaveData.Level = new int[6];
                mSaveData.Remain = new int[6];
                for (int i = 0; i < 6; i++)
                {
                    mSaveData.Remain[i] = 1;
                }
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveData>(data);
            }

            if (mSaveData.Cooldown.Length < 6)
            {
                Array.Resize(ref mSaveData.Cooldown, 6);
            }

            if (mSaveData.Level == null)
            {
                mSaveData.Level = new int[6];
            }
            else if (mSaveData.Level.Length < 6)
            {
                Array.Resize(ref mSaveData.Level, 6);
            }

            if (mSaveData.Remain == null)
            {
                // A save without a Remain array gets zero charges, unlike a fresh save, which gets
                // one of each.
                mSaveData.Remain = new[] {0, 0, 0, 0, 0, 0};
            }
            else if (mSaveData.Remain.Length < 6)
            {
                Array.Resize(ref mSaveData.Remain, 6);
            }
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("booster", this);
        }

        public BigInteger GetBoosterDamage(eBoosterType type)
        {
            int level = GetBoosterLevel(type);
            return sDamageLv[level];
        }

        /// <summary>
        /// Binds each main-menu booster button to its type; MainMenu must hold at least NUM
        /// buttons.
        /// </summary>
        public void Init()
        {
            for (int i = 0; i < (int) eBoosterType.NUM; i++)
            {
                SingletonUI<MainMenu>.instance.BoosterButton[i].Init((eBoosterType) i);
            }
        }

        /// <summary>
        /// A cooldown can end slightly below zero; IsReadyBooster tests &lt;= 0, so that still
        /// counts as ready.
        /// </summary>
        void Update()
        {
            for (int i = 0; i < (int) eBoosterType.NUM; i++)
            {
                if (mSaveData.Cooldown[i] > 0)
                {
                    mSaveData.Cooldown[i] -= Time.deltaTime;
                }

                UpdateUI((eBoosterType) i);
            }
        }

        public int GetBoosterLevel(eBoosterType type)
        {
            return mSaveData.Level[(int) type];
        }

        public BigInteger GetUpgradePrice(eBoosterType type)
        {
            return sUpgradePrice[mSaveData.Level[(int) type]];
        }

        /// <summary>
        /// Returns false with nothing spent at max level or when soft currency is short; otherwise
        /// pays the price for the current level and raises the level by one.
        /// </summary>
        public bool UpgradeBooster(eBoosterType type)
        {
            int lv = mSaveData.Level[(int) type];
            if (lv >= sMaxLevel)
            {
                return false;
            }

            BigInteger money = ManualSingletonMono<BoosterManager>.instance.GetUpgradePrice(type);

            if (SingletonMono<GameManager>.instance.GetSoftCurrency() < money)
            {
                return false;
            }
            
            SingletonMono<GameManager>.instance.UseSoftCurrency(money);

            mSaveData.Level[(int) type]++;
            return true;
        }

        public SpriteRenderer FadeFX;
        private int mPlayerBooster;

        /// <summary>
        /// Counts overlapping boosters, slows the game to half speed and fades the overlay to half
        /// alpha. DOKill stops any running fade first so two tweens don't fight over alpha.
        /// </summary>
        public void OnBoosterStart()
        {
            mPlayerBooster++;

            Time.timeScale = 0.5f;
            FadeFX.DOKill();
            FadeFX.DOFade(0.5f, 0.1f);
        }

        /// <summary>
        /// Only when the last active booster finishes does time go back to normal and the overlay
        /// fade out after 0.5 s. The clamp to zero absorbs extra Done calls.
        /// </summary>
        public void OnBoosterDone()
        {
            mPlayerBooster--;

            if (mPlayerBooster <= 0)
            {
                mPlayerBooster = 0;
                FadeFX.DOKill();
                FadeFX.DOFade(0, 0.1f).SetDelay(0.5f);
                Time.timeScale = 1.0f;
            }
        }

        /// <summary>
        /// Returns false with no side effects if the booster is locked, cooling down, out of
        /// charges, or LevelManager reports no ready enemy.
        /// </summary>
        public bool PlayBooster(eBoosterType type)
        {
            if (!IsUnlockedBooster(type) || !IsReadyBooster(type) || !SingletonMono<LevelManager>.instance.CheckReadyEnemy())
            {
                return false;
            }

            switch (type)
            {
                case eBoosterType.BigKnife:
                    break;
                case eBoosterType.Rocket:
                    break;
                case eBoosterType.Fork:
                    break;
                case eBoosterType.Saw:
                    break;
                case eBoosterType.Shuriken:
                    break;
                case eBoosterType.Scissor:
                    break;
            }

            SingletonMono<KnifeManager>.instance.PlayBooster(type);
            

            // Spends one charge and restarts the full cooldown, then refreshes the button so it
            // shows the new state.
            mSaveData.Remain[(int) type]--;
            mSaveData.Cooldown[(int) type] = sBoosterCooldown[(int) type];

            UpdateUI(type);
            
            // Tracking receives the enum name, for example "Rocket".
            SingletonMono<TrackingManager>.instance.TrackingUseBooster(type.ToString());
            
            if (EventOnUseBooster != null)
            {
                EventOnUseBooster?.Invoke(type);
            }
            
            return true;
        }

        private void UpdateUI(eBoosterType type)
        {
            SingletonUI<MainMenu>.instance.BoosterButton[(int) type].UpdateUI();
        }

        public float GetCooldown(eBoosterType type)
        {
            return mSaveData.Cooldown[(int) type];
        }

        /// <summary>
        /// Level 10, for example, unlocks Rocket (2) and Shuriken (10) but not Saw (30).
        /// </summary>
        public bool IsUnlockedBooster(eBoosterType type)
        {
            return SingletonMono<GameManager>.instance.CurrentLevel() >= sBoosterUnlockLv[(int)type];
        }

        public int GetUnlockLV(eBoosterType type)
        {
            return sBoosterUnlockLv[(int) type];
        }

        /// <summary>
        /// Needs both an expired cooldown and at least one charge.
        /// </summary>
        public bool IsReadyBooster(eBoosterType type)
        {
            return GetCooldown(type) <= 0 && GetRemainBooster(type) > 0;
        }

        public int GetRemainBooster(eBoosterType type)
        {
            return mSaveData.Remain[(int) type];
        }

        public void AddBooster(eBoosterType type, int num)
        {
            mSaveData.Remain[(int) type] += num;
        }

        /// <summary>
        /// Walks the weights over the unlocked boosters only. With two unlocked, a roll of 40 fails
        /// Rocket's 32, drops to 8 and picks Shuriken. A roll of 70 goes 38 and then 16 without a
        /// match, so the pick falls back to a uniform choice among the unlocked ones. With all six
        /// unlocked the weights cover 0..99 and the fallback is never reached. Returns an empty
        /// list when nothing is unlocked and changes no charges.
        /// </summary>
        public List<eBoosterType> GetRandomBooster(int num)
        {
            List<eBoosterType> list = new List<eBoosterType>();
            
            int maxNum = GetUnlockedBooster();
            if (maxNum == 0)
            {
                return list;
            }

            for (int i = 0; i < num; i++)
            {
                int rand = UnityEngine.Random.Range(0, 100);

                eBoosterType type = eBoosterType.NUM;
                for (int j = 0; j < maxNum; j++)
                {
                    if (rand < sBoosterRandomBooster[j])
                    {
                        type = (eBoosterType) j;
                        break;
                    }
                    else
                    {
                        rand -= sBoosterRandomBooster[j];
                    }
                }
                
                if (type == eBoosterType.NUM)
                {
                    type = (eBoosterType) UnityEngine.Random.Range(0, maxNum);
                }
                
                list.Add(type);
            }

            return list;
        }

        /// <summary>
        /// Same weighted pick as GetRandomBooster, but each pick also adds one charge of that
        /// booster.
        /// </summary>
        public List<eBoosterType> AddRandomBooster(int num)
        {
            List<eBoosterType> list = new List<eBoosterType>();
            
            int maxNum = GetUnlockedBooster();
            if (maxNum == 0)
            {
                return list;
            }

            for (int i = 0; i < num; i++)
            {
                int rand = UnityEngine.Random.Range(0, 100);

                eBoosterType type = eBoosterType.NUM;
                for (int j = 0; j < maxNum; j++)
                {
                    if (rand < sBoosterRandomBooster[j])
                    {
                        type = (eBoosterType) j;
                        break;
                    }
                    else
                    {
                        rand -= sBoosterRandomBooster[j];
                    }
                }
                
                if (type == eBoosterType.NUM)
                {
                    type = (eBoosterType) UnityEngine.Random.Range(0, maxNum);
                }
                
                mSaveData.Remain[(int) type]++;
                list.Add(type);
            }

            return list;
        }

        /// <summary>
        /// Stops at the first locked booster, so the result is both a count and the exclusive upper
        /// index of unlocked types.
        /// </summary>
        public int GetUnlockedBooster()
        {
            int count = 0;
            int level = SingletonMono<GameManager>.instance.CurrentLevel();
            for (int i = 0; i < (int) eBoosterType.NUM; i++)
            {
                if (level >= GetUnlockLV((eBoosterType) i))
                {
                    count++;
                }
                else
                {
                    break;
                }
            }

            return count;
        }

        public event Action EventOnBoosterUnlock;
        /// <summary>
        /// Shows the unlock popup only when the current level equals the threshold of the highest
        /// unlocked booster, meaning it was just reached. Level 30 gives 3 unlocked, and index 2
        /// (Saw) has threshold 30, so the popup shows after 1 s with Saw as its parameter. At level
        /// 31 it does not show.
        /// </summary>
        public void CheckUnlock()
        {
            if (GetUnlockedBooster() == 0)
            {
                return;
            }

            if (SingletonMono<GameManager>.instance.CurrentLevel() == GetUnlockLV((eBoosterType)(GetUnlockedBooster() - 1)))
            {
                object[] param = new object[1]
                {
                    (eBoosterType) (GetUnlockedBooster() - 1)
                };
                SingletonMono<PopupManager>.instance.DelayPush(1.0f, "PopupUnlockBooster", param, true);
                if (EventOnBoosterUnlock != null)
                {
                    EventOnBoosterUnlock.Invoke();
                }
            }
        }

        /// <summary>
        /// Highest damage among unlocked boosters, or 0 when none is unlocked.
        /// </summary>
        public BigInteger GetMaxBoosterDmg()
        {
            BigInteger maxDmg = 0;
            int total = GetUnlockedBooster();

            if (total == 0)
            {
                return 0;
            }
            
            for (int i = 0; i < total; i++)
            {
                if (maxDmg < GetBoosterDamage((eBoosterType) i))
                {
                    maxDmg = GetBoosterDamage((eBoosterType) i);
                }
            }

            return maxDmg;
        }

        /// <summary>
        /// Sums charges of unlocked boosters only; charges held for locked ones are not counted.
        /// </summary>
        public int GetAllRemainBooster()
        {
            int total = 0;
            int unlockTotal = GetUnlockedBooster();
            if (unlockTotal == 0)
            {
                return 0;
            }
            for (int i = 0; i < unlockTotal; i++)
            {
                total += GetRemainBooster((eBoosterType) i);
            }

            return total;
        }

        /// <summary>
        /// Index of the sprite in BoosterIcon, or -1 when it is absent.
        /// </summary>
        public int FindBoosterBySprite(Sprite s)
        {
            return Array.FindIndex(BoosterIcon, x => x == s);
        }
    }
}
