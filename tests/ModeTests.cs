/*
 * Drives the running game through scripted commands to check the time boss, offline gold, the
 * shop, ads, the back key and a few UI elements. Start and At build a save folder from key and
 * JSON pairs, and At also adds money to a level save. Away and Boss add timestamps some hours in
 * the past, so the game sees that much time gone. Each test then issues Do commands (waits,
 * clicks, taps, network and lifecycle switches) and reads shown text, open popups and recorded SDK
 * counters. Popups reaches the popup manager by reflection to lock, push and unlock directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;

namespace IdleKnife.Tests
{
    // Time boss, offline gold, shop, ads, back key and the small UI parts
    public class ModeTests
    {
        /// <summary>
        /// Extra pairs go first, and the level save and finished tutorial go last, so every game
        /// opened here skips the tutorial.
        /// </summary>
        static Game Start(string data, params (string, string)[] more) => new Game(Game.Saved(more.Append(("game_data", data)).Append(("tutorial_save", Game.TutorialDone)).ToArray()));

        // 1M oranges and 100 diamonds
        static Game At(int level, params (string, string)[] more) => Start(Game.Level(level).Replace("0,\"Exponent\":0}", "1,\"Exponent\":6},\"HardCurrency\":100"), more);

        /// <summary>
        /// The date is UTC now minus the given hours, in the invariant culture, so Away(1) makes
        /// the game see one hour away.
        /// </summary>
        static (string, string) Away(double hours) => ("offlinegold", "{\"OfflineGoldDate\":\"" + DateTime.UtcNow.AddHours(-hours).ToString(CultureInfo.InvariantCulture) + "\"}");
        /// <summary>
        /// Boss(7) means seven hours of the wait have passed; Boss(8 - 4 / 3600.0) leaves four
        /// seconds of the eight-hour wait.
        /// </summary>
        static (string, string) Boss(double hours) => ("timeboss", "{\"LastPlayDay\":\"" + DateTime.UtcNow.AddHours(-hours).ToString(CultureInfo.InvariantCulture) + "\"}");
        /// <summary>
        /// Turns a shown countdown into whole seconds, so "01:00:00" gives 3600.
        /// </summary>
        static int Seconds(string shown) => (int)TimeSpan.Parse(shown, CultureInfo.InvariantCulture).TotalSeconds;

        static double Value(string shown)
        {
            shown = shown.TrimStart('+');
            // The last character picks a power of 1000 by its position in " KMBT": K is 1, M is 2,
            // B is 3 and T is 4. A digit is not found (-1), and Max turns that into 0, so the
            // whole string is parsed. For example, "+1.5M" gives 1.5 × 1000² = 1,500,000. An empty
            // string throws on shown[^1].
            int unit = Math.Max(0, " KMBT".IndexOf(shown[^1]));
            return double.Parse(unit > 0 ? shown[..^1] : shown, CultureInfo.InvariantCulture) * Math.Pow(1000, unit);
        }

        static object Ads(Game g, string member) => g.Static("Sdk", "IronSource", member);
        static void Pay(Game g, string product) => g.Call("Sdk", "SIS.IAPManager", "CompletePurchaseForTest", product);

        static object Popups(Game g, string method, params object[] args)
        {
            // FlattenHierarchy lets GetProperty also find a static instance property declared on a
            // base class.
            var type = g.Type("Assembly-CSharp", "RalraLia.PopupManager");
            var manager = type.GetProperty("instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            // Returns the method's result, which is null for a void method; args must match its
            // parameters, so Push takes a popup name and an object array.
            return type.GetMethod(method).Invoke(manager, args);
        }

        [Fact]
        public void TimeBossWinPaysBringsTheNextOneAndLeavingStartsTheWait()
        {
            using var g = At(35);
            g.Do("wait 2", "click TimeBossButton", "wait 1");
            Assert.Equal(new[] { "PopupConfirmEnterTimeBoss" }, g.Popups());
            g.Do("click YesButton", "wait 1");
            Assert.Equal("LEAVE", g.Text("TimeBossLabel"));
            Assert.StartsWith("89", g.Text("TimeBossText"));
            g.Do("click BoosterButton_Rocket", "click BoosterButton_Shuriken", "click BoosterButton_Saw");
            // Runs up to 100 rounds of one tap and 0.1 s, about 10 s of game time, and stops as
            // soon as any popup opens.
            for (int i = 0; i < 100 && !g.Popups().Any(); i++) g.Do("tap 369 791", "wait 0.1");
            Assert.Equal(new[] { "PopupTimeBossReward" }, g.Popups());
            var reward = Value(g.Text("SoftCurrencyText"));
            g.Do("click ClaimButton", "wait 6");
            // The player started with 1M oranges from At, so after the claim the total must be at
            // least that plus the reward read from the popup.
            Assert.True(Value(g.Text("TimeBossSoftCurrencyText")) >= reward + 1e6);
            Assert.StartsWith("8", g.Text("TimeBossText"));
            // Leaving after a win starts the wait: the label becomes a countdown between 8 × 3600
            // − 5 = 28795 and 28800 seconds, which leaves room for the seconds spent getting
            // there.
            g.Do("click TimeBossButton", "wait 1", "click YesButton", "wait 3");
            Assert.InRange(Seconds(g.Text("TimeBossLabel")), 8 * 3600 - 5, 8 * 3600);
            Assert.True(g.HasButton("TimeBossButton", false));
            g.Do("quit");
            Assert.Contains("\"CurrentLevel\":1", Game.Prefs(g.Folder)["timeboss"]);
            Assert.Empty(g.Exceptions);
        }

        [Fact]
        public void TimeBossWaitsEightHoursOpensAtLevel35AndEndsWhenTimeRunsOut()
        {
            // the save's date reads the same on a device with another date format
            var culture = CultureInfo.CurrentCulture;
            // Boss writes the date in the invariant culture while German formats dates
            // differently; the finally block restores the thread's culture for the games that
            // follow.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var g = At(35, Boss(7));
                g.Do("wait 2", "click TimeBossButton", "wait 1");
                Assert.InRange(Seconds(g.Text("TimeBossLabel")), 3600 - 5, 3600);
                Assert.Empty(g.Popups());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // the wait (in real time) ends while the menu is shown
            using (var g = At(35, Boss(8 - 4 / 3600.0)))
            {
                g.Do("wait 0.5");
                Assert.False(g.HasButton("TimeBossButton"));
                System.Threading.Thread.Sleep(4500);
                g.Do("wait 0.1");
                Assert.Equal("TIME BOSS", g.Text("TimeBossLabel"));
                Assert.True(g.HasButton("TimeBossButton"));
            }
            // At 8.01 hours the wait is over; after entering, 95 s without a tap lets the fight's
            // time run out.
            using (var g = At(35, Boss(8.01)))
            {
                g.Do("wait 2", "click TimeBossButton", "wait 1", "click YesButton", "wait 95");
                Assert.Equal(new[] { "PopupLoseTimeBoss" }, g.Popups());
                g.Do("click YesButton", "wait 1");
                Assert.True(g.HasButton("TimeBossButton"));
            }
            // Level 34 with the first three boosters at level 1 and 30 uses each.
            using (var g = At(34, ("booster", "{\"Cooldown\":[0,0,0,0,0,0],\"Level\":[1,1,1,0,0,0],\"Remain\":[30,30,30,0,0,0]}")))
            {
                g.Do("wait 1");
                Assert.Equal("Unlock at stage 36", g.Text("TimeBossLabel"));
                // stage 35's boss is drawn at random: the boosters beat every kind
                for (int i = 0; i < 300 && !g.Popups().Any(); i++)
                {
                    g.Do("tap 369 791", "wait 0.2", "click BoosterButton_Rocket", "click BoosterButton_Shuriken", "click BoosterButton_Saw");
                }
                g.Do("wait 3");
                Assert.Contains("PopupUnlockTimeBoss", g.Popups());
                Assert.Equal("TIME BOSS", g.Text("TimeBossLabel"));
            }
        }

        [Fact]
        public void OfflineGoldPaysForTheTimeAwayOrAnAdWithBoosters()
        {
            using var g = Start(Game.Level(4), Away(1));
            g.Do("wait 3");
            Assert.Equal(new[] { "PopupOfflineGold" }, g.Popups());
            var reward = Value(g.Text("OrangeRewardText"));
            // With the network off the ad cannot play, and the no-internet popup stacks on top,
            // since Popups lists from bottom to top.
            g.Do("network off", "click AdsButton", "wait 1");
            Assert.Equal(new[] { "PopupOfflineGold", "PopupNoInternet" }, g.Popups());
            g.Do("click OKButton", "network on", "click AdsButton", "wait 1");
            Assert.Equal(new[] { "PopupAdsBoosterReward" }, g.Popups());
            Assert.Equal(1, Ads(g, "RewardedVideosShown"));
            Assert.True(Value(g.Text("SoftCurrencyText")) >= reward);
        }

        [Fact]
        public void OfflineGoldGrowsWithTimeAwayUpTo12HoursFromTwoMinutesOn()
        {
            // Each call opens a fresh level 2 game and returns the reward text, or null when no
            // offline gold popup showed.
            string Reward(double hours)
            {
                using var g = At(2, Away(hours));
                g.Do("wait 3");
                return g.Text("OrangeRewardText");
            }
            Assert.Null(Reward(100 / 3600.0));
            Assert.NotNull(Reward(130 / 3600.0));
            // Twenty hours pay about twelve times what one hour pays (11.5 to 12.5), so the
            // counted time is capped at 12 hours.
            Assert.InRange(Value(Reward(20)) / Value(Reward(1)), 11.5, 12.5);
            using var paused = At(4, Away(5));
            paused.Do("wait 1", "pause");
            // Splitting the offlinegold JSON on quotes gives {, OfflineGoldDate, :, the date and
            // }, so index 3 is the date, which pausing must have rewritten to within the last
            // minute.
            var saved = Game.Prefs(paused.Folder)["offlinegold"].Split('"')[3];
            Assert.InRange(DateTime.Parse(saved), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void ShopChestsCostDiamondsAndMoneyProductsWaitForAPaidAnswer()
        {
            using var g = At(4);
            // Chests 1 and 2 together take 50 of the 100 diamonds and raise the first booster to
            // x11, while more than 1M oranges remain.
            g.Do("wait 2", "click BuyButton 1", "click BuyButton 2", "wait 1");
            Assert.Equal("50", g.Text("HardCurrencyText"));
            Assert.Equal("x11", g.Text("CooldownText #1"));
            Assert.True(Value(g.Text("SoftCurrencyText")) > 1e6);
            // The second pair spends the last 50 diamonds, so the repeat clicks on 2 and 1 below
            // change nothing: diamonds, oranges and x21 stay.
            g.Do("click BuyButton 1", "click BuyButton 2", "wait 1");
            var oranges = g.Text("SoftCurrencyText");
            // Buttons 7 and 4 only record a purchase request, in click order, and pay nothing
            // until Pay answers.
            g.Do("click BuyButton 2", "click BuyButton 1", "click BuyButton 7", "click BuyButton 4", "wait 1");
            Assert.Equal("0", g.Text("HardCurrencyText"));
            Assert.Equal(oranges, g.Text("SoftCurrencyText"));
            Assert.Equal("x21", g.Text("CooldownText #1"));
            Assert.Equal(new[] { "idleknife.vip", "idleknife.diamonds200" }, (List<string>)g.Static("Sdk", "SIS.IAPManager", "RequestedPurchases"));
            Pay(g, "idleknife.diamonds200");
            Pay(g, "idleknife.vip");
            g.Do("wait 1", "quit");
            var saved = Game.Prefs(g.Folder)["game_data"];
            Assert.Contains("\"HardCurrency\":200", saved);
            Assert.Contains("\"RemovedAds\":true,\"PurchaseVIP\":true", saved);
        }

        [Fact]
        public void AdsBannerFromLevel6UntilVipAndInterstitialsEveryThirdLevelFrom10()
        {
            using (var g = At(6))
            {
                g.Do("wait 1");
                Assert.True((bool)Ads(g, "BannerShown"));
                g.DefeatEnemy();
                g.Do("wait 4");
                Assert.True((bool)Ads(g, "BannerShown"));
                g.Do("click ClaimButton", "wait 1");
                Assert.Equal(0, Ads(g, "InterstitialsShown"));
                Pay(g, "idleknife.vip");
                Assert.False((bool)Ads(g, "BannerShown"));
            }
            using (var g = At(23))
            {
                g.Do("wait 1");
                g.DefeatEnemy();
                g.Do("wait 4", "click ClaimButton", "wait 1");
                Assert.Equal(1, Ads(g, "InterstitialsShown"));
            }
        }

        [Fact]
        public void BackKeyPopsTheTopPopupElseAsksToQuitAndPushesWhileLockedWait()
        {
            using var g = Start(Game.Level(4), Away(1));
            g.Do("wait 3");
            var reward = Value(g.Text("OrangeRewardText"));
            // While locked, Push returns null and holds the popup; Unlock then shows it on top of
            // the open one.
            Popups(g, "Lock");
            Assert.Null(Popups(g, "Push", "PopupLoginStatus", new object[] { "Signed in" }));
            Assert.Equal(new[] { "PopupOfflineGold" }, g.Popups());
            Popups(g, "Unlock");
            Assert.Equal(new[] { "PopupOfflineGold", "PopupLoginStatus" }, g.Popups());
            Assert.Equal("Signed in", g.Text("StatusText"));
            g.Do("back", "wait 1");
            Assert.Equal(new[] { "PopupOfflineGold" }, g.Popups());
            g.Do("back", "wait 1");
            Assert.Empty(g.Popups());
            Assert.True(Value(g.Text("SoftCurrencyText")) >= reward);
            // Back while locked closes nothing shown, yet HavePopup reports the held popup, which
            // appears once unlocked.
            Popups(g, "Lock");
            Popups(g, "Push", "PopupNoInternet", new object[0]);
            g.Do("back", "wait 1");
            Assert.True((bool)Popups(g, "HavePopup"));
            Assert.Empty(g.Popups());
            Popups(g, "Unlock");
            Assert.Equal(new[] { "PopupNoInternet" }, g.Popups());
            // With no popup open, back asks to quit; Yes keeps playing, while No after another
            // back closes the game and leaves nothing shown.
            g.Do("click OKButton", "wait 1", "back", "wait 1");
            Assert.Equal(new[] { "PopupExitGame" }, g.Popups());
            Assert.Equal("Keep playing?", g.Text("Title"));
            g.Do("click YesButton", "wait 1");
            Assert.Empty(g.Popups());
            g.Do("back", "wait 1", "click NoButton");
            Assert.Equal("", g.Show());
        }

        [Fact]
        public void HoldingAnUpgradeButtonRepeatsAndUiPartsShow()
        {
            using var g = At(4);
            g.Do("wait 1", "click UpgradeTabButton", "wait 1", "drag 600 410", "wait 1");
            // StatLevelText reads like "Lv.7", and [3..] drops the "Lv." prefix, leaving 7.
            int held = int.Parse(g.Text("StatLevelText #1")[3..]);
            g.Do("release", "wait 1");
            Assert.True(held > 3);
            Assert.Equal("Lv." + (held + 1), g.Text("StatLevelText #1"));
            Assert.Matches(@"^\d+\.\d ms \(\d+ fps\)", g.Text("label"));
            g.Do("click CollectionButton", "wait 1", "click TabButtonPrefab(Clone) 2", "wait 1");
            Assert.True(g.HasButton("TabButtonPrefab(Clone) #1"));
            Assert.True(g.HasButton("TabButtonPrefab(Clone) #2", false));
        }
    }
}
