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
    /// <summary>
    /// Turns typed lines into scene input and writes to the output each echoed command, its error
    /// and any cursor change it caused.
    /// </summary>
    public sealed class Commands
    {
        /// <summary>
        /// Printed by the help command and pointed to by the unknown-command error, so each line
        /// should match a case in Execute.
        /// </summary>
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

        /// <summary>
        /// Each kind matches a case of Pointer.Deliver, which throws ArgumentException for any
        /// other; checking here first turns a typo into a printed error.
        /// </summary>
        static readonly string[] PointerKinds = { "down", "drag", "up", "enter", "exit" };

        /// <summary>
        /// Every line goes through Write, which flushes it at once so it is seen before the next
        /// command runs.
        /// </summary>
        readonly TextWriter output;
        // The cursor last told: a command that changes it prints the new one, as the user sees it.
        Texture2D cursor;
        /// <summary>
        /// Seeded with cursor in the constructor from the current cursor state, so the first
        /// command does not report the starting cursor as a change.
        /// </summary>
        Vector2 hotspot;

        public Commands(TextWriter output)
        {
            this.output = output;
            cursor = Cursor.StandInTexture;
            hotspot = Cursor.StandInHotspot;
        }

        /// <summary>Set when the application quits: the host reads no further command.</summary>
        public bool Ended { get; set; }

        /// <summary>Runs one line: a command, a comment (#) or a blank line.</summary>
        public void Run(string line)
        {
            var trimmed = line.Trim();
            // Comments and blank lines return before the echo and before TellCursor, so they leave
            // no trace on the output.
            if (trimmed.Length == 0 || trimmed.StartsWith("#"))
            {
                return;
            }
            // Echoed before parsing so an error or note always follows the command it belongs to.
            Write("> " + trimmed);
            // Never empty here: any non-blank line gives at least one word, and a line of just two
            // quote marks gives one empty word.
            var words = Split(trimmed);
            try
            {
                // Only the command name is lowercased; the arguments keep their case. The whole
                // trimmed line goes along for type, which needs its text as typed.
                Execute(words[0].ToLowerInvariant(), words, trimmed);
            }
            catch (CommandError e)
            {
                // A mistake in the command itself is printed as an error line; scene exceptions go
                // to the log instead.
                Write("error: " + e.Message);
            }
            catch (Exception e)
            {
                // An exception from the scene's code is logged and the session goes on, as Unity's
                // event system does.
                Debug.LogException(e);
            }
            // Runs after failed commands too, since a handler may have changed the cursor before
            // it threw.
            TellCursor();
        }

        /// <summary>
        /// Reports the cursor only when the texture reference or the hotspot differs from the last
        /// one told. For example, entering a SetCursor object prints its texture name and hotspot,
        /// and leaving it prints the system's cursor.
        /// </summary>
        void TellCursor()
        {
            var texture = Cursor.StandInTexture;
            if (texture == cursor && Cursor.StandInHotspot == hotspot)
            {
                return;
            }
            cursor = texture;
            hotspot = Cursor.StandInHotspot;
            Write(texture != null
                ? "cursor: " + texture.name + ", hotspot (" + hotspot.x.ToString(CultureInfo.InvariantCulture) + ", " + hotspot.y.ToString(CultureInfo.InvariantCulture) + ")"
                : "cursor: the system's");
        }

        /// <summary>
        /// Each case checks its own arguments and throws CommandError before touching the scene
        /// when they are wrong.
        /// </summary>
        void Execute(string command, List<string> words, string line)
        {
            switch (command)
            {
                case "frames":
                    // Count accepts zero, so frames 0 runs no frame.
                    Player.Frames(Count(words));
                    break;
                case "wait":
                    // Wait gives up after its bound; the session still goes on, with a line saying
                    // work is pending.
                    if (!Player.Wait())
                    {
                        Write("wait: work still pending after the time limit");
                    }
                    break;
                case "click":
                    // Target expects exactly two words, the command and the path.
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
                    // The files after pick form one answer for one later dialog; a bare pick
                    // queues an empty array, which the dialog reads as cancelled. Several picks
                    // answer successive dialogs in order.
                    StandaloneFileBrowser.Answers.Enqueue(words.Skip(1).ToArray());
                    break;
                case "show":
                    Show(Target(words, 2));
                    break;
                case "quit":
                    // quit takes no arguments; any extra word is an error and the application
                    // keeps running.
                    Expect(words, 1);
                    Application.Quit();
                    break;
                case "help":
                    Write(Help);
                    break;
                default:
                    // The command is shown as typed, not lowercased, so the user sees their own
                    // spelling.
                    throw new CommandError("unknown command '" + words[0] + "' (help lists them)");
            }
        }

        /// <summary>
        /// Accepts zero and any positive int; a negative or non-numeric count is a printed error.
        /// </summary>
        static int Count(List<string> words)
        {
            Expect(words, 2);
            if (!int.TryParse(words[1], out int n) || n < 0)
            {
                throw new CommandError("frames needs a count, e.g. frames 10");
            }
            return n;
        }

        /// <summary>
        /// count includes the command word, so the message gives count - 1: "toggle a" against 3
        /// prints "'toggle' takes 2 argument(s)".
        /// </summary>
        static void Expect(List<string> words, int count)
        {
            if (words.Count != count)
            {
                throw new CommandError("'" + words[0] + "' takes " + (count - 1) + " argument(s)");
            }
        }

        /// <summary>
        /// The path is always words[1]; Find throws when nothing is there.
        /// </summary>
        GameObject Target(List<string> words, int count)
        {
            Expect(words, count);
            return Find(words[1]);
        }

        void Click(GameObject target)
        {
            // A Button is clicked through onClick directly, with no pointer down or up events;
            // only objects without a Button fall back to click handlers.
            var button = target.GetComponent<Button>();
            if (button != null)
            {
                // An inactive or non-interactable button is refused, as the event system would not
                // click it, and the message shows its state.
                if (!button.isActiveAndEnabled || !button.interactable)
                {
                    throw new CommandError(Describe(target) + " is not clickable (" + State(target, button) + ")");
                }
                button.onClick.Invoke();
                return;
            }
            // The handler path needs the typed object itself active; an inactive object has no
            // enabled handler to reach.
            if (!target.activeInHierarchy)
            {
                throw new CommandError(Describe(target) + " is not active");
            }
            // Unity's event system sends the click to the nearest handler up the hierarchy.
            for (var t = target.transform; t != null; t = t.parent)
            {
                // Only the first enabled click handler on the nearest object is called, unlike
                // Pointer.Execute, which calls every one.
                var handler = t.GetComponents<MonoBehaviour>().FirstOrDefault(b => b is IPointerClickHandler && b.isActiveAndEnabled);
                if (handler != null)
                {
                    // The position is the target's world position, not a typed screen point;
                    // pointerEnter is the typed object even when the handler sits on a parent.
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
            // Reached when neither the target nor any parent has an enabled click handler.
            throw new CommandError(Describe(target) + " has no button or click handler");
        }

        void Toggle(List<string> words)
        {
            Expect(words, 3);
            var target = Find(words[1]);
            var toggle = target.GetComponent<Toggle>() ?? throw new CommandError(Describe(target) + " has no Toggle");
            // on and off are matched case-insensitively; any other word fails before the toggle's
            // state is checked.
            bool value = words[2].ToLowerInvariant() switch
            {
                "on" => true,
                "off" => false,
                _ => throw new CommandError("toggle takes on or off"),
            };
            // A Toggle that is inactive or not interactable is refused, as a user could not click
            // it.
            if (!toggle.isActiveAndEnabled || !toggle.interactable)
            {
                throw new CommandError(Describe(target) + " is not clickable (" + State(target, toggle) + ")");
            }
            // Goes through the isOn setter, so the toggle's listeners run as for a click.
            toggle.isOn = value;
        }

        void Type(List<string> words, string line)
        {
            // A bare "type PATH" is allowed and sets the field to an empty text.
            if (words.Count < 2)
            {
                throw new CommandError("type takes a path and a text");
            }
            // Taken from the raw line, not from words, so blanks and quotes inside are kept:
            // unquoted "type F a  b" sets "a  b" with both blanks, where Split would give two
            // words.
            var text = words.Count > 2 ? Rest(line, 2) : "";
            // Field throws before anything is written when the object has no editable field.
            var (tmp, legacy) = Field(Find(words[1]));
            if (tmp != null)
            {
                // A TextMeshPro field wins when an object has both kinds, matching Field's choice.
                tmp.text = text;
            }
            else
            {
                legacy.text = text;
            }
        }

        void Submit(GameObject target)
        {
            var (tmp, legacy) = Field(target);
            if (tmp != null)
            {
                // Submits the current text through onSubmit, as pressing Enter does; ScalePicker,
                // for example, closes its panel on it.
                tmp.onSubmit.Invoke(tmp.text);
            }
            else
            {
                // A legacy field reports submission here through onEndEdit, with its current text.
                legacy.onEndEdit.Invoke(legacy.text);
            }
        }

        /// <summary>The editable input field at the target: a TextMeshPro one or a legacy one.</summary>
        static (TMP_InputField, InputField) Field(GameObject target)
        {
            var tmp = target.GetComponent<TMP_InputField>();
            var legacy = target.GetComponent<InputField>();
            // Both field kinds are Selectables, so one check covers active state and interactable
            // for either.
            Selectable field = tmp != null ? tmp : legacy;
            if (field == null)
            {
                throw new CommandError(Describe(target) + " has no input field");
            }
            if (!field.isActiveAndEnabled || !field.interactable)
            {
                throw new CommandError(Describe(target) + " is not editable (" + State(target, field) + ")");
            }
            // Both are returned so the caller can use whichever kind exists; at least one is not
            // null here.
            return (tmp, legacy);
        }

        void PointerCommand(List<string> words)
        {
            // The five words are: pointer, the kind, the path, X and Y.
            Expect(words, 5);
            var kind = words[1].ToLowerInvariant();
            if (!PointerKinds.Contains(kind))
            {
                throw new CommandError("pointer takes down, drag, up, enter or exit");
            }
            var target = Find(words[2]);
            // Deliver returns a note only when the event found nothing to go to, and Note prints
            // it.
            Note(Pointer.Deliver(kind, target, new Vector2(Number(words[3]), Number(words[4]))));
        }

        void MouseCommand(List<string> words)
        {
            if (words.Count != 3 && words.Count != 4)
            {
                throw new CommandError("mouse takes X Y and optionally down or up");
            }
            // Without a fourth word the command only moves the mouse; down and up also press or
            // release Fire1.
            var kind = words.Count == 4 ? words[3].ToLowerInvariant() : "move";
            if (kind != "move" && kind != "down" && kind != "up")
            {
                throw new CommandError("mouse takes down or up");
            }
            // The mouse is global input with no target object, so null is passed.
            Note(Pointer.Deliver("mouse " + kind, null, new Vector2(Number(words[1]), Number(words[2]))));
        }

        void Note(string note)
        {
            if (note != null)
            {
                Write(note);
            }
        }

        static float Number(string word)
        {
            // Invariant culture makes "1.5" parse on any machine locale; NumberStyles.Float
            // accepts a sign, a decimal point and an exponent but no thousands separator.
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new CommandError("'" + word + "' is not a number");
            }
            return value;
        }

        void Show(GameObject target)
        {
            // The label comes from Name, so objects that share a name show their #k suffix and can
            // be typed back as paths.
            Show(target, 0, Name(target.transform));
        }

        void Show(GameObject go, int depth, string label)
        {
            var line = new StringBuilder();
            // Two spaces of indent per depth show the tree.
            line.Append(new string(' ', depth * 2)).Append(label);
            // Three states are told apart: active, active but under an inactive parent, and
            // inactive itself.
            line.Append(go.activeSelf ? (go.activeInHierarchy ? "  active" : "  active (parent inactive)") : "  inactive");
            var text = Text(go);
            if (text != null)
            {
                // Newlines are escaped so each object stays on one output line.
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
            // Enumerating the transform visits inactive children too, so the whole subtree is
            // printed.
            foreach (Transform child in go.transform)
            {
                Show(child.gameObject, depth + 1, Name(child));
            }
        }

        static string Text(GameObject go)
        {
            // The first match wins in this order: TextMeshPro input, legacy input, legacy Text,
            // TextMeshPro text; an object with none shows no text.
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
            // A root has no parent, so its siblings are the scene's roots.
            var siblings = transform.parent != null ? transform.parent.Cast<Transform>().ToList() : Scene.Roots;
            var same = siblings.Where(s => s.name == transform.name).ToList();
            // The index counts only same-named siblings from 0; the third of three "Item" children
            // is "Item#2", and a unique name gets no suffix. Pick resolves "Item#2" the same way.
            return same.Count > 1 ? transform.name + "#" + same.IndexOf(transform) : transform.name;
        }

        internal static string Describe(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                // Each step up is inserted in front, so the path reads from the root down, in the
                // form Find accepts.
                names.Insert(0, Name(t));
            }
            return string.Join("/", names);
        }

        static string State(GameObject go, Selectable selectable)
        {
            // Used in refusal messages to show why a control cannot be used.
            return (go.activeInHierarchy ? "active" : "inactive") + ", interactable=" + selectable.interactable;
        }

        /// <summary>
        /// A scene path from a root ("Canvas/EditMenu/Save"). A segment "name#k" is the k-th (from 0)
        /// child of that name, "#k" the k-th child.
        /// </summary>
        public static GameObject Find(string path)
        {
            // A path with no '#' goes straight to Scene.Find; a '#' anywhere makes the whole path
            // be walked segment by segment.
            GameObject found = path.Contains('#') ? Walk(path) : Scene.Find(path);
            if (found == null)
            {
                throw new CommandError("no object at '" + path + "'");
            }
            return found;
        }

        static GameObject Walk(string path)
        {
            // The walk starts at the scene's roots; each found segment makes its children the next
            // level.
            IEnumerable<Transform> level = Scene.Roots.ToList();
            Transform current = null;
            foreach (var segment in path.Split('/'))
            {
                current = Pick(level, segment);
                if (current == null)
                {
                    // A missing segment ends the walk with null, which Find reports as no object
                    // at the path.
                    return null;
                }
                level = current.Cast<Transform>().ToList();
            }
            return current?.gameObject;
        }

        static Transform Pick(IEnumerable<Transform> level, string segment)
        {
            // The last '#' splits name from index, so "a#b#1" is the child at index 1 among those
            // named "a#b".
            int hash = segment.LastIndexOf('#');
            if (hash < 0)
            {
                return level.FirstOrDefault(t => t.name == segment);
            }
            // A suffix that is not a non-negative int makes the whole segment a literal name, e.g.
            // "Tab#x".
            if (!int.TryParse(segment.Substring(hash + 1), out int index) || index < 0)
            {
                return level.FirstOrDefault(t => t.name == segment);
            }
            var name = segment.Substring(0, hash);
            // An empty name, as in "#2", counts all children, so "#2" is the third child whatever
            // its name.
            var candidates = name.Length == 0 ? level.ToList() : level.Where(t => t.name == name).ToList();
            // An index past the end gives null rather than throwing.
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
                // Quote marks are dropped and only switch quoting; they also mark a word present,
                // so a pair of quotes alone gives an empty word. A"b c"d becomes the one word "Ab
                // cd".
                if (ch == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    // Runs of blanks outside quotes make one break, and an unclosed quote runs to
                    // the end of the line.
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
                // Words are skipped with the same quote rule as Split, so both agree where the
                // first n words end.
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
            // "type F \"hi there\"" gives "hi there": the outer quotes are dropped only when the
            // rest starts and ends with one.
            var rest = line.Substring(i).Trim();
            if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
            {
                rest = rest.Substring(1, rest.Length - 2);
            }
            return rest;
        }

        void Write(string line)
        {
            // Flushing each line keeps the output in step with the log for whoever reads it.
            output.WriteLine(line);
            output.Flush();
        }
    }

    /// <summary>A mistake in a typed command (unknown command or path, wrong arguments).</summary>
    public sealed class CommandError : Exception
    {
        /// <summary>
        /// Run prints the message after "error: ".
        /// </summary>
        public CommandError(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Delivers pointer and mouse input to the scene, as Unity's event system and Input do. A pointer
    /// event goes to the typed object when a raycast could hit it there; its handlers are found as
    /// the event system finds them: the nearest object at or above it with an enabled component of
    /// the handler's interface, every such component of that object being called. One pointer (the
    /// left button) is kept between commands: what was pressed, what drags, what is hovered.
    /// </summary>
    public static class Pointer
    {
        /// <summary>
        /// The current press's event data, shared by Down, Drag and Up; null when no press stands.
        /// </summary>
        static PointerEventData data;
        static bool pressing;
        /// <summary>
        /// Set by the first drag of a press so begin-drag runs once; it also stops Up from
        /// clicking.
        /// </summary>
        static bool dragging;
        // The object that took the press (its pointer-down handler, else its click handler), and the
        // object whose drag handler drags.
        static GameObject press;
        static GameObject drag;
        /// <summary>
        /// The last object entered; Enter uses it to send exits to what the pointer leaves.
        /// </summary>
        static GameObject hovered;

        /// <summary>Forgets the pointer's state (a new scene).</summary>
        public static void Reset()
        {
            // Clears the press and hover without sending any up, end-drag or exit event.
            EndPress();
            hovered = null;
        }

        /// <summary>
        /// kind: down, drag, up, enter, exit (to target's handlers) or "mouse move|down|up" (the mouse
        /// position and Fire1 that Input reports; target unused). Returns a note for the user when the
        /// event found nothing to go to, else null.
        /// </summary>
        public static string Deliver(string kind, GameObject target, Vector2 screenPoint)
        {
            switch (kind)
            {
                case "mouse move":
                case "mouse down":
                case "mouse up":
                    // z is 0: only the screen x and y mean anything to mouse position.
                    Input.mousePosition = new Vector3(screenPoint.x, screenPoint.y, 0f);
                    if (kind == "mouse down")
                    {
                        Input.StandInPress();
                    }
                    else if (kind == "mouse up")
                    {
                        Input.StandInRelease();
                    }
                    return null;
                case "down":
                    return Down(target, screenPoint);
                case "drag":
                    return Drag(target, screenPoint);
                case "up":
                    return Up(target, screenPoint);
                case "enter":
                    return Enter(target, screenPoint);
                case "exit":
                    return Exit(target, screenPoint);
                default:
                    // An unknown kind throws ArgumentException, not CommandError, so Run logs it
                    // instead of printing an error line.
                    throw new ArgumentException("unknown pointer event '" + kind + "'", nameof(kind));
            }
        }

        static string Down(GameObject target, Vector2 point)
        {
            // A new down drops any press still held without sending its up or end-drag, so state
            // from an earlier press never leaks.
            EndPress();
            var camera = EventCamera(target);
            // A miss returns a note and sends nothing; the earlier press has already been cleared.
            var miss = Miss(target, point, camera);
            if (miss != null)
            {
                return "nothing was hit at " + Where(point) + ": " + Path(target) + " " + miss;
            }
            data = new PointerEventData
            {
                position = point,
                button = PointerEventData.InputButton.Left,
                pressEventCamera = camera,
                pointerEnter = target,
            };
            pressing = true;
            // The nearest pointer-down handler takes the press and is called; without one, the
            // nearest click handler takes it, uncalled, so Up can click it.
            press = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data)) ?? Handler<IPointerClickHandler>(target);
            // Looked up separately, so the drag handler may sit on a different object than the
            // press.
            drag = Handler<IDragHandler>(target);
            // With neither handler, pressing stays set, so a later up still ends this press; until
            // then, drags say there is nothing to drag.
            if (press == null && drag == null)
            {
                return "no pointer-down, click or drag handler at or above " + Path(target);
            }
            return null;
        }

        static string Drag(GameObject target, Vector2 point)
        {
            if (!pressing)
            {
                return "no press to drag (pointer down first)";
            }
            // Position and pointerEnter are updated even when nothing drags, so a later up sees
            // them.
            data.position = point;
            data.pointerEnter = target;
            if (drag == null)
            {
                return "nothing to drag: no drag handler at or above the pressed object";
            }
            if (!dragging)
            {
                dragging = true;
                // Begin-drag runs only on the first drag command of a press.
                Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
                // A drag taken by another object than the press ends the press there and then.
                if (press != null && press != drag)
                {
                    Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                    press = null;
                }
            }
            // Every drag command calls the drag handlers once with the new position.
            Execute<IDragHandler>(drag, h => h.OnDrag(data));
            return null;
        }

        static string Up(GameObject target, Vector2 point)
        {
            if (!pressing)
            {
                return "no press to release (pointer down first)";
            }
            // Hit-testing uses the press's camera, as the pointer keeps the camera it was pressed
            // with.
            var miss = Miss(target, point, data.pressEventCamera);
            // over is null when the release misses the typed object.
            var over = miss == null ? target : null;
            data.position = point;
            data.pointerEnter = over;
            if (press != null)
            {
                Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                // A click needs no drag and a release over an object whose nearest click handler
                // is the pressed one: down on button A and up on A clicks, up on B does not.
                if (!dragging && over != null && Handler<IPointerClickHandler>(over) == press)
                {
                    Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
                }
            }
            if (dragging && drag != null)
            {
                // End-drag goes to the drag object wherever the pointer is released.
                Execute<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            }
            EndPress();
            // A release off the object still sends up and end-drag; the note only tells where it
            // landed.
            return miss != null ? "released off " + Path(target) + " (" + miss + ")" : null;
        }

        static string Enter(GameObject target, Vector2 point)
        {
            var camera = EventCamera(target);
            var miss = Miss(target, point, camera);
            if (miss != null)
            {
                return "nothing was hit at " + Where(point) + ": " + Path(target) + " " + miss;
            }
            var eventData = HoverData(point, camera);
            // With nothing hovered, common is null, so the enter below reaches every ancestor up
            // to the root.
            var common = hovered != null ? CommonAncestor(hovered.transform, target.transform) : null;
            if (hovered != null && hovered != target)
            {
                // Leaving the old object: it and its parents up to the one both share.
                eventData.pointerEnter = hovered;
                // Exits stop below the shared ancestor: moving from Canvas/A/X to Canvas/A/Y exits
                // X and enters Y, and A and Canvas get neither.
                for (var t = hovered.transform; t != null && t != common; t = t.parent)
                {
                    Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(eventData));
                }
            }
            // Entering the object already hovered sends nothing.
            if (hovered != target)
            {
                eventData.pointerEnter = target;
                for (var t = target.transform; t != null && t != common; t = t.parent)
                {
                    Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(eventData));
                }
                hovered = target;
            }
            return null;
        }

        static string Exit(GameObject target, Vector2 point)
        {
            // The pointer leaves the object and its parents for empty space.
            var eventData = HoverData(point, EventCamera(target));
            eventData.pointerEnter = target;
            // Every ancestor gets the exit, whether or not the object was the one hovered.
            for (var t = target.transform; t != null; t = t.parent)
            {
                Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(eventData));
            }
            // Cleared so the next enter goes to the whole chain again.
            hovered = null;
            return null;
        }

        static PointerEventData HoverData(Vector2 point, Camera camera)
        {
            return new PointerEventData
            {
                position = point,
                button = PointerEventData.InputButton.Left,
                pressEventCamera = pressing ? data.pressEventCamera : camera,
            };
        }

        static void EndPress()
        {
            // Called by Down, Up and Reset so no press data outlives its press.
            data = null;
            pressing = false;
            dragging = false;
            press = null;
            drag = null;
        }

        static Transform CommonAncestor(Transform a, Transform b)
        {
            for (var t = a; t != null; t = t.parent)
            {
                // The first of a and its parents that is b or holds b; null when they share no
                // root.
                if (b == t || b.IsChildOf(t))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Why a raycast at the point would not hit the object, or null when it would: an inactive
        /// object or canvas is not hit; a Graphic is hit only when enabled, a raycast target, under
        /// the point and inside every enabled Mask above it. An object with no Graphic is taken as
        /// hit (the host's shortcut).
        /// </summary>
        static string Miss(GameObject target, Vector2 point, Camera camera)
        {
            // An inactive object, or one under an inactive parent, is never hit.
            if (!target.activeInHierarchy)
            {
                return "is not active";
            }
            // Any disabled canvas at or above the object blocks it, not just the nearest.
            for (var t = target.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                {
                    return "is on a disabled canvas";
                }
            }
            var graphic = target.GetComponent<Graphic>();
            if (graphic == null)
            {
                // Objects with no Graphic are taken as hit.
                return null;
            }
            if (!graphic.enabled)
            {
                return "has its " + graphic.GetType().Name + " disabled";
            }
            if (!graphic.raycastTarget)
            {
                return "has raycastTarget off";
            }
            // camera is null for an overlay canvas, where screen points are compared directly.
            if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, point, camera))
            {
                // On an overlay canvas world units are screen pixels: the rect's screen area is told.
                return "is not under the point" + (camera == null ? " (it covers " + ScreenRect(graphic.rectTransform) + ")" : "");
            }
            // Each enabled Mask at or above the object must hold the point; the first that does
            // not is named.
            for (var t = target.transform; t != null; t = t.parent)
            {
                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.isActiveAndEnabled && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, point, camera))
                {
                    return "is masked there by " + Path(t.gameObject);
                }
            }
            return null;
        }

        /// <summary>The camera of the canvas the object is drawn by: null for an overlay canvas.</summary>
        static Camera EventCamera(GameObject target)
        {
            Canvas root = null;
            // The loop keeps the outermost canvas, so a nested canvas uses its root canvas's mode
            // and camera.
            for (var t = target.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    root = canvas;
                }
            }
            // With no canvas or an overlay canvas there is no camera, and null stands for screen
            // space.
            if (root == null || root.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }
            return root.worldCamera;
        }

        /// <summary>The nearest object at or above go with an enabled handler of T.</summary>
        static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                // The first object up the chain with any enabled T wins, even if a parent has more
                // handlers.
                if (t.gameObject.GetComponents<T>().Any(Enabled))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            // Calls every enabled T on the nearest such object only, and returns that object or
            // null, which Down stores as the press.
            var handler = Handler<T>(go);
            if (handler != null)
            {
                Execute(handler, call);
            }
            return handler;
        }

        /// <summary>Calls every enabled handler of T on go; an exception is logged and the rest go on.</summary>
        static void Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            // A null object is skipped, so callers can pass press or drag while it is empty.
            if (go == null)
            {
                return;
            }
            foreach (var handler in go.GetComponents<T>())
            {
                if (!Enabled(handler))
                {
                    continue;
                }
                // Each handler has its own try, so one throwing handler neither stops the others
                // nor aborts the command.
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static bool Enabled<T>(T handler)
        {
            // A Behaviour must be active and enabled; another Component only needs an active
            // object; anything else counts as disabled.
            return handler is Behaviour behaviour ? behaviour.isActiveAndEnabled : handler is Component component && component.gameObject.activeInHierarchy;
        }

        static string ScreenRect(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // Min and max over the four corners give the screen box, the bounding box when the
            // rect is rotated.
            float xMin = corners.Min(c => c.x);
            float xMax = corners.Max(c => c.x);
            float yMin = corners.Min(c => c.y);
            float yMax = corners.Max(c => c.y);
            return "x " + F(xMin) + ".." + F(xMax) + ", y " + F(yMin) + ".." + F(yMax);
        }

        static string Where(Vector2 point) => "(" + F(point.x) + ", " + F(point.y) + ")";

        /// <summary>
        /// One decimal at most: 12.34 prints "12.3" and 5 prints "5".
        /// </summary>
        static string F(float value) => value.ToString("0.#", CultureInfo.InvariantCulture);

        /// <summary>
        /// Same slash path that Commands prints and Find accepts, so a note's path can be typed
        /// back.
        /// </summary>
        static string Path(GameObject go) => Commands.Describe(go);
    }
}
