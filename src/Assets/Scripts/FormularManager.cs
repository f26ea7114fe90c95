/*
 * Computes the game's balance numbers and caches them in static fields: enemy HP and gold reward
 * for the current level, stat values and upgrade prices, and each knife's power and upgrade price.
 * Init fills every cache. After that, the matching Update method must be called again whenever a
 * level changes, because the getters only return cached values. GetTimeBossHP and
 * GetTimeBossReward are worked out on each call from current DPS, crit stats, booster damage and
 * the basic reward. Their level argument is not read.
 */
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class FormularManager
    {
        /// <summary>
        /// Boss HP multipliers, chosen by boss index modulo the array length; the early set applies
        /// below level 28.
        /// </summary>
        private static float[] sEarlyBossFactor = new float[] { 1.95f, 1.95f, 1.95f, 1.5f, 1.5f };
        private static float[] sBossFactor = new float[] { 2.0f, 2.25f, 2.5f, 2.65f, 2.8f };
        private static int sStageFactor = 40;

        #region -- ENEMY HP AND REWARD -- 

        private static BigInteger sMaxHP;
        private static BigInteger sReward;

        private static BigInteger sLastReward = new BigInteger(0L);
        private static BigInteger sBasicReward;
        private static BigInteger sLastBasicReward = new BigInteger(0L);

        #endregion

        private const float BasePriceFactor = 2.0f;

        #region --STAT UPDATE-- 

        private static float sBaseCrit = 0.05f;
        private static int sBaseCritDmg = 2;

        /// <summary>
        /// Indexed by the int value of eStat; Init fills indices 0 to 5.
        /// </summary>
        private static BigInteger[] sUpgradePrice = new BigInteger[6];
        private static double[] sStatValue = new double[6];

        private static BigInteger sKnifePowerValue;
        /// <summary>
        /// Allocated in Init with one slot per knife; the knife methods read their lengths, so they
        /// need Init to have run.
        /// </summary>
        private static BigInteger[] sKnifePower;
        private static BigInteger[] sKnifeUpdatePrice;

        #endregion

        public static void Init()
        {
            // Fills the price and value of each of the six stats in eStat order.
            for (int i = 0; i < 6; i++)
            {
                UpdateStatUpgradePrice((eStat)i);
                UpdateStatValue((eStat)i);
            }

            UpdateEnemyHPAndReward();

            sKnifePower = new BigInteger[GameManager.instance.GetTotalNumKnife()];
            sKnifeUpdatePrice = new BigInteger[GameManager.instance.GetTotalNumKnife()];
            for (int i = 0; i < GameManager.instance.GetTotalNumKnife(); i++)
                UpdateKnifeValue(i);
        }

        public static BigInteger GetTimeBossHP(int level)
        {
            // Expected hit size is DPS times the average crit multiplier, chance times crit damage
            // plus the non-crit share; e.g. chance 0.1 and damage 3.5 give 0.35 + 0.9 = 1.25, then
            // times 120 for the DPS part.
            BigInteger basicHP = GameManager.instance.GetTotalDPS() * (GetStatValue(eStat.CritChange) * GetStatValue(eStat.CritDamage) + (1 - GetStatValue(eStat.CritChange))) * 120f;
            BigInteger bosterHP = BoosterManager.instance.GetMaxBoosterDmg() * 3f;

            return basicHP + bosterHP;
        }

        public static BigInteger GetTimeBossReward(int level)
        {
            return GetBasicReward() * 20;
        }

        public static BigInteger GetMaxHP()
        {
            return sMaxHP;
        }

        public static BigInteger GetReward()
        {
            return sReward;
        }

        public static BigInteger GetLastReward()
        {
            return sLastReward;
        }

        public static BigInteger GetBasicReward()
        {
            return sBasicReward;
        }

        public static BigInteger GetLastBasicReward()
        {
            return sLastBasicReward;
        }

        public static void UpdateEnemyHPAndReward()
        {
            // The previous results are kept before recomputing, so callers can compare the old and
            // new values.
            sLastReward = sReward;
            sLastBasicReward = sBasicReward;

            int currentLevel = GameManager.instance.CurrentLevel();
            // HP grows by a different per-level factor in each band: 1.45 up to level 29, 1.35 for
            // the next 29 levels, 1.30 for the next 29, 1.28 for up to 119 levels from 89, then
            // 1.19 with no cap from 209; e.g. level 4 gives 500 × 1.45^4 ≈ 2210.
            sMaxHP = 500f * BigInteger.Pow(1.45f, Mathf.Min(currentLevel, 29));
            if (currentLevel >= 29)
                sMaxHP *= BigInteger.Pow(1.35f, Mathf.Min(currentLevel - 29, 29));
            if (currentLevel >= 59)
                sMaxHP *= BigInteger.Pow(1.30f, Mathf.Min(currentLevel - 59, 29));
            if (currentLevel >= 89)
                sMaxHP *= BigInteger.Pow(1.28f, Mathf.Min(currentLevel - 89, 119));
            if (currentLevel >= 209)
                sMaxHP *= BigInteger.Pow(1.19f, currentLevel - 209);
            // Level 4 reward is 2210 × 0.05 + 5 × 50 ≈ 360.5; the basic reward is rounded here,
            // before any boss multiplier, so it stays the plain stage rate.
            sReward = sMaxHP * 0.05f + (currentLevel + 1) * 50;
            sBasicReward = BigInteger.RoundToInt(sReward);
            // Every fifth level is a boss: at level 4 the boss index is 0, so HP × 1.95 ≈ 4310,
            // and the reward is multiplied by 2 × 2.0, giving about 1442 after rounding; the
            // reward multiplier always uses sBossFactor, even for early bosses.
            if ((currentLevel + 1) % 5 == 0)
            {
                int bossIndex = currentLevel / 5;
                if (currentLevel < 28)
                    sMaxHP *= sEarlyBossFactor[bossIndex % sEarlyBossFactor.Length];
                else
                    sMaxHP *= sBossFactor[bossIndex % sBossFactor.Length];
                sReward *= 2 * sBossFactor[bossIndex % sBossFactor.Length];
            }
            sReward = BigInteger.RoundToInt(sReward);
        }

        public static BigInteger GetUpgradeRequire(eStat _stat)
        {
            return sUpgradePrice[(int)_stat];
        }

        public static BigInteger GetKnifePower()
        {
            return sKnifePowerValue;
        }

        public static double GetStatValue(eStat _stat)
        {
            return sStatValue[(int)_stat];
        }

        public static void UpdateStatValue(eStat _stat)
        {
            int _level = GameManager.instance.GetStatLevel(_stat);
            double _value = 0;
            switch (_stat)
            {
                case eStat.Power:
                    _value = _level;
                    // Knife power is the greater of the level and 1.5 × 1.17^level, rounded.
                    sKnifePowerValue = BigInteger.RoundToInt(BigInteger.Max(_level, 1.5f * BigInteger.Pow(1.17f, _level)));
                    break;
                case eStat.SpawnNum:
                    _value = _level;
                    break;
                case eStat.SpawnRate:
                    _value = _level - 1;
                    break;
                case eStat.OfflineGold:
                    _value = _level;
                    break;
                case eStat.CritChange:
                    // Crit chance starts at 5% and gains 0.5% per level, e.g. level 10 gives 0.10;
                    // crit damage starts at 2 and gains 0.15 per level, e.g. level 10 gives 3.5.
                    _value = sBaseCrit + _level * 0.005f;
                    break;
                case eStat.CritDamage:
                    _value = sBaseCritDmg + _level * 0.15f;
                    break;
            }
            sStatValue[(int)_stat] = _value;
        }

        public static void UpdateStatUpgradePrice(eStat _stat)
        {
            int _level = GameManager.instance.GetStatLevel(_stat);
            BigInteger _value = 0;
            switch (_stat)
            {
                case eStat.Power:
                    _value = BigInteger.RoundToInt(BigInteger.Max(_level, 2.2f * BigInteger.Pow(1.185f, _level) + 2.5f * BigInteger.Pow(1.1f, _level)));
                    break;
                case eStat.SpawnNum:
                    _value = new BigInteger(5f, 4 * _level + (_level > 2 ? _level / 2 : 0));
                    break;
                case eStat.SpawnRate:
                    _value = new BigInteger(1f, 1 + 2 * (_level - 2) + ((_level - 1) > 3 ? (_level - 1) / 2 : 0) + ((_level - 1) > 4 ? (_level - 1) / 2 : 0)) * 5;
                    // SpawnRate has a floor of 5 before the doubling, so its final price is at
                    // least 10.
                    if (_value < 5)
                        _value = 5;
                    break;
                case eStat.OfflineGold:
                    _value = new BigInteger(4f, 1 + 4 * (_level - 1)) * 100f;
                    break;
                case eStat.CritChange:
                    // At level 0 this gives 2 × 2^0 = 2, which becomes 4 after the doubling; Max
                    // keeps the base price at least 1.
                    _value = BigInteger.RoundToInt(BigInteger.Max(1, 2f * BigInteger.Pow(2, _level * 2f)));
                    break;
                case eStat.CritDamage:
                    _value = BigInteger.RoundToInt(BigInteger.Max(1, 2f * BigInteger.Pow(1.5f, _level * 2f)));
                    break;
            }
            sUpgradePrice[(int)_stat] = (_value * 2f);
        }

        public static void UpdateKnifeValue(int knifeIndex)
        {
            // Out-of-range indices are ignored, and the getters below return 0 for them.
            if (knifeIndex < 0 || knifeIndex >= sKnifeUpdatePrice.Length)
                return;

            // Level 0 is treated as level 1, so the level-growth factor is never below 1.
            int currentLevel = Mathf.Max(1, GameManager.instance.GetKnifeLevel(knifeIndex));
            // Each knife index is 25 times the previous one; e.g. knife 1 at level 1 has power 10
            // × 25 = 250 and price 100 × 25 × 2 = 5000, and each level adds 10% to power and 15%
            // to price.
            sKnifePower[knifeIndex] = 10 * BigInteger.Pow(25, knifeIndex) * BigInteger.Pow(1.1f, currentLevel - 1);
            sKnifeUpdatePrice[knifeIndex] = 100 * BigInteger.Pow(25, knifeIndex) * BigInteger.Pow(1.15f, currentLevel - 1) * 2f;
        }

        public static BigInteger GetKnifePower(int knifeIndex)
        {
            if (knifeIndex < 0 || knifeIndex >= sKnifePower.Length)
                return 0;

            return sKnifePower[knifeIndex];
        }

        public static BigInteger GetKnifeUpdatePrice(int knifeIndex)
        {
            if (knifeIndex < 0 || knifeIndex >= sKnifeUpdatePrice.Length)
                return 0;

            return sKnifeUpdatePrice[knifeIndex];
        }
    }
}
