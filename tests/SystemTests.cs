/*
 * Exercises settings, language, save and restore, the leaderboard, notifications, rating, social
 * prompts and analytics through the running game and the recorders in its SDK and engine
 * assemblies. At builds a save either with strong stats, so an enemy falls in seconds, or through
 * Game.Level, and Win taps until a popup opens. Rec lists a static collection a recorder keeps,
 * such as played sounds, opened URLs or logged events, and can read one field of each item.
 * Leaderboard tests start a local server process, seed it through Board and kill it in a finally
 * block; one test then swaps in a listener that answers errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace IdleKnife.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// Rated is a JSON fragment appended to game_data to mark the rating as already shown; the
        /// others name recorder types used with Rec.
        /// </summary>
        const string Rated = ",\"ShowedRating\":true", GA = "GameAnalyticsSDK.GameAnalytics", Firebase = "Firebase.Analytics.FirebaseAnalytics", Notes = "LocalNotification";
        /// <summary>
        /// The tab-separated table is read once per class: a header row, then rows of an id, the
        /// English text and one column for each other language.
        /// </summary>
        static readonly string[] sTable = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.txt"));

        // strong: eight knives at level 50, so an enemy falls in a few seconds
        static Game At(int level, string extra = "", bool strong = true)
        {
            // extra must start with a comma, as it goes after the last property; strong saves put
            // 60 in the first stat and all eight knives at level 50.
            var data = strong ? "{\"StatLevel\":[60,1,1,1,1,1],\"GameLevel\":" + level + ",\"KnivesLevel\":[50,50,50,50,50,50,50,50]" + extra + "}" : Game.Level(level, extra);
            return new Game(Game.Saved(("game_data", data), ("tutorial_save", Game.TutorialDone)));
        }

        static void Win(Game g)
        {
            // Runs up to 40 rounds of one tap and 0.5 s, 20 s of game time, and ends when any
            // popup opens.
            for (int i = 0; i < 40 && !g.Popups().Any(); i++) g.Do("tap 369 791", "wait 0.5");
        }

        static object Get(object o, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var f = o.GetType().GetField(name, all);
            return f != null ? f.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o);
        }

        static IEnumerable<object> Rec(Game g, string type, string member, string field = null, string asm = "Sdk")
        {
            // Casts the static member to IEnumerable and maps each item to the given field when
            // one is named; asm defaults to the Sdk assembly.
            return ((IEnumerable)g.Static(asm, type, member)).Cast<object>().Select(o => field == null ? o : Get(o, field));
        }

        static string[] Lines(Game g, string prefix)
        {
            return g.Show().Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l.TrimEnd('\r')).ToArray();
        }

        static string Board(string request)
        {
            // The whole query, including the fixed game and type parameters, is sent as Base64 of
            // its UTF-8 bytes.
            var query = Convert.ToBase64String(Encoding.UTF8.GetBytes("package_game_name=idle_knife&type=3&score_overwrite=1&" + request));
            // .Result blocks until the answer arrives, and a non-success status throws
            // HttpRequestException.
            return new HttpClient().GetStringAsync("http://127.0.0.1:30002/leaderboard?!&;" + query).Result;
        }

        [Fact]
        public void SettingsToggleSoundMusicVibrationAndOpenFacebookAndLanguage()
        {
            using var game = At(4, "", false);
            game.Do("wait 1", "click SettingButton", "wait 0.5");
            Assert.Equal("ON ON ON EN", string.Join(" ", new[] { "MusicOn", "SoundOn", "VibrateOn", "LanguageText" }.Select(game.Text)));
            game.Do("click MusicButton", "click SoundButton", "click VibrateButton");
            Assert.Equal("OFF OFF OFF", string.Join(" ", new[] { "MusicOff", "SoundOff", "VibrateOff" }.Select(game.Text)));
            // Sound is off now; the count of played one-shot sounds is taken so the check below
            // can show that the clicks added none.
            int sounds = Rec(game, "UnityEngine.AudioSource", "sPlayedOneShots", null, "UnityEngine").Count();
            game.Do("click FacebookButton", "wait 1", "click LanguageButton", "wait 0.5");
            Assert.True(game.HasButton("FacebookButton", false));
            Assert.Contains("PopupLanguage", game.Popups());
            Assert.Equal(sounds, Rec(game, "UnityEngine.AudioSource", "sPlayedOneShots", null, "UnityEngine").Count());
            game.Do("quit");
            Assert.Equal("{\"SoundFXEnable\":false,\"MusicEnable\":false,\"VibrateEnable\":false}", Game.Prefs(game.Folder)["setting"]);
        }

        [Fact]
        public void ResetDeletesTheSaveAndQuits()
        {
            using var game = At(4, "", false);
            game.Do("wait 1", "click SettingButton", "wait 0.5", "click ResetButton", "wait 0.5");
            Assert.Equal("", game.Show());
            Assert.Empty(Game.Prefs(game.Folder));
        }

        [Fact]
        public void LanguageChangesEveryLocalizedTextAndIsKept()
        {
            using var game = At(4, "", false);
            foreach (var language in new[] { "FR", "DE" })
            {
                game.Do("wait 1", "click CloseButton", "wait 0.5", "click SettingButton", "wait 0.5", "click LanguageButton", "wait 0.5", "click Language" + language + "Button", "wait 0.5");
            }
            Assert.Empty(game.Exceptions);
            // the closed settings popup no longer listens
            var localization = game.Static("Assembly-CSharp", "RalraLia.Singleton`1[[RalraLia.Localization.LocalizationManager, Assembly-CSharp]]", "instance");
            // Destroyed engine objects compare equal to null, so a handler whose target equals
            // null belongs to a destroyed listener.
            Assert.DoesNotContain(((Delegate)Get(localization, "EventOnLanguageChanged")).GetInvocationList(), l => l.Target.Equals(null));
            var screen = game.Show();
            Assert.Equal(new[] { "DE", "Einstellungen", "Messer" }, new[] { "LanguageText", "Title", "KnifeTabLabel" }.Select(game.Text));
            Assert.DoesNotContain(": NONE", screen);
            // no text is left in English where German differs (BoosterContent writes "LOCKED" itself)
            foreach (var row in sTable.Skip(1).Select(l => l.Split('\t')).Where(r => r[1] != r[3] && r[0] != "LOCKED"))
            {
                // Builds a pattern from the English text: Regex.Escape it, turn each escaped {n}
                // into .+, and match it after ": " at a line end, optionally followed by a
                // parenthesised note, so "Level {0}" would match "…: Level 12". The row id is the
                // failure message.
                Assert.False(Regex.IsMatch(screen, ": " + Regex.Replace(Regex.Escape(row[1]), @"\\\{\d}", ".+") + "( \\(.*\\))?\r?$", RegexOptions.Multiline), row[0]);
            }
            game.Do("quit");
            using var again = new Game(game.Folder);
            again.Do("wait 0.5");
            Assert.Equal("Messer", again.Text("KnifeTabLabel"));
        }

        [Fact]
        public void LanguageTableHasEveryIdWithTheEnglishPlaceholdersInEveryLanguage()
        {
            var rows = sTable.Skip(1).Select(l => l.Split('\t')).ToDictionary(r => r[0]);
            // Lists a text's placeholders in sorted order, so "{1} of {0}" gives "{0},{1}" and
            // word order across languages does not matter.
            Func<string, string> holes = s => string.Join(",", Regex.Matches(s, @"\{\d}").Select(m => m.Value).OrderBy(p => p));
            // Every id but the enum's first needs a row of 11 columns, and every column after the
            // id must use the same placeholders as English.
            foreach (var id in Enum.GetNames(typeof(RalraLia.Localization.eLocalizationID)).Skip(1))
            {
                Assert.True(rows.ContainsKey(id) && rows[id].Length == 11, id);
                Assert.All(rows[id].Skip(2), s => Assert.Equal(holes(rows[id][1]), holes(s)));
            }
        }

        [Fact]
        public void FacebookLoginLoadsTheProfileAndTheLeaderboardFromTheServer()
        {
            // Runs the leaderboard server as a child process and waits for its first output line,
            // which announces it is listening, before any request.
            var server = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LeaderboardServer.dll")) { RedirectStandardOutput = true });
            try
            {
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                Board("request=update&user_id=111&user_name=Ann&user_score=12");
                Board("request=update&user_id=222&user_name=Bob&user_score=3");
                using var game = new Game(Game.Saved(("game_data", Game.Level(0)), ("tutorial_save", Game.TutorialDone)));
                game.Do("wait 1");
                Assert.Empty(Lines(game, "Score"));
                game.Do("click FBButton", "wait 2");
                var profile = game.Static("Assembly-CSharp", "FBHelper", "MyFBProfileData");
                Assert.Equal("Local Player", Get(profile, "Name"));
                Assert.NotNull(Get(profile, "ProfileTexture"));
                // After login the server lists the player with score 1, and after one won level
                // with 2.
                Assert.Contains("100000000000777!&Local Player!&1", Board("request=getrangerank&user_id=1"));
                var scores = Lines(game, "Score").Select(l => long.Parse(l.Split(": ")[1])).ToArray();
                // Scores come highest first and include only the seeded 12 and 3 and the player's
                // 1.
                Assert.Equal(scores.OrderByDescending(s => s), scores);
                Assert.Subset(scores.ToHashSet(), new HashSet<long> { 12, 3, 1 });
                game.DefeatEnemy();
                game.Do("wait 1");
                Assert.Contains("100000000000777!&Local Player!&2", Board("request=getrangerank&user_id=1"));
            }
            finally
            {
                // Killing the server in finally frees the port for the next server even when an
                // assert fails.
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void LeaderboardShowsSixEntriesWhenThePlayerIsNotInTheFirstSixOrTheServerFails()
        {
            var server = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LeaderboardServer.dll")) { RedirectStandardOutput = true });
            try
            {
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                // Six players with scores 2 to 7 all rank above the player's 1, so the board shows
                // the top five and then the player: 7, 6, 5, 4, 3, 1.
                for (int score = 2; score <= 7; score++) Board("request=update&user_id=20" + score + "&user_name=P" + score + "&user_score=" + score);
                using var game = new Game(Game.Saved(("game_data", Game.Level(0)), ("tutorial_save", Game.TutorialDone)));
                game.Do("wait 1", "click FBButton", "wait 2");
                Assert.Empty(game.Exceptions);
                Assert.Equal(new[] { 7L, 6, 5, 4, 3, 1 }, Lines(game, "Score").Select(l => long.Parse(l.Split(": ")[1])));
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
            // a server that answers every request with an error status: made-up players fill the board
            var failing = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 30002);
            failing.Start();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await failing.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    await stream.ReadAsync(new byte[4096]);
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 500 Error\r\nContent-Length: 5\r\nConnection: close\r\n\r\nerror"));
                }
            });
            try
            {
                using var game = new Game(Game.Saved(("game_data", Game.Level(3)), ("tutorial_save", Game.TutorialDone)));
                // each login makes up the board again, more often than the pool has ids for
                game.Do("wait 1");
                // After all 21 logins the game must not have thrown and must still show six
                // entries.
                for (int i = 0; i < 21; i++) game.Do("click FBButton", "wait 2");
                Assert.Empty(game.Exceptions);
                Assert.Equal(6, Lines(game, "Score").Length);
            }
            finally
            {
                failing.Stop();
            }
        }

        [Fact]
        public void ProgressCurrenciesBoostersSettingsAndQuestsSurviveARestart()
        {
            using var game = At(2, ",\"HardCurrency\":40");
            Win(game);
            for (int i = 0; i < 6 && game.Popups().Any(); i++) game.Do("back", "wait 0.5");
            game.Do("click SettingButton", "wait 0.5", "click SoundButton", "click CloseButton", "click AchievementButton", "wait 0.5");
            var shown = new[] { "StageText", "SoftCurrencyText", "HardCurrencyText", "CooldownText #1", "CurrentProgressText" };
            var before = shown.SelectMany(p => Lines(game, p)).ToArray();
            game.Do("quit");
            // The saved game_data has moved past level 2.
            Assert.DoesNotContain("\"GameLevel\":2,", Game.Prefs(game.Folder)["game_data"]);
            using var again = new Game(game.Folder);
            // Only 0.05 s after the restart, the restored values must already match the snapshot
            // taken before quitting.
            again.Do("wait 0.05", "click AchievementButton", "wait 0.5");
            Assert.Equal(before, shown.SelectMany(p => Lines(again, p)));
            again.Do("click CloseButton", "wait 0.5", "click SettingButton", "wait 0.5");
            Assert.Equal("OFF", again.Text("SoundOff"));
        }

        [Fact]
        public void SaveGameManagerHandsEachPartBackOnPauseAndGivesDefaultsForAnEmptySave()
        {
            // Exact JSON for five save entries; pausing must write each back unchanged.
            var parts = new[] {
                ("setting", "{\"SoundFXEnable\":false,\"MusicEnable\":true,\"VibrateEnable\":false}"),
                ("booster", "{\"Cooldown\":[0,0,0,0,0,0],\"Level\":[3,0,0,0,0,0],\"Remain\":[2,1,1,1,1,1]}"),
                ("cooldown_booster", "{\"IsUnlocked\":true}"), ("tutorial_save", Game.TutorialDone),
                ("game_data", "{\"SoftCurrency\":{\"Mantissa\":0,\"Exponent\":0},\"HardCurrency\":7,\"StatLevel\":[1,1,1,1,1,1],\"GameLevel\":4,\"KnivesLevel\":[1],\"ShowedRating\":true,\"RemovedAds\":false,\"PurchaseVIP\":false}") };
            using var game = new Game(Game.Saved(parts));
            game.Do("wait 0.1", "pause");
            var saved = Game.Prefs(game.Folder);
            Assert.All(parts, p => Assert.Equal(p.Item2, saved[p.Item1]));
            // A game with no save writes twelve entries on quit, with all settings on, no tutorial
            // done, level 0 and no diamonds.
            using var fresh = new Game();
            fresh.Do("wait 0.1", "quit");
            var defaults = Game.Prefs(fresh.Folder);
            Assert.Equal(12, defaults.Count);
            Assert.Equal("{\"SoundFXEnable\":true,\"MusicEnable\":true,\"VibrateEnable\":true}", defaults["setting"]);
            Assert.Equal("{\"SaveVersion\":2,\"CompleteTutorialIDs\":[]}", defaults["tutorial_save"]);
            Assert.EndsWith("\"HardCurrency\":0,\"StatLevel\":[1,1,1,1,1,1],\"GameLevel\":0,\"KnivesLevel\":[1],\"ShowedRating\":false,\"RemovedAds\":false,\"PurchaseVIP\":false}", defaults["game_data"]);
        }

        [Fact]
        public void NotificationsAreScheduledOnPauseAndQuitAndClearedOnResume()
        {
            using var game = At(4, "", false);
            game.Do("wait 0.5");
            // The baseline clear count is taken after start, and pausing and resuming together
            // raise it by two.
            int clears = (int)game.Static("Sdk", Notes, "ClearCount");
            Assert.Empty(Rec(game, Notes, "Scheduled"));
            game.Do("pause");
            // Pausing schedules between 14 and 16 notifications with ids numbered from 1 upward
            // without gaps.
            var ids = Rec(game, Notes, "Scheduled", "Id").Cast<int>().ToArray();
            Assert.Equal(Enumerable.Range(1, ids.Length), ids);
            Assert.InRange(ids.Length, 14, 16);
            game.Do("resume");
            // Resuming cancels exactly those ids, which are the last entries in the cancelled
            // list.
            Assert.Equal(ids, Rec(game, Notes, "CancelledIds").Cast<int>().TakeLast(ids.Length));
            Assert.Equal(clears + 2, (int)game.Static("Sdk", Notes, "ClearCount"));
            game.Do("quit");
            // Quitting schedules the same number again, on top of those scheduled on pause.
            Assert.Equal(2 * ids.Length, Rec(game, Notes, "Scheduled").Count());
        }

        [Fact]
        public void RatingOnLevel15OpensTheStorePageAndIsSaved()
        {
            // Winning level 14 brings the rating popup; Yes opens the store page, closes the
            // popup, logs an event and saves the flag.
            using var game = At(14);
            Win(game);
            game.Do("wait 1.5", "click YesButton", "wait 0.5");
            Assert.Equal(new object[] { "market://details?id=com.ralralia.idleknife" }, Rec(game, "UnityEngine.Application", "sOpenedURLs", null, "UnityEngine"));
            Assert.DoesNotContain("PopupRating", game.Popups());
            Assert.Contains("Show Rating", Rec(game, GA, "DesignEvents", "EventName"));
            game.Do("quit");
            Assert.Contains(Rated, Game.Prefs(game.Folder)["game_data"]);
        }

        [Fact]
        public void RatingStopsOnceRatedAndSocialShowsEverySeventhLevelOnlyWhenLoggedOut()
        {
            // Each case gives the level, the extra save text, whether to log in first, the popup
            // to look for and whether it should show: a rated save gets no rating popup, and the
            // social popup shows only while logged out.
            foreach (var (level, extra, login, popup, shown) in new[] { (14, Rated, false, "PopupRating", false), (6, "", false, "PopupSocial", true), (6, "", true, "PopupSocial", false) })
            {
                using var game = At(level, extra);
                game.Do("wait 0.5", login ? "click FBButton" : "wait 0");
                Win(game);
                game.Do("wait 1.5");
                Assert.Equal(shown, game.Popups().Contains(popup));
                if (shown)
                {
                    game.Do("click YesButton", "wait 1");
                    // the profile picture loads in the background (WWW)
                    for (int i = 0; i < 20 && Lines(game, "Score").Length == 0; i++) game.Do("wait 0.5");
                    Assert.NotEmpty(Lines(game, "Score"));
                }
                game.Do("quit");
                Assert.DoesNotContain("\"GameLevel\":" + level + ",", Game.Prefs(game.Folder)["game_data"]);
            }
        }

        [Fact]
        public void AnalyticsGetLevelBoosterAndTimeBossEvents()
        {
            // Firebase reports its dependencies on a worker thread (TrackingManager.Init's ContinueWith)
            Action<Game> firebaseReady = g =>
            {
                var tracking = g.Static("Assembly-CSharp", "RalraLia.SingletonMono`1[[TrackingManager, Assembly-CSharp]]", "instance");
                for (int i = 0; i < 500 && Get(tracking, "firebase_dependencyStatus").ToString() != "Available"; i++) System.Threading.Thread.Sleep(10);
            };
            using var game = At(1);
            firebaseReady(game);
            game.Do("wait 0.05");
            Win(game);
            // Each progression event becomes its status, progression and score joined by spaces.
            Assert.Equal(new[] { "Complete Level 1", "Start Level 2" }, Rec(game, GA, "ProgressionEvents").Select(e => Get(e, "Status") + " " + Get(e, "Progression01") + " " + Get(e, "Score")));
            Assert.Contains("Complete Level", Rec(game, "Facebook.Unity.FB", "LoggedAppEvents", "Name"));
            Assert.Contains("finish_level_1", Rec(game, Firebase, "LoggedEvents", "Name"));
            using var boss = At(40, "", false);
            firebaseReady(boss);
            boss.Do("wait 1", "click BoosterButton_Rocket", "wait 0.5", "click TimeBossButton", "wait 0.5", "click YesButton", "wait 0.5");
            Assert.Contains("Use Booster Rocket", Rec(boss, GA, "DesignEvents", "EventName"));
            Assert.Contains("time_boss_enter", Rec(boss, Firebase, "LoggedEvents", "Name"));
        }

        [Fact]
        public void TutorialShowsOnANewGameTapsThrowKnivesAndItIsSaved()
        {
            using var game = new Game();
            // Reads whether the main menu's tap power bar is active, through the singleton's
            // static instance and the bar's game object.
            Func<Game, bool> tapPowerShown = g => (bool)Get(Get(Get(g.Type("Assembly-CSharp", "Idle_Knife.MainMenu").GetProperty("instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null), "TapPowerProgress"), "gameObject"), "activeSelf");
            game.Do("wait 0.1");
            Assert.False(tapPowerShown(game));
            game.Do("wait 1");
            Assert.True(tapPowerShown(game));
            Assert.Equal("Tap the fruit to throw knives!", game.Text("TutorialText"));
            // Five taps with no waits between them, then 0.5 s; each tap throws a knife and plays
            // KnifeThrow6 once.
            for (int i = 0; i < 5; i++) game.Do("tap 369 791");
            game.Do("wait 0.5");
            Assert.Null(game.Text("TutorialText"));
            Assert.Equal(5, Rec(game, "UnityEngine.AudioSource", "sPlayedOneShots", null, "UnityEngine").Count(s => s.ToString().EndsWith("KnifeThrow6")));
            game.Do("quit");
            // The tutorial save now holds the finished state, so the restart shows no prompt but
            // does show the bar.
            Assert.Equal(Game.TutorialDone, Game.Prefs(game.Folder)["tutorial_save"]);
            using var again = new Game(game.Folder);
            again.Do("wait 1");
            Assert.Null(again.Text("TutorialText"));
            Assert.True(tapPowerShown(again));
        }
    }
}
