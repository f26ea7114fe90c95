// Stand-in for Unity: the player host. It starts a view as the scene, runs frames, and turns what the player
// types into input, app lifecycle events and a text dump of the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Host
    {
        readonly StringBuilder mOutput = new StringBuilder();
        bool mPaused;

        public readonly List<string> Exceptions = new List<string>();
        public bool Finished { get; private set; }

        public Host(string dataFolder, string sceneView)
        {
            Application.persistentDataPath = dataFolder;
            Debug.sWrite = line => mOutput.AppendLine(line);
            Engine.ExceptionThrown += text =>
            {
                Exceptions.Add(text);
                Console.Error.WriteLine(text);
            };
            Engine.LoadScene(sceneView);
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        void Frames(int count)
        {
            for (int i = 0; i < count && !Finished; i++)
            {
                Engine.RunFrame();
                if (Engine.QuitRequested) Quit();
            }
        }

        void Quit()
        {
            Engine.Quit();
            Finished = true;
        }

        /// Runs one typed command and returns what it and the game printed.
        public string Execute(string line)
        {
            var args = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || Finished) return "";
            switch (args[0])
            {
                case "wait":
                    if (mPaused) mOutput.AppendLine("paused");
                    else Frames((int)Math.Round(Number(args[1]) * (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30)));
                    break;
                case "tap":
                    Input.Press(new Vector2(Number(args[1]), Number(args[2])));
                    Frames(1);
                    Input.Release();
                    Frames(1);
                    break;
                case "drag":
                    Input.Move(new Vector2(Number(args[1]), Number(args[2])));
                    Frames(1);
                    break;
                case "release":
                    Input.Release();
                    Frames(1);
                    break;
                case "click":
                    Click(args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
                    break;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    Frames(1);
                    break;
                case "pause":
                    Engine.Pause(true);
                    mPaused = true;
                    break;
                case "resume":
                    Engine.Pause(false);
                    mPaused = false;
                    Frames(1);
                    break;
                case "quit":
                    Quit();
                    break;
                case "network":
                    Application.internetReachability = args.Length > 1 && args[1] == "off"
                        ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                case "show":
                    Show();
                    break;
                default:
                    mOutput.AppendLine("unknown command: " + args[0]);
                    break;
            }
            var result = mOutput.ToString();
            mOutput.Clear();
            return result;
        }

        // active UI texts and buttons in drawing order; a name used more than once gets " #n"
        List<Tuple<string, Component>> Visible()
        {
            var list = new List<Tuple<string, Component>>();
            foreach (var go in Engine.InDrawOrder())
            {
                foreach (var c in go.mComponents)
                {
                    if (c is Text || c is TMPro.TextMeshProUGUI || c is Button) list.Add(Tuple.Create(go.name, c));
                }
            }
            var counts = new Dictionary<string, int>();
            var result = new List<Tuple<string, Component>>();
            foreach (var item in list)
            {
                bool isButton = item.Item2 is Button;
                string key = (isButton ? "b:" : "t:") + item.Item1;
                int total = list.Count(x => x.Item1 == item.Item1 && (x.Item2 is Button) == isButton);
                counts[key] = counts.TryGetValue(key, out var n) ? n + 1 : 1;
                result.Add(Tuple.Create(total > 1 ? item.Item1 + " #" + counts[key] : item.Item1, item.Item2));
            }
            return result;
        }

        void Click(string name, int index)
        {
            var buttons = Visible().Where(x => x.Item2 is Button && (x.Item1 == name || x.Item1.StartsWith(name + " #"))).ToList();
            if (buttons.Count == 0)
            {
                mOutput.AppendLine("no button " + name);
                return;
            }
            var button = (Button)(index > 0 && index <= buttons.Count ? buttons[index - 1] : buttons[buttons.Count - 1]).Item2;
            if (!button.interactable || !button.isActiveAndEnabled)
            {
                mOutput.AppendLine(name + " is not interactable");
                return;
            }
            Input.Click(button.gameObject);
            Frames(1);
        }

        // a text's colour when it is not plain white
        static string ColorName(Color c)
        {
            if (c == Color.white) return "";
            if (c == Color.green) return " (green)";
            if (c == Color.red) return " (red)";
            return string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", c.r, c.g, c.b, c.a);
        }

        void Show()
        {
            var popups = Engine.InDrawOrder().Where(go => go.mSourceView != null && go.mSourceView.StartsWith("Popup/")).Select(go => go.mSourceView.Substring(6));
            mOutput.AppendLine("popups: " + string.Join(", ", popups));
            foreach (var item in Visible())
            {
                if (item.Item2 is Button b) mOutput.AppendLine("[" + item.Item1 + "]" + (b.interactable ? "" : " (off)"));
                else
                {
                    var g = (Graphic)item.Item2;
                    var text = g is Text t ? t.text : ((TMPro.TextMeshProUGUI)g).text;
                    if (!string.IsNullOrEmpty(text)) mOutput.AppendLine(item.Item1 + ": " + text.Replace("\n", " ") + ColorName(g.color));
                }
            }
            foreach (var label in GUI.sLabels) mOutput.AppendLine("label: " + label);
        }
    }
}
