// Stands in for Unity's part: the player loop's frames and the user's input. Each typed command runs
// frames or delivers one input (a click, a toggle, typed text, a picked file) to the scene, as the
// event system and the native dialogs would; `show` prints what the user would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    public sealed class Commands
    {
        public const string Help =
            "frames N | wait                          run N frames / until pending async work is done (bounded)\n" +
            "click PATH                               click the Button (or pointer-click handler) at PATH\n" +
            "toggle PATH on|off                       set Toggle.isOn (fires onValueChanged)\n" +
            "type PATH TEXT | submit PATH             set an input field's text / submit it\n" +
            "pointer down|drag|up|enter|exit PATH X Y pointer event at screen point X,Y to PATH's handlers\n" +
            "mouse X Y [down|up]                      mouse position and Fire1 for RayCheck\n" +
            "pick [FILE...]                           answer the next file dialog (nothing: cancelled)\n" +
            "show PATH                                print active, text, isOn, interactable of PATH and children\n" +
            "quit                                     Application.Quit()";

        static readonly string[] PointerKinds = { "down", "drag", "up", "enter", "exit" };

        readonly TextWriter output;

        public Commands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>Set when the application quits: the host reads no further command.</summary>
        public bool Ended { get; set; }

        /// <summary>Runs one line: a command, a comment (#) or a blank line.</summary>
        public void Run(string line)
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith("#"))
            {
                return;
            }
            Write("> " + trimmed);
            var words = Split(trimmed);
            try
            {
                Execute(words[0].ToLowerInvariant(), words, trimmed);
            }
            catch (CommandError e)
            {
                Write("error: " + e.Message);
            }
            catch (Exception e)
            {
                // An exception from the scene's code is logged and the session goes on, as Unity's
                // event system does.
                Debug.LogException(e);
            }
        }

        void Execute(string command, List<string> words, string line)
        {
            switch (command)
            {
                case "frames":
                    Player.Frames(Count(words));
                    break;
                case "wait":
                    if (!Player.Wait())
                    {
                        Write("wait: work still pending after the time limit");
                    }
                    break;
                case "click":
                    Click(Target(words, 2));
                    break;
                case "toggle":
                    Toggle(words);
                    break;
                case "type":
                    Type(words, line);
                    break;
                case "submit":
                    Submit(Target(words, 2));
                    break;
                case "pointer":
                    PointerCommand(words);
                    break;
                case "mouse":
                    MouseCommand(words);
                    break;
                case "pick":
                    StandaloneFileBrowser.Answers.Enqueue(words.Skip(1).ToArray());
                    break;
                case "show":
                    Show(Target(words, 2));
                    break;
                case "quit":
                    Expect(words, 1);
                    Application.Quit();
                    break;
                case "help":
                    Write(Help);
                    break;
                default:
                    throw new CommandError("unknown command '" + words[0] + "' (help lists them)");
            }
        }

        static int Count(List<string> words)
        {
            Expect(words, 2);
            if (!int.TryParse(words[1], out int n) || n < 0)
            {
                throw new CommandError("frames needs a count, e.g. frames 10");
            }
            return n;
        }

        static void Expect(List<string> words, int count)
        {
            if (words.Count != count)
            {
                throw new CommandError("'" + words[0] + "' takes " + (count - 1) + " argument(s)");
            }
        }

        GameObject Target(List<string> words, int count)
        {
            Expect(words, count);
            return Find(words[1]);
        }

        void Click(GameObject target)
        {
            var button = target.GetComponent<Button>();
            if (button != null)
            {
                if (!button.isActiveAndEnabled || !button.interactable)
                {
                    throw new CommandError(Describe(target) + " is not clickable (" + State(target, button) + ")");
                }
                button.onClick.Invoke();
                return;
            }
            if (!target.activeInHierarchy)
            {
                throw new CommandError(Describe(target) + " is not active");
            }
            // Unity's event system sends the click to the nearest handler up the hierarchy.
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handler = t.GetComponents<MonoBehaviour>().FirstOrDefault(b => b is IPointerClickHandler && b.isActiveAndEnabled);
                if (handler != null)
                {
                    var data = new PointerEventData
                    {
                        button = PointerEventData.InputButton.Left,
                        position = target.transform.position,
                        pointerEnter = target,
                    };
                    ((IPointerClickHandler)handler).OnPointerClick(data);
                    return;
                }
            }
            throw new CommandError(Describe(target) + " has no button or click handler");
        }

        void Toggle(List<string> words)
        {
            Expect(words, 3);
            var target = Find(words[1]);
            var toggle = target.GetComponent<Toggle>() ?? throw new CommandError(Describe(target) + " has no Toggle");
            bool value = words[2].ToLowerInvariant() switch
            {
                "on" => true,
                "off" => false,
                _ => throw new CommandError("toggle takes on or off"),
            };
            if (!toggle.isActiveAndEnabled || !toggle.interactable)
            {
                throw new CommandError(Describe(target) + " is not clickable (" + State(target, toggle) + ")");
            }
            toggle.isOn = value;
        }

        void Type(List<string> words, string line)
        {
            if (words.Count < 2)
            {
                throw new CommandError("type takes a path and a text");
            }
            var target = Find(words[1]);
            var text = words.Count > 2 ? Rest(line, 2) : "";
            var tmp = target.GetComponent<TMP_InputField>();
            var legacy = target.GetComponent<InputField>();
            Selectable field = tmp != null ? tmp : legacy;
            if (field == null)
            {
                throw new CommandError(Describe(target) + " has no input field");
            }
            if (!field.isActiveAndEnabled || !field.interactable)
            {
                throw new CommandError(Describe(target) + " is not editable (" + State(target, field) + ")");
            }
            if (tmp != null)
            {
                tmp.text = text;
            }
            else
            {
                legacy.text = text;
            }
        }

        void Submit(GameObject target)
        {
            var tmp = target.GetComponent<TMP_InputField>();
            var legacy = target.GetComponent<InputField>();
            Selectable field = tmp != null ? tmp : legacy;
            if (field == null)
            {
                throw new CommandError(Describe(target) + " has no input field");
            }
            if (!field.isActiveAndEnabled || !field.interactable)
            {
                throw new CommandError(Describe(target) + " is not editable (" + State(target, field) + ")");
            }
            if (tmp != null)
            {
                tmp.onSubmit.Invoke(tmp.text);
            }
            else
            {
                legacy.onEndEdit.Invoke(legacy.text);
            }
        }

        void PointerCommand(List<string> words)
        {
            Expect(words, 5);
            var kind = words[1].ToLowerInvariant();
            if (!PointerKinds.Contains(kind))
            {
                throw new CommandError("pointer takes down, drag, up, enter or exit");
            }
            var target = Find(words[2]);
            Pointer.Deliver(kind, target, new Vector2(Number(words[3]), Number(words[4])));
        }

        void MouseCommand(List<string> words)
        {
            if (words.Count != 3 && words.Count != 4)
            {
                throw new CommandError("mouse takes X Y and optionally down or up");
            }
            var kind = words.Count == 4 ? words[3].ToLowerInvariant() : "move";
            if (kind != "move" && kind != "down" && kind != "up")
            {
                throw new CommandError("mouse takes down or up");
            }
            Pointer.Deliver("mouse " + kind, null, new Vector2(Number(words[1]), Number(words[2])));
        }

        static float Number(string word)
        {
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new CommandError("'" + word + "' is not a number");
            }
            return value;
        }

        void Show(GameObject target)
        {
            Show(target, 0, Name(target.transform));
        }

        void Show(GameObject go, int depth, string label)
        {
            var line = new StringBuilder();
            line.Append(new string(' ', depth * 2)).Append(label);
            line.Append(go.activeSelf ? (go.activeInHierarchy ? "  active" : "  active (parent inactive)") : "  inactive");
            var text = Text(go);
            if (text != null)
            {
                line.Append("  text=\"").Append(text.Replace("\n", "\\n")).Append('"');
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                line.Append("  isOn=").Append(toggle.isOn);
            }
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null)
            {
                line.Append("  interactable=").Append(selectable.interactable);
            }
            Write(line.ToString());
            foreach (Transform child in go.transform)
            {
                Show(child.gameObject, depth + 1, Name(child));
            }
        }

        static string Text(GameObject go)
        {
            var tmpInput = go.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                return tmpInput.text;
            }
            var input = go.GetComponent<InputField>();
            if (input != null)
            {
                return input.text;
            }
            var legacy = go.GetComponent<Text>();
            if (legacy != null)
            {
                return legacy.text;
            }
            var tmp = go.GetComponent<TMP_Text>();
            return tmp?.text;
        }

        /// <summary>The name as a path segment: name#k when siblings share the name.</summary>
        static string Name(Transform transform)
        {
            var siblings = transform.parent != null ? transform.parent.Cast<Transform>().ToList() : Scene.Roots;
            var same = siblings.Where(s => s.name == transform.name).ToList();
            return same.Count > 1 ? transform.name + "#" + same.IndexOf(transform) : transform.name;
        }

        static string Describe(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, Name(t));
            }
            return string.Join("/", names);
        }

        static string State(GameObject go, Selectable selectable)
        {
            return (go.activeInHierarchy ? "active" : "inactive") + ", interactable=" + selectable.interactable;
        }

        /// <summary>
        /// A scene path from a root ("Canvas/EditMenu/Save"). A segment "name#k" is the k-th (from 0)
        /// child of that name, "#k" the k-th child.
        /// </summary>
        public static GameObject Find(string path)
        {
            GameObject found = path.Contains('#') ? Walk(path) : Scene.Find(path);
            if (found == null)
            {
                throw new CommandError("no object at '" + path + "'");
            }
            return found;
        }

        static GameObject Walk(string path)
        {
            IEnumerable<Transform> level = Scene.Roots.ToList();
            Transform current = null;
            foreach (var segment in path.Split('/'))
            {
                current = Pick(level, segment);
                if (current == null)
                {
                    return null;
                }
                level = current.Cast<Transform>().ToList();
            }
            return current?.gameObject;
        }

        static Transform Pick(IEnumerable<Transform> level, string segment)
        {
            int hash = segment.LastIndexOf('#');
            if (hash < 0)
            {
                return level.FirstOrDefault(t => t.name == segment);
            }
            if (!int.TryParse(segment.Substring(hash + 1), out int index) || index < 0)
            {
                return level.FirstOrDefault(t => t.name == segment);
            }
            var name = segment.Substring(0, hash);
            var candidates = name.Length == 0 ? level.ToList() : level.Where(t => t.name == name).ToList();
            return index < candidates.Count ? candidates[index] : null;
        }

        /// <summary>Words split at blanks; "double quotes" keep blanks inside one word.</summary>
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            bool any = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        any = false;
                    }
                }
                else
                {
                    word.Append(ch);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        /// <summary>The line after its first n words, as typed; quotes around all of it are dropped.</summary>
        static string Rest(string line, int n)
        {
            int i = 0;
            for (int word = 0; word < n; word++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i]))
                {
                    i++;
                }
                bool quoted = false;
                while (i < line.Length && (quoted || !char.IsWhiteSpace(line[i])))
                {
                    if (line[i] == '"')
                    {
                        quoted = !quoted;
                    }
                    i++;
                }
            }
            var rest = line.Substring(i).Trim();
            if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
            {
                rest = rest.Substring(1, rest.Length - 2);
            }
            return rest;
        }

        void Write(string line)
        {
            output.WriteLine(line);
            output.Flush();
        }
    }

    /// <summary>A mistake in a typed command (unknown command or path, wrong arguments).</summary>
    public sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message)
        {
        }
    }

    /// <summary>Delivers pointer and mouse input to the scene, as Unity's event system and Input do.</summary>
    public static class Pointer
    {
        /// <summary>kind: down, drag, up, enter, exit (to target's handlers) or "mouse move|down|up".</summary>
        public static void Deliver(string kind, GameObject target, Vector2 screenPoint)
        {
            throw new NotImplementedException("[3/8]");
        }
    }
}
