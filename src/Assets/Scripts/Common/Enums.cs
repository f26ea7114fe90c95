/*
 * Enumerations shared across the game: stats, daily quest and achievement slots, and shield
 * shapes.
 */
namespace Idle_Knife
{
    // in the order of FormularManager's switches; Damage is the Power stat
    public enum eStat
    {
        Power,
        SpawnNum,
        SpawnRate,
        OfflineGold,
        CritChange,
        CritDamage,
        /// <summary>
        /// Damage has the same value 0 as Power, so the two cannot both appear as cases of one
        /// switch.
        /// </summary>
        Damage = Power
    }

    // progress index of DailyQuestManager
    public enum eDailyQuestType
    {
        Tap,
        JoinTimeBoss,
        CompleteLevel,
        UseSkill,
        Upgrade,
        CompleteQuest,
        /// <summary>
        /// NUM equals the count of members before it and sizes per-type arrays.
        /// </summary>
        NUM
    }

    public enum eAchievementType
    {
        CompleteLevel,
        UpgradeKnife,
        UpgradeStat,
        UpgradeBooster,
        /// <summary>
        /// AchievementManager.Init grows its saved arrays to this count.
        /// </summary>
        NUM
    }

    public enum eShiedSize
    {
        Full,
        Half,
        Third,
        Fourth,
        Eighth
    }

    public enum eSpecialShiedSize
    {
        HalfCircle,
        FourthCircle,
        SixthCircle,
        Square,
        Square_1,
        Square_2,
        Fan,
        FourCircle,
        ThreeCircle,
        Fan_1,
        Cover,
        Cover_1,
        Circle,
        Rhombus,
        Gear,
        Gear_1,
        Barrier
    }
}
