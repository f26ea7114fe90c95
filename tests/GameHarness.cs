using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace IdleKnife.Tests
{
    /// A game from the real start (the Main view on the stand-in host), in its own load context so every test
    /// has fresh statics, and with its own data folder for PlayerPrefs.
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Only these assemblies are loaded anew for each Game, which gives every test fresh
        /// statics. Anything else falls back to the default context and is shared with the tests.
        /// </summary>
        static readonly string[] sFresh = { "UnityEngine", "DOTween", "Slicer2D", "Sdk", "Assembly-CSharp" };
        readonly Context mContext = new Context();
        readonly object mHost;
        readonly MethodInfo mExecute;
        public readonly string Folder;

        public Game(string folder = null)
        {
            Folder = folder ?? NewFolder();
            var hostType = Type("UnityEngine", "UnityEngine.Host");
            // The host starts on the data folder with the Main view as the first scene.
            mHost = Activator.CreateInstance(hostType, Folder, "Main");
            mExecute = hostType.GetMethod("Execute");
        }

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "idleknife-test-" + Guid.NewGuid().ToString("N"));
        }

        /// Writes saved parts (PlayerPrefs keys and their JSON) before a game starts on that folder.
        public static string Saved(params (string key, string json)[] parts)
        {
            var folder = NewFolder();
            Directory.CreateDirectory(folder);
            var prefs = parts.ToDictionary(p => p.key, p => p.json);
            // Each value stays a JSON string inside the outer object, so saved parts are
            // JSON-encoded twice.
            File.WriteAllText(Path.Combine(folder, "playerprefs.json"), System.Text.Json.JsonSerializer.Serialize(prefs));
            return folder;
        }

        public static string Level(int level, string extra = "")
        {
            // This is a fresh save at that level: no oranges, every stat at 1 and one knife at
            // level 1. extra is pasted before the closing brace, so it must start with a comma.
            return "{\"SoftCurrency\":{\"Mantissa\":0,\"Exponent\":0},\"StatLevel\":[1,1,1,1,1,1],\"GameLevel\":" + level + ",\"KnivesLevel\":[1]" + extra + "}";
        }

        public const string TutorialDone = "{\"SaveVersion\":2,\"CompleteTutorialIDs\":[1]}";

        public static Dictionary<string, string> Prefs(string folder)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "playerprefs.json")));
        }

        public string Do(params string[] commands)
        {
            var output = new StringBuilder();
            foreach (var c in commands) output.Append((string)mExecute.Invoke(mHost, new object[] { c }));
            return output.ToString();
        }

        /// Taps the fruit (just off its centre) until the stage bar moves on or a popup opens.
        public void DefeatEnemy(int taps = 400)
        {
            var before = StageBar();
            // Each try is one tap and 0.2 s of game time, so 400 taps allow up to 80 s.
            for (int i = 0; i < taps && StageBar() == before && !Popups().Any(); i++) Do("tap 369 791", "wait 0.2");
        }

        /// The stage bar: the stage numbers, the reached ones green.
        public string StageBar()
        {
            return string.Join(" ", Enumerable.Range(1, 4).Select(i => Text("StageText_" + i)));
        }

        public string Show() { return Do("show"); }

        public string[] Popups()
        {
            var line = Show().Split('\n').First(l => l.StartsWith("popups:"));
            // 7 is the length of "popups:".
            return line.Substring(7).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// The text of the active text object of that name on screen ("Name" or "Name #n"), or null.
        public string Text(string name)
        {
            var line = Show().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
            // This skips the name and ": ", and trims a trailing \r left by CRLF output.
            return line?.Substring(name.Length + 2).TrimEnd('\r');
        }

        public bool HasButton(string name, bool interactable = true)
        {
            // A button that can't be pressed is listed with " (off)". The match is on the whole
            // line, so each state matches only itself.
            return Show().Split('\n').Any(l => l.TrimEnd('\r') == "[" + name + "]" + (interactable ? "" : " (off)"));
        }

        public List<string> Exceptions { get { return (List<string>)mHost.GetType().GetField("Exceptions").GetValue(mHost); } }

        public Type Type(string assembly, string name)
        {
            return mContext.LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name, true);
        }

        /// A static field or property of the game or a stand-in (what the stand-ins record).
        public object Static(string assembly, string type, string member)
        {
            var t = Type(assembly, type);
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var f = t.GetField(member, flags);
            // A member that is neither a field nor a property ends in NullReferenceException.
            return f != null ? f.GetValue(null) : t.GetProperty(member, flags).GetValue(null);
        }

        public object Call(string assembly, string type, string method, params object[] args)
        {
            return Type(assembly, type).GetMethod(method, BindingFlags.Static | BindingFlags.Public).Invoke(null, args);
        }

        public void Dispose()
        {
            // Unload only starts unloading; the context goes once nothing references it.
            mContext.Unload();
        }

        sealed class Context : AssemblyLoadContext
        {
            /// <summary>
            /// The context is collectible, so Unload is allowed.
            /// </summary>
            public Context() : base(true) { }
            protected override Assembly Load(AssemblyName name)
            {
                // Returning null lets the default context resolve everything else.
                return Array.IndexOf(sFresh, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }
    }
}
