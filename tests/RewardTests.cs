/*
 * Each test starts the game from a prepared save and checks rewards through shown text, popups and
 * private state read by reflection. Save puts the level save and the finished tutorial first,
 * followed by optional JSON entries. Daily and Quests date those entries against today's UTC day
 * of the year. Row finds an achievement popup row by its shown name, so Cell and Claim can address
 * that row's numbered progress, reward and claim texts and its button.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace IdleKnife.Tests
{
    // fairy bonus, daily reward, daily quests, achievements, collection
    public class RewardTests
    {
        static int Today => DateTime.UtcNow.DayOfYear;
        /// <summary>
        /// This is a day number other than today's (1, or 2 when today is day 1), so a save dated
        /// with it reads as a past day.
        /// </summary>
        static int OtherDay => Today == 1 ? 2 : 1;

        static string Save(int level, params (string, string)[] more) =>
            Game.Saved(new[] { ("game_data", Game.Level(level)), ("tutorial_save", Game.TutorialDone) }.Concat(more).ToArray());

        /// <summary>
        /// claimedDay counts the claimed days of the week, and dating the last claim on another day
        /// makes the game offer the next one, so Daily(6) sets up the seventh day.
        /// </summary>
        static (string, string) Daily(int claimedDay) => ("dailyreward", "{\"ClaimedDay\":" + claimedDay + ",\"LastClaimDay\":" + OtherDay + "}");

        static (string, string) Quests(string claimed, int day) =>
            ("dailyquest", "{\"ProgressData\":[150,0,5,0,10,2],\"ClaimedData\":[" + claimed + "],\"CurrentDay\":" + day + "}");

        /// <summary>
        /// Builds one Do call of n taps, each followed by 0.1 s, so Taps(g, 105) sends 210
        /// commands, about 10.5 s of game time.
        /// </summary>
        static void Taps(Game g, int n) => g.Do(Enumerable.Range(0, n).SelectMany(i => new[] { "tap 369 791", "wait 0.1" }).ToArray());

        // taps the fruit until it is defeated, then closes what that opened
        static void Defeat(Game g)
        {
            // A change in the stage bar text marks the win; the loop runs up to 60 rounds of 10
            // taps, about 60 s of game time.
            var bar = g.StageBar();
            for (int i = 0; i < 60 && g.StageBar() == bar && !g.Popups().Any(); i++) Taps(g, 10);
            while (g.Popups().Any()) g.Do("back", "wait 0.5");
        }

        /// <summary>
        /// Reads "1.8K" as 1800 and "+250" as 250.
        /// </summary>
        static int Number(string s) => s.EndsWith("K") ? (int)(double.Parse(s.TrimEnd('K')) * 1000) : int.Parse(s.TrimStart('+'));
        static int Oranges(Game g) => Number(g.Text("SoftCurrencyText") ?? g.Text("SoftCurrencyText #1"));
        static int Diamonds(Game g) => int.Parse(g.Text("HardCurrencyText"));

        // the PopupAchievement row with that name: its NameText #k goes with ClaimButton #k, CurrentProgressText #k...
        static int Row(Game g, string name)
        {
            // Show prints lines such as "NameText #3: Tapper"; CR is trimmed before the name is
            // compared, and First throws when no row has the name.
            var line = g.Show().Split('\n').First(l => l.StartsWith("NameText #") && l.TrimEnd('\r').EndsWith(": " + name));
            // "NameText #" is 10 characters, so the number runs from index 10 to the colon: in
            // "NameText #3: Tapper" the colon is at 11, giving "3".
            return int.Parse(line.Substring(10, line.IndexOf(':') - 10));
        }

        static string Cell(Game g, string name, string text = "CurrentProgressText") => g.Text(text + " #" + Row(g, name));
        /// <summary>
        /// Returns the Do output, which the tests search for "not interactable" when a claim must
        /// be refused.
        /// </summary>
        static string Claim(Game g, string name) => g.Do("click ClaimButton " + Row(g, name));

        /// <summary>
        /// Closes the named generic singleton over a game type and reads its static instance, so
        /// ("SingletonMono", "LevelManager") reads SingletonMono&lt;LevelManager&gt;.instance.
        /// </summary>
        static object Instance(Game g, string singleton, string type) =>
            g.Type("Assembly-CSharp", "RalraLia." + singleton + "`1").MakeGenericType(g.Type("Assembly-CSharp", "Idle_Knife." + type)).GetProperty("instance").GetValue(null);

        static object Get(object o, string member)
        {
            // Looks for a field first and then a property, public or not; when neither exists,
            // GetProperty returns null and the call throws.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var f = o.GetType().GetField(member, flags);
            return f != null ? f.GetValue(o) : o.GetType().GetProperty(member, flags).GetValue(o);
        }

        static bool Badge(Game g) => (bool)Get(Get(Instance(g, "ManualSingletonMono", "MainMenu"), "AchievementButtonNotify"), "activeSelf");

        [Fact]
        public void FairyBonusLightsAfter45SecondsAndItsClaimPaysOranges()
        {
            using var g = new Game(Save(2));
            // After 40 s the countdown reads under ten seconds ("00:0…"), and six more seconds
            // make the bonus available.
            g.Do("wait 40");
            Assert.StartsWith("00:0", g.Text("BonusCooldownText"));
            g.Do("wait 6");
            int before = Oranges(g);
            g.Do("click BonusButton", "wait 0.5");
            int reward = Number(g.Text("OrangeRewardText"));
            g.Do("click ClaimButton", "wait 3");
            Assert.Equal("BONUS REWARD", g.Text("TittleText"));
            // The gain must match the popup's reward, allowing up to 20 oranges gained in the
            // three seconds between.
            Assert.InRange(Oranges(g) - before, reward, reward + 20);
            g.Do("click ClaimButton", "wait 1");
            Assert.Empty(g.Popups());
            Assert.StartsWith("00:4", g.Text("BonusCooldownText"));
            Assert.Empty(g.Exceptions);
        }

        [Fact]
        public void FairyTimerWaitsForPopupsAndWithoutBoostersTheLuckyBonusAdPaysDoubleAndBoosters()
        {
            using var g = new Game(Save(2, ("booster", "{\"Cooldown\":[0,0,0,0,0,0],\"Level\":[1,0,0,0,0,0],\"Remain\":[0,0,0,0,0,0]}")));
            // After 20 s of play and 30 s with settings open, the button is not ready after 51 s,
            // so the timer stood still while the popup was up.
            g.Do("wait 20", "click SettingButton", "wait 30", "click CloseButton", "wait 1");
            Assert.True(g.HasButton("BonusButton", false));
            g.Do("wait 25", "click BonusButton", "wait 0.5");
            Assert.Equal("LUCKY BONUS", g.Text("TitleText"));
            Assert.Equal("x1", g.Text("CooldownText #1"));
            g.Do("back", "wait 0.5");
            int before = Oranges(g);
            g.Do("click BonusButton", "wait 0.5", "network off", "click AdsButton", "wait 0.5");
            Assert.Equal(new[] { "PopupBonus", "PopupNoInternet" }, g.Popups());
            int reward = Number(g.Text("OrangeRewardText"));
            g.Do("click OKButton", "network on", "click AdsButton", "wait 3");
            Assert.Equal("BOOSTER REWARD", g.Text("TittleText"));
            // The ad pays twice the shown reward (plus up to 20 gained meanwhile) and one more use
            // of the first booster, taking it from x1 to x2.
            Assert.InRange(Oranges(g) - before, 2 * reward, 2 * reward + 20);
            Assert.Equal("x2", g.Text("CooldownText #1"));
            Assert.Empty(g.Exceptions);
        }

        [Fact]
        public void DailyRewardOnANewDayShowsTheWeekAndItsClaimPaysThatDay()
        {
            var folder = Save(4, Daily(0));
            using (var g = new Game(folder))
            {
                g.Do("wait 1");
                Assert.Equal("Day 1", g.Text("DayText_1"));
                Assert.Equal("30", g.Text("AmountText_7"));
                g.Do("click ClaimButton", "wait 3");
                Assert.Equal(new[] { "PopupOrangeDailyReward" }, g.Popups());
                Assert.Equal("1.8K", g.Text("SoftCurrencyText #1"));
                g.Do("click ClaimButton", "wait 0.5", "quit");
            }
            // The save records one claimed day dated today, so the restart below opens no popup.
            Assert.Equal("{\"SAVE_VERSION\":1,\"ClaimedDay\":1,\"LastClaimDay\":" + Today + "}", Game.Prefs(folder)["dailyreward"]);
            using (var g = new Game(folder))
            {
                g.Do("wait 3");
                Assert.Empty(g.Popups());
            }
        }

        [Fact]
        public void DailyRewardAdvancesOnlyOnClaimWrapsAfterDay7AndDay4UnlocksTheCooldownBooster()
        {
            var folder = Save(4, Daily(6));
            // Opening and quitting without a claim keeps ClaimedDay at 6, because the day only
            // advances on a claim.
            using (var g = new Game(folder)) g.Do("wait 1", "quit");
            Assert.Contains("\"ClaimedDay\":6", Game.Prefs(folder)["dailyreward"]);
            using (var g = new Game(folder))
            {
                g.Do("wait 1", "click ClaimButton", "wait 3");
                Assert.Equal(new[] { "PopupDiamondDailyReward" }, g.Popups());
                // Day 7 pays 30 diamonds, and the count wraps to 0 for a new week.
                Assert.Equal("30", g.Text("HardCurrencyText #1"));
                g.Do("quit");
            }
            Assert.Contains("\"ClaimedDay\":0", Game.Prefs(folder)["dailyreward"]);
            using (var g = new Game(Save(4, Daily(3))))
            {
                g.Do("wait 1", "click ClaimButton", "wait 1");
                Assert.Equal(new[] { "PopupUnlockCooldownBooster" }, g.Popups());
                g.Do("click OKButton", "wait 1");
                Assert.True(g.HasButton("CooldownBoosterButton", false));
                Assert.Empty(g.Exceptions);
            }
        }

        [Fact]
        public void DailyQuestCountsTapsAndTheTapperClaimPaysOranges()
        {
            using var g = new Game(Save(4));
            Taps(g, 105);
            g.Do("wait 1.5", "click AchievementButton", "wait 0.5");
            Assert.Equal("105/100", Cell(g, "Tapper"));
            int reward = Number(Cell(g, "Tapper", "RewardText"));
            int before = Oranges(g);
            Claim(g, "Tapper");
            Assert.InRange(Oranges(g) - before, reward - 10, reward + 20);
            Assert.Equal("CLAIMED", Cell(g, "Tapper", "ClaimText"));
            Assert.Contains("not interactable", Claim(g, "Tapper"));
            Assert.Empty(g.Exceptions);
        }

        [Fact]
        public void DailyQuestRefusesUnreadyClaimsAndANewDayResetsProgressAndClaims()
        {
            using (var g = new Game(Save(4, Quests("true,false,false,false", Today))))
            {
                g.Do("wait 1.5", "click AchievementButton", "wait 0.5");
                Assert.Equal("CLAIMED", Cell(g, "Tapper", "ClaimText"));
                // Busy day is not complete and refuses its claim, while Smith pays 5 diamonds.
                Assert.Contains("not interactable", Claim(g, "Busy day"));
                Claim(g, "Smith");
                Assert.Equal(5, Diamonds(g));
                // Closing and reopening the popup refreshes Busy day to 3/3, and its claim adds
                // 10, giving 15.
                g.Do("click CloseButton", "wait 1.5", "click AchievementButton", "wait 0.5");
                Assert.Equal("3/3", Cell(g, "Busy day"));
                Claim(g, "Busy day");
                Assert.Equal(15, Diamonds(g));
            }
            // A past day resets progress and claims: Tapper shows CLAIM again at 0/100, and Smith
            // at 0/10 refuses.
            using (var g = new Game(Save(4, Quests("true,false,true,false", OtherDay))))
            {
                g.Do("wait 1.5", "click AchievementButton", "wait 0.5");
                Assert.Equal("0/100", Cell(g, "Tapper"));
                Assert.Equal("CLAIM", Cell(g, "Tapper", "ClaimText"));
                Assert.Equal("0/10", Cell(g, "Smith"));
                Assert.Contains("not interactable", Claim(g, "Smith"));
            }
            // the first day past level 35 (time boss unlocked) brings the five quests
            using (var g = new Game(Save(36, Quests("false,false,false,false", OtherDay))))
            {
                g.Do("wait 1", "click AchievementButton", "wait 0.5");
                Assert.Equal("0/1", Cell(g, "Racer"));
                Assert.Empty(g.Exceptions);
            }
        }

        [Fact]
        public void AchievementFollowsTheLevelLightsTheBadgeAndPaysDiamonds()
        {
            using var g = new Game(Save(2));
            g.Do("wait 1.5");
            Assert.False(Badge(g));
            Defeat(g);
            g.Do("wait 1.5");
            Assert.True(Badge(g));
            int before = Diamonds(g);
            g.Do("click AchievementButton", "wait 0.5");
            Assert.Equal("3/3", Cell(g, "Fruit slayer"));
            Assert.Equal("Reward: 5", Cell(g, "Fruit slayer", "RewardText"));
            Claim(g, "Fruit slayer");
            g.Do("click CloseButton", "wait 1.5");
            Assert.Equal(before + 5, Diamonds(g));
            Assert.False(Badge(g));
            Assert.Empty(g.Exceptions);
        }

        [Fact]
        public void AchievementTierClaimsPayTheirDiamondsMoveToTheNextRequirementAndEndAtMax()
        {
            // Engineer shows progress 60 against a requirement of 30, so it can be claimed twice
            // in a row, paying 50 and then 100 diamonds, before it reaches Max.
            using var g = new Game(Save(4, ("achievement", "{\"Progress\":[0,0,0,60],\"ClaimedLevel\":[0,0,0,2]}")));
            g.Do("wait 0.5", "click AchievementButton", "wait 0.5");
            Assert.Equal("60/30", Cell(g, "Engineer"));
            Assert.Contains("not interactable", Claim(g, "Trainer"));
            Claim(g, "Engineer");
            Assert.Equal(50, Diamonds(g));
            Assert.Equal("60/60", Cell(g, "Engineer"));
            Assert.Equal("Reward: 100", Cell(g, "Engineer", "RewardText"));
            Claim(g, "Engineer");
            Assert.Equal(150, Diamonds(g));
            Assert.Equal("Max", Cell(g, "Engineer", "ClaimText"));
            Assert.Contains("not interactable", Claim(g, "Engineer"));
            // a star for each tier: four for the booster achievement, five for the others
            var element = g.Type("Assembly-CSharp", "Idle_Knife.AchievementElement");
            var rows = (Array)g.Type("UnityEngine", "UnityEngine.Object").GetMethod("FindObjectsOfType").MakeGenericMethod(element).Invoke(null, null);
            // For each row, counts the StarImage entries whose game object is active.
            var stars = rows.Cast<object>().Select(e => ((Array)Get(e, "StarImage")).Cast<object>().Count(s => (bool)Get(Get(s, "gameObject"), "activeSelf")));
            // The counts are sorted so the check does not depend on the order in which the rows
            // are found.
            Assert.Equal(new[] { 4, 5, 5, 5 }, stars.OrderBy(n => n));
        }

        [Fact]
        public void CollectionShowsUnlockedKnivesAndTheDefeatedFoodAndViewsIt()
        {
            using var g = new Game(Save(2));
            g.Do("wait 0.5");
            var enemy = Get(Instance(g, "SingletonMono", "LevelManager"), "mEnemySprite");
            Defeat(g);
            g.Do("click CollectionButton", "wait 0.5");
            const string element = "CollectionElementPrefab(Clone)";
            var on = g.Show().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("[" + element) && !l.EndsWith("(off)")).ToList();
            Assert.Equal(2, on.Count);
            Assert.Equal("[" + element + " #1]", on[0]);
            // The element number minus 9 indexes Food1ConfigData: in
            // "[CollectionElementPrefab(Clone) #12]" the text after "[", the name and " #" is
            // "12]", which gives food 3.
            int food = int.Parse(on[1].Substring(element.Length + 3).TrimEnd(']')) - 9;
            var foods = (Array)Get(Instance(g, "Singleton", "CollectionManager"), "Food1ConfigData");
            // The entry holds the same sprite instance as the beaten enemy, so that food was
            // unlocked.
            Assert.Same(enemy, Get(foods.GetValue(food), "IconSprite"));
            g.Do("click " + element + " " + (food + 9), "wait 0.5");
            Assert.Equal(new[] { "PopupCollection", "PopupViewCollectionItem" }, g.Popups());
            g.Do("click CloseButton", "wait 0.5");
            Assert.Equal(new[] { "PopupCollection" }, g.Popups());
            Assert.Empty(g.Exceptions);
        }
    }
}
