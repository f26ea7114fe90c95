/*
 * Drives whole games through the Game harness, each one started from a save at a chosen level with
 * chosen knife levels and the tutorial done. The tests check on-screen text, popups and the saved
 * game, along with world objects reached by reflection inside the game's load context. The
 * reflection helpers read members by name, so they work on game types the tests only know as
 * strings. Every test ends by checking that the host recorded no exceptions.
 */
using System;
using System.Linq;
using Xunit;

namespace IdleKnife.Tests
{
    // idle and tapped knives, defeating enemies, rewards, shields, counter attacks, HP enemies
    public class GameplayTests
    {
        /// <summary>
        /// Swaps the save's default KnivesLevel array [1] for the given JSON array, for example
        /// "[1,1]" or "[60]"; level becomes the saved GameLevel.
        /// </summary>
        static Game At(int level, string knives = "[1]")
        {
            return new Game(Game.Saved(("game_data", Game.Level(level).Replace("\"KnivesLevel\":[1]", "\"KnivesLevel\":" + knives)), ("tutorial_save", Game.TutorialDone)));
        }

        // world objects have no text on screen: the scene's objects of a game type
        static object[] All(Game game, string type)
        {
            var find = game.Type("UnityEngine", "UnityEngine.Object").GetMethods().First(m => m.Name == "FindObjectsOfType" && m.IsGenericMethodDefinition);
            return ((Array)find.MakeGenericMethod(game.Type("Assembly-CSharp", "Idle_Knife." + type)).Invoke(null, null)).Cast<object>().ToArray();
        }

        static object Get(object o, string name)
        {
            // Tries a property of that name first, then a field.
            var p = o.GetType().GetProperty(name);
            return p != null ? p.GetValue(o) : o.GetType().GetField(name).GetValue(o);
        }

        static object Enemy(Game game) { return Get(All(game, "LevelManager")[0], "CurrentEnemy"); }
        static float Pos(object o, string axis) { return (float)Get(Get(Get(o, "transform"), "position"), axis); }
        static float Dir(object knife, string axis) { return (float)Get(Get(knife, "Direction"), axis); }
        /// <summary>
        /// Rebuilds a BigInteger as a double, Mantissa times 10 to the Exponent: 2.91 with exponent
        /// 3 gives 2910.
        /// </summary>
        static double Value(object big) { return (double)Get(big, "Mantissa") * Math.Pow(10, (int)Get(big, "Exponent")); }
        /// <summary>
        /// A knife counts as stuck once its transform has a parent.
        /// </summary>
        static bool Stuck(object knife) { return Get(Get(knife, "transform"), "parent") != null; }
        // stopped and flying loose: knocked away (no direction left) or bounced off a shield
        static bool Loose(object knife, bool knocked) { return (bool)Get(knife, "IsMoveDone") && !Stuck(knife) && (Dir(knife, "x") == 0 && Dir(knife, "y") == 0) == knocked; }
        /// <summary>
        /// The bar fills by scaling on y, so localScale.y is the fill: 0 when empty, above 0.99
        /// when full.
        /// </summary>
        static float Bar(object bar) { return (float)Get(Get(bar, "localScale"), "y"); }
        static string SavedGame(Game game) { return Game.Prefs(game.Folder)["game_data"]; }

