/*
 * Gives each localized string an id, grouped by menus, boosters, stats, knives, achievements,
 * daily quests and the tutorial.
 */
namespace RalraLia.Localization
{
    // every id of the string table (Resources/Localization.txt)
    public enum eLocalizationID
    {
        /// <summary>
        /// NONE, value 0, is LocalizationText's default and makes it leave the text to other code.
        /// </summary>
        NONE,

        // menus and popups
        READY,
        UNLOCK,
        LEAVE,
        TIME_BOSS,
        STAGE,
        LEVEL,
        LV_KNIFE,
        HIT,
        LOCKED,
        KNIFE_DMG,
        KNIFE_SPAWN_RATE,
        BONUS,
        CLAIM,
        CLAIMED,
        REWARD,
        DAY,
        ADS,
        ADS_BONUS,
        VIP,
        LUCKY_BONUS,
        BONUS_BOOSTER,
        DOUBLE_REWARD,
        DEFEAT_ENEMY,
        KNIFE,
        FOOD,
        UPGRADE,
        BOOSTER,
        SHOP,
        SETTINGS,
        DAILY_QUEST,
        ACHIEVEMENT,

        // boosters
        ROCKET,
        SHURIKEN,
        SAW,
        SCISSOR,
        BIG_KNIFE,
        FORK,

        // stats
        STAT_POWER,
        STAT_SPAWN_NUM,
        STAT_SPAWN_RATE,
        STAT_OFFLINE_GOLD,
        STAT_CRIT_CHANCE,
        STAT_CRIT_DAMAGE,

        // knives (KnivesConfig)
        KITCHEN_KNIFE,
        DAGGER,
        CLEAVER,
        BUTTERFLY_KNIFE,
        HUNTING_KNIFE,
        KUNAI,
        MACHETE,
        KATANA,

        // achievements (AchievementConfig)
        ACH_LEVEL_NAME,
        ACH_LEVEL_DESC,
        ACH_KNIFE_NAME,
        ACH_KNIFE_DESC,
        ACH_STAT_NAME,
        ACH_STAT_DESC,
        ACH_BOOSTER_NAME,
        ACH_BOOSTER_DESC,

        // daily quests (DailyQuestConfig)
        DQ_TAP,
        DQ_TIME_BOSS,
        DQ_LEVEL,
        DQ_SKILL,
        DQ_UPGRADE,
        DQ_QUEST,

        // tutorial (TutorialConfig)
        TUT_TAP_TO_THROW
    }
}
