/*
 * drives a running game through text commands (tap, click, drag, wait, network) and checks its
 * labels, popups and buttons after knife, stat and booster upgrades. Start writes a save with the
 * tutorial marked done and plays one second. WaitFor then advances game time in 0.2 s steps until
 * a condition holds. FruitArea, KnivesOnBoard and TimeScale read live game objects by reflection.
 * Most blocks finish by asserting that no exception was logged.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace IdleKnife.Tests
{
    // knife, stat and booster upgrades, boosters and the cooldown booster; the knives thrown by themselves add
    // oranges all the time, so small sums are checked as ranges
    public class UpgradeTests
    {
        // tutorial done, 30 diamonds, oranges = mantissa * 10^exponent
        static Game Start(int level, string knives, int mantissa, int exponent, string extra = "", string stats = "1,1,1,1,1,1", params (string, string)[] parts)
        {
            // the JSON is pasted together raw, so knives and stats must be comma lists and extra
            // must begin with a comma; Start(12, "1", 1, 6) gives stage 12, one knife at level 1
            // and 1 * 10^6 oranges
            var data = "{\"SoftCurrency\":{\"Mantissa\":" + mantissa + ",\"Exponent\":" + exponent + "},\"HardCurrency\":30,\"StatLevel\":[" + stats
                + "],\"GameLevel\":" + level + ",\"KnivesLevel\":[" + knives + "]" + extra + "}";
            // the caller's parts come first, then the game data and the finished tutorial are
            // appended
            var game = new Game(Game.Saved(parts.Append(("game_data", data)).Append(("tutorial_save", Game.TutorialDone)).ToArray()));
            // the second of play lets the loaded save take effect before the test's first command
            game.Do("wait 1");
            return game;
        }

        static void WaitFor(Game game, Func<bool> condition, double seconds)
        {
            // at most seconds * 5 steps, so 10 seconds allows 50 waits of 0.2 s; it stops early
            // once the condition holds, and the assert fails the test if time ran out
            for (int i = 0; i < seconds * 5 && !condition(); i++) game.Do("wait 0.2");
            Assert.True(condition());
        }

        /// <summary>
        /// joining with "|" lets one Assert.Equal check several labels, in the order the names are
        /// given
        /// </summary>
        static string Texts(Game game, params string[] names) { return string.Join("|", names.Select(game.Text)); }

        // the area of the fruit's outline, 0 when none is on the board
        static double FruitArea(Game game)
        {
            // FlattenHierarchy also finds a static instance property declared on a base class
            var manager = game.Type("Assembly-CSharp", "Idle_Knife.LevelManager").GetProperty("instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            dynamic enemy = ((dynamic)manager.GetValue(null)).CurrentEnemy;
            if (enemy == null) return 0;
            dynamic p = enemy.GetComponent(game.Type("UnityEngine", "UnityEngine.PolygonCollider2D")).points;
            double area = 0;
            // shoelace formula: cross products of neighbouring points, with the last point
            // wrapping to the first by the modulo; the square (0,0),(1,0),(1,1),(0,1) sums to 2
            // and gives area 1, and Abs makes the winding direction irrelevant
            for (int i = 0; i < p.Length; i++) area += p[i].x * p[(i + 1) % p.Length].y - p[(i + 1) % p.Length].x * p[i].y;
            return Math.Abs(area) / 2;
        }

        static int KnivesOnBoard(Game game)
        {
            // the generic FindObjectsOfType is closed over KnifeController at run time, because
            // that type is only reachable through the game's assembly
            var find = game.Type("UnityEngine", "UnityEngine.Object").GetMethod("FindObjectsOfType").MakeGenericMethod(game.Type("Assembly-CSharp", "Idle_Knife.KnifeController"));
            return ((Array)find.Invoke(null, null)).Length;
        }

        static float TimeScale(Game game) { return (float)game.Static("UnityEngine", "UnityEngine.Time", "timeScale"); }

        // the knife cards stand side by side, 315 px each, from the left of the bottom strip; their upgrade buttons
        // are at y 180 (the banner, from stage 6, lifts the menu by 60 px)
        [Fact]
        public void KnifeUpgradePaysRaisesDamageAndUnlocksTheNextKnife()
        {
            using (var game = Start(12, "1", 1, 6))
            {
                Assert.True(game.HasButton("KnifeUpgradeButton #3", false));
                // x 157 is the middle of the first 315 px card and 472 the middle of the second;
                // one upgrade takes the oranges from 1M to 999.8K and shows the next price
                game.Do("tap 157 180");
                Assert.Equal("Lv.2 - 1/s|Hit: 11|230|999.8K", Texts(game, "KnifeLevelText #1", "KnifeDescriptionText #1", "KnifePriceText #1", "SoftCurrencyText"));
                // the second card buys the next knife, and the drop from 999.8K to 994.8K is its
                // price
                game.Do("tap 472 180", "wait 0.5");
                Assert.Equal(new[] { "PopupUnlockNewKnife" }, game.Popups());
                Assert.Equal("Dagger|Lv.1 - 1/s|994.8K", Texts(game, "NameText", "KnifeLevelText #2", "SoftCurrencyText"));
                Assert.True(game.HasButton("KnifeUpgradeButton #3"));
                // dragging the strip past the knife cards highlights the upgrade tab; a drag begun on a card's button
                // does not upgrade
                game.Do("click OKButton", "wait 0.5", "drag 472 180", "drag 400 180", "wait 1", "release");
                Assert.Equal("Lv.1 - 1/s", game.Text("KnifeLevelText #2"));
                // four full-width swipes to the left scroll the strip past the last knife card
                for (int i = 0; i < 4; i++) game.Do("drag 700 300", "drag 20 300", "release");
                Assert.Equal("Knives (1, 1, 1, 0.5)|Upgrade", Texts(game, "KnifeTabLabel", "UpgradeTabLabel"));
                Assert.Empty(game.Exceptions);
            }
            // the knife tab opens with the newest knife in view, beside the one before it
            using (var game = Start(12, "1,1,1", 1, 6))
            {
                // with three knives the view starts at knives 2 and 3, so the tap at 472 upgrades
                // knife 3 and knife 2 stays at Lv.1
                game.Do("tap 472 180");
                Assert.Equal("Lv.1 - 1/s|Lv.2 - 1/s", Texts(game, "KnifeLevelText #2", "KnifeLevelText #3"));
            }
        }

        [Fact]
        public void EveryTenthKnifeLevelIsABigOfferByAdOrFreeForVipAndEvolvesTheKnife()
        {
            // holding the card's button repeats the upgrade up to the offer, whose popup then stops the hold
            using (var game = Start(12, "7", 1, 6))
            {
                // holding for two seconds from level 7 repeats the upgrade up to level 9; the
                // offer for level 10 then opens and ends the hold
                game.Do("drag 157 180", "wait 2", "release", "wait 0.5");
                Assert.Equal("Big Offer", game.Text("KnifePriceText #1"));
                Assert.Equal(new[] { "PopupUnlockWithAds" }, game.Popups());
                // kept so the later assert shows that the ad upgrade spent no oranges
                var money = game.Text("SoftCurrencyText");
                // without network the ad fails and its popup stacks on the offer, leaving the
                // knife at level 9
                game.Do("network off", "click AdsButton", "wait 0.5");
                Assert.Equal(new[] { "PopupUnlockWithAds", "PopupNoInternet" }, game.Popups());
                Assert.Equal("Lv.9 - 1/s", game.Text("KnifeLevelText #1"));
                // once the network is back the ad succeeds and the evolution popup replaces the
                // offer
                game.Do("click OKButton", "network on", "click AdsButton", "wait 0.5");
                Assert.Equal(new[] { "PopupKnifeEvolution" }, game.Popups());
                Assert.Equal("2 knives per second!|Lv.10 - 2/s|" + money, Texts(game, "DescriptionText", "KnifeLevelText #1", "SoftCurrencyText"));
                Assert.Empty(game.Exceptions);
            }
            // knife 1 at level 10 is past its offer, while knives 2 to 5 each stand one level
            // below a tenth level
            using (var game = Start(152, "10,19,29,39,49", 1, 6, ",\"PurchaseVIP\":true"))
            {
                // 10 to 11 is an ordinary upgrade, so no popup opens
                game.Do("click KnifeUpgradeButton 1", "wait 0.5");
                Assert.Empty(game.Popups());
                Assert.Equal("Lv.11 - 2/s", game.Text("KnifeLevelText #1"));
                for (int i = 2; i <= 5; i++)
                {
                    Assert.Equal("VIP Free", game.Text("KnifePriceText #" + i));
                    game.Do("click KnifeUpgradeButton " + i, "wait 0.5");
                    Assert.Equal(new[] { "PopupKnifeEvolution" }, game.Popups());
                    // for knife i the free upgrade reaches level i * 10 at i + 1 knives per
                    // second; for i = 3, 29 becomes 30 at 4/s
                    Assert.Equal((i + 1) + " knives per second!|Lv." + (i * 10) + " - " + (i + 1) + "/s", Texts(game, "DescriptionText", "KnifeLevelText #" + i));
                    game.Do("click OKButton", "wait 0.5");
                }
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void StatUpgradePaysAndIsRefusedWithoutMoneyButAnAdUpgradesIt()
        {
            // 25 oranges is enough for exactly the first two power upgrades
            using var game = Start(12, "1", 25, 0);
            game.Do("click StatUpgradeButton 1", "click StatUpgradeButton 1");
            // by the power formula below, the prices at levels 1 and 2 are 10 and 12, so 25 - 22
            // leaves 3, and knife income accounts for the range
            Assert.Equal("Lv.3|3|14", Texts(game, "StatLevelText #1", "StatValueText #1", "StatPriceText #1"));
            int money = int.Parse(game.Text("SoftCurrencyText"));
            Assert.InRange(money, 3, 6);
            // stat 3 costs more than the oranges left, so its button refuses the click
            Assert.Contains("not interactable", game.Do("click StatUpgradeButton 3"));
            game.Do("network off", "click StatAdsButton 1", "wait 0.5");
            Assert.Equal(new[] { "PopupNoInternet" }, game.Popups());
            game.Do("click OKButton", "network on", "wait 0.5", "click StatAdsButton 1");
            // the ad raises only stat 1, to Lv.4 with price 2*round(4.34 + 3.66) = 16, and money
            // can only grow by knife income
            Assert.Equal("Lv.4|16|Lv.1", Texts(game, "StatLevelText #1", "StatPriceText #1", "StatLevelText #3"));
            Assert.InRange(int.Parse(game.Text("SoftCurrencyText")), money, money + 3);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void StatUpgradesFollowTheFormulasForValueAndNextPrice()
        {
            // 10^15 oranges covers every upgrade, and each stat is raised once from the levels
            // listed in stats
            using var game = Start(12, "1", 1, 15, stats: "10,1,5,1,4,3");
            for (int i = 1; i <= 6; i++) game.Do("click StatUpgradeButton " + i);
            // level L, value, next price: power L, 2*round(2.2*1.185^L+2.5*1.1^L); knife count L, 2*5e(4L); spawn rate L-1,
            // 2*5e(2L-3+2*((L-1)/2)); offline L, 2*4e(4L-1); crit 5%+0.5%*L, 2*round(2*4^L); crit damage 2+0.15L, 2*round(2*2.25^L)
            var expected = new[] { "Lv.11|11|42", "Lv.2|2|1B", "Lv.6|5|100T", "Lv.2|2|80M", "Lv.5|7.5%|4.09K", "Lv.4|x2.6|102" };
            for (int i = 1; i <= 6; i++)
            {
                Assert.Equal(expected[i - 1], Texts(game, "StatLevelText #" + i, "StatValueText #" + i, "StatPriceText #" + i));
            }
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void BoosterPlaysWithCountAndCooldownAndUpgradesWithOrangesToLevelTen()
        {
            // 10^200 oranges pays any booster price; the save holds the rocket at level 0 with two
            // uses left and the second booster at level 9
            using var game = Start(12, "1", 1, 200, parts: ("booster", "{\"Cooldown\":[0,0,0,0,0,0],\"Level\":[0,9,0,0,0,0],\"Remain\":[2,1,1,1,1,1]}"));
            // the third booster is still locked at stage 12, so its slot shows its unlock stage
            Assert.Equal("x2|Stage 31", Texts(game, "CooldownText #1", "CooldownText #3"));
            // one use starts the cooldown, and the button stays disabled until it ends
            game.Do("click BoosterButton_Rocket", "wait 0.2");
            Assert.Equal("00:02", game.Text("CooldownText #1"));
            Assert.True(game.HasButton("BoosterButton_Rocket", false));
            game.Do("wait 5");
            Assert.Equal("x1", game.Text("CooldownText #1"));
            Assert.True(game.HasButton("BoosterButton_Rocket"));
            // one upgrade shows the rocket as Lv.2 and takes the second booster from 9 to the top
            // level of ten, so its button turns off
            game.Do("click BoosterUpgradeButton 1", "click BoosterUpgradeButton 2");
            Assert.Equal("Lv.2|5 knives, 100K damage|1B", Texts(game, "BoosterLevelText #1", "BoosterDescriptionText #1", "BoosterPriceText #1"));
            Assert.Equal("14 knives, 10bw damage|MAX LV (red)", Texts(game, "BoosterDescriptionText #2", "BoosterPriceText #2"));
            Assert.True(game.HasButton("BoosterUpgradeButton #2", false));
            Assert.Equal("LOCKED (red)", game.Text("BoosterPriceText #3"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void BoostersUnlockByLevelAndChestsDrawOnlyUnlockedKinds()
        {
            // eight knives at level 50 clear stages fast, so the rocket's unlock at stage 3
            // arrives within the wait
            using var game = Start(1, "50,50,50,50,50,50,50,50", 0, 0);
            Assert.Equal("Stage 3", game.Text("CooldownText #1"));
            WaitFor(game, () => game.Popups().Contains("PopupUnlockBooster"), 10);
            Assert.Equal("Rocket", game.Text("NameText"));
            game.Do("click OKButton", "click ClaimButton", "wait 0.5");
            int rockets = int.Parse(game.Text("CooldownText #1").Substring(1));
            // the chest spends all 30 diamonds and, with only the rocket unlocked, adds 10 rockets
            game.Do("click BuyButton 1");
            Assert.Equal("x" + (rockets + 10), game.Text("CooldownText #1"));
            Assert.Equal("Stage 11", game.Text("CooldownText #2"));
            Assert.Equal("0", game.Text("HardCurrencyText"));
            Assert.Empty(game.Exceptions);
        }

        // knife 1 at level 0 throws nothing, so only the booster cuts; time runs at full speed again once it is done
        [Theory]
        [InlineData("Rocket", "Shuriken", "Saw")]
        [InlineData("Scissor", "BigKnife", "Fork")]
        public void EachBoosterCutsTheFruitAndRestoresTime(params string[] kinds)
        {
            // at stage 155 every listed booster can be used
            using var game = Start(155, "0", 0, 0);
            foreach (var kind in kinds)
            {
                // the previous booster must have finished first, or its slowed time would hide
                // this one's effect
                WaitFor(game, () => TimeScale(game) == 1f, 6);
                double area = FruitArea(game);
                game.Do("click BoosterButton_" + kind);
                // using a booster halves the time scale at once
                Assert.Equal(0.5f, TimeScale(game));
                // the area is read before the click, and a loss of more than 0.1 counts as a cut
                WaitFor(game, () => FruitArea(game) < area - 0.1, 4);
            }
            WaitFor(game, () => TimeScale(game) == 1f, 6);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void LevelUpFromLevel15UnlocksTheCooldownBooster()
        {
            using var game = Start(15, "50,50,50,50,50,50,50,50", 0, 0);
            // the button is absent from the screen before the level-up
            Assert.DoesNotContain("CooldownBoosterButton", game.Show());
            WaitFor(game, () => game.Popups().Contains("PopupUnlockCooldownBooster"), 10);
            Assert.Equal("Special skill unlocked!", game.Text("Title"));
            Assert.True(game.HasButton("CooldownBoosterButton", false));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void CooldownBoosterUnlockedByTheDailyRewardThrowsFiftyKnivesEvery20Seconds()
        {
            // a first-day claim dated today in UTC unlocks the cooldown booster
            var daily = "{\"ClaimedDay\":1,\"LastClaimDay\":" + DateTime.UtcNow.DayOfYear + "}";
            using var game = Start(12, "1", 0, 0, parts: ("dailyreward", daily));
            // the one second played in Start has already run off the 20 s cooldown
            Assert.Equal("00:19", game.Text("CooldownBoosterText"));
            game.Do("wait 19");
            Assert.Equal("READY", game.Text("CooldownBoosterText"));
            int knives = KnivesOnBoard(game);
            game.Do("click CooldownBoosterButton");
            // the range allows for knife 1's own throws at 1 per second
            Assert.InRange(KnivesOnBoard(game) - knives, 49, 51);
            // using it restarts the same 20 s cooldown
            Assert.Equal("00:19", game.Text("CooldownBoosterText"));
            Assert.True(game.HasButton("CooldownBoosterButton", false));
            Assert.Empty(game.Exceptions);
        }
    }
}