        [Fact]
        public void IdleKnivesSliceOffPiecesThatFallAndPayOranges()
        {
            using var game = At(0, "[1,1]");
            game.Do("wait 3.2");
            // one a second each once the fruit is in (0.5 s): 2-3 kitchen knives (1 orange a throw), 2-3 daggers (250 / 32: 8, 17 on a crit)
            Assert.InRange(int.Parse(game.Text("SoftCurrencyText")), 2 + 2 * 8, 3 + 3 * 17);
            var piece = All(game, "FruitPiece").First();
            float y = Pos(piece, "y");
            game.Do("wait 1.5");
            // After 1.5 s more, the piece must be over 3 world units lower than before.
            Assert.True(Pos(piece, "y") < y - 3, "a sliced piece falls");
            // the piece holding the centre goes on as the enemy
            var enemy = Enemy(game);
            Assert.Equal("Enemy", Get(enemy, "name"));
            // The enemy stays where the fruit sat, about y = 1.5.
            Assert.InRange(Pos(enemy, "y"), 1.4f, 1.6f);
            Assert.DoesNotContain(All(game, "FruitPiece"), p => Get(p, "gameObject") == Get(enemy, "gameObject"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void TapsThrowTowardThePointRaiseTapPowerAndCountForTheDailyQuest()
        {
            using var game = At(0);
            game.Do("wait 0.5", "tap 560 790");
            // a knife flies on a line through the tapped point, world (2, 1.5) beside the fruit
            Assert.Contains(All(game, "KnifeController"), k => Math.Abs((2 - Pos(k, "x")) * Dir(k, "y") - (1.5f - Pos(k, "y")) * Dir(k, "x")) < 0.05f);
            var bar = Get(Get(All(game, "MainMenu")[0], "TapPowerProgress"), "transform");
            // the fruit's exact centre throws like any other point of it
            game.Do("tap 360 790", "tap 369 791", "tap 369 791", "tap 369 791", "wait 0.2");
            // Four taps within 0.2 s fill more than 0.3 of the bar; a second without taps empties
            // it.
            Assert.True(Bar(bar) > 0.3f, "quick taps fill the tap power bar");
            game.Do("wait 1");
            Assert.Equal(0f, Bar(bar));
            game.Do("drag 369 791", "wait 1");
            Assert.True(Bar(bar) > 0.99f, "holding fills the bar");
            game.Do("release", "wait 1");
            Assert.Equal(0f, Bar(bar));
            // a tap on an open popup throws nothing and is no tap
            game.Do("click AchievementButton", "wait 0.5");
            int knives = All(game, "KnifeController").Length;
            game.Do("tap 369 791", "click CloseButton", "wait 0.5", "click AchievementButton", "wait 0.5");
            // The count may drop as knives finish but must not grow from the tap made while the
            // popup was open.
            Assert.True(All(game, "KnifeController").Length <= knives);
            // Six: the five taps and the one hold; the tap on the open popup added none.
            Assert.Equal("6/100", game.Text("CurrentProgressText #1"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void DefeatingTheFruitLevelsUpPaysTheOrangeRewardAndBringsTheNextEnemy()
        {
            using var game = At(2);
            game.Do("wait 0.5");
            // GameLevel 2 marks stages one to three green; after the win, GameLevel 3 marks all
            // four.
            Assert.Equal("1 (green) 2 (green) 3 (green) 4", game.StageBar());
            // The background sprite follows the level: BG_3 at level 2, BG_4 at level 3.
            Assert.EndsWith("BG_3", (string)Get(Get(Get(All(game, "BackgroudManager")[0], "Background"), "sprite"), "name"));
            game.DefeatEnemy();
            // Right after the win there is no current enemy while the reward popup shows.
            Assert.Null(Enemy(game));
            Assert.Equal(new[] { "PopupEnemyReward" }, game.Popups());
            Assert.Equal("Enemy 3 defeated!", game.Text("RewardText"));
            // The claim then adds 203: 500 * 2.1025 * 0.05 = 52.56, plus 150, gives 202.56,
            // rounded up.
            int before = int.Parse(game.Text("SoftCurrencyText"));
            // a second press on the closing popup pays nothing
            game.Do("click ClaimButton", "click ClaimButton", "wait 0.5");
            // level 3's reward: 500 * 1.45^2 * 0.05 + 3 * 50
            Assert.Equal(before + 203, int.Parse(game.Text("SoftCurrencyText")));
            // Two seconds let the popup close and the next enemy arrive.
            game.Do("wait 2");
            Assert.Empty(game.Popups());
            Assert.NotNull(Enemy(game));
            Assert.Equal("1 (green) 2 (green) 3 (green) 4 (green)", game.StageBar());
            Assert.Contains("\"GameLevel\":3", SavedGame(game));
            Assert.EndsWith("BG_4", (string)Get(Get(Get(All(game, "BackgroudManager")[0], "Background"), "sprite"), "name"));
            // the defeated fruit joins the collection beside the kitchen knife
            game.Do("click CollectionButton", "wait 0.5");
            // The unlocked entries are the collection elements not marked (off).
            Assert.Equal(2, game.Show().Split('\n').Count(l => l.StartsWith("[CollectionElementPrefab(Clone)") && !l.Contains("(off)")));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void BossLevelsRewardABoosterAndItsAdNeedsTheInternet()
        {
            using var game = At(4, "[60]");
            game.Do("wait 0.5");
            game.DefeatEnemy();
            game.Do("wait 6");
            // The boss reward popup comes after the enemy reward, so it is the last one open.
            Assert.Equal("PopupReward", game.Popups().Last());
            Assert.Equal("Enemy 5 defeated!", game.Text("RewardText"));
            Assert.Equal("x2", game.Text("CooldownText #1"));
            // With the network switched off, the ad button opens the no-internet popup instead of
            // the ad.
            game.Do("network off", "click AdsButton", "wait 0.5");
            Assert.Equal("PopupNoInternet", game.Popups().Last());
            game.Do("click OKButton", "wait 0.5", "network on", "click AdsButton", "wait 0.5");
            // Once the network is back on, the ad raises the booster from x2 to x3.
            Assert.Equal("PopupBoosterReward", game.Popups().Last());
            Assert.Equal("x3", game.Text("CooldownText #1"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void WoodenShieldShowsItsHPBarAndLosesHPToKnives()
        {
            using var game = At(2);
            game.Do("wait 0.2");
            // The wooden shield's full HP at saved level 2, shown with two decimals.
            Assert.Equal("1.05K", game.Text("ShiedHPText"));
            game.Do("wait 4");
            Assert.NotEqual("1.05K", game.Text("ShiedHPText"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void AFullShieldKeepsTheFruitWholeUntilItBreaks()
        {
            using (var game = At(13))
            {
                game.Do("wait 0.2");
                var enemy = Enemy(game);
                // With level-1 knives, two taps later no piece has been cut off and the same enemy
                // object is still current.
                game.Do("tap 369 791", "wait 0.5", "tap 369 791", "wait 3");
                Assert.Empty(All(game, "FruitPiece"));
                Assert.Same(enemy, Enemy(game));
            }
            // Level-80 knives break the shield within 2 s: its HP reads 0 and no WoodShied
            // remains, after which the fruit can be defeated and the save moves to level 14.
            using (var game = At(13, "[80]"))
            {
                game.Do("wait 2");
                Assert.Equal("0", game.Text("ShiedHPText"));
                Assert.Empty(All(game, "WoodShied"));
                game.DefeatEnemy();
                Assert.Contains("\"GameLevel\":14", SavedGame(game));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void CounterAttackKnocksKnivesAwayFromTheFruit()
        {
            using var game = At(3);
            game.Do("wait 3");
            // By three seconds in, at least one knife has been knocked loose by the counter
            // attack; First throws if none has.
            var knife = All(game, "KnifeController").First(k => Loose(k, true));
            // City-block distance from the fruit at (0, 1.5): |x| + |y - 1.5|.
            float distance = Math.Abs(Pos(knife, "x")) + Math.Abs(Pos(knife, "y") - 1.5f);
            game.Do("wait 0.3");
            Assert.True(Math.Abs(Pos(knife, "x")) + Math.Abs(Pos(knife, "y") - 1.5f) > distance, "it flies away from the fruit");
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void CoconutKnivesStickAndItsHPBarFalls()
        {
            using var game = At(5);
            game.Do("wait 0.2");
            // The coconut's full HP at saved level 5.
            Assert.Equal("2.91K", game.Text("BossHPText"));
            game.Do("wait 3");
            Assert.NotEqual("2.91K", game.Text("BossHPText"));
            Assert.Contains(All(game, "KnifeController"), Stuck);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void CoconutLosesEachStuckKnifesPowerItsShieldBouncesAndItExplodesAtZero()
        {
            using var game = At(12, "[60]");
            game.Do("wait 1.5");
            var coconut = Enemy(game);
            var hp = Get(coconut, "CurrentHP");
            var stuck = All(game, "KnifeController").Where(Stuck).ToArray();
            Assert.NotEmpty(stuck);
            // The coconut has lost exactly the summed Power of the knives stuck in it, to three
            // decimal places.
            Assert.Equal(Value(Get(coconut, "MaxHP")) - stuck.Sum(k => Value(Get(k, "Power"))), Value(hp), 3);
            // The on-screen HP text must equal CurrentHP.ToDisplayString(false), called by
            // reflection on the game's own type.
            Assert.Equal(hp.GetType().GetMethod("ToDisplayString").Invoke(hp, new object[] { false }), game.Text("BossHPText"));
            // knives that hit the fan bounce off without harm
            Assert.Single(All(game, "SpecialShield"));
            // With knocked false, Loose means a knife that stopped unstuck but kept a direction,
            // which is how a bounce off the shield shows.
            Assert.Contains(All(game, "KnifeController"), k => Loose(k, false));
            // Waits in 0.2 s steps, at most 100 of them (20 s), until no enemy is current.
            for (int i = 0; i < 100 && Enemy(game) != null; i++) game.Do("wait 0.2");
            // At zero HP the coconut breaks into pieces, lets go of every stuck knife, and the
            // save moves on to level 13.
            Assert.NotEmpty(All(game, "FruitPiece"));
            Assert.DoesNotContain(All(game, "KnifeController"), Stuck);
            Assert.Contains("\"GameLevel\":13", SavedGame(game));
            Assert.Empty(game.Exceptions);
        }
    }
}
