// Host: a user's typed input, one command a line, and the screen as text.
// screen [path] | click path | rclick path | hover path | type path text | key K... | scroll amount
// | wait seconds | pick file | cancel | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Turns one typed line into one simulated user action, then lets game time run. Screen returns
    /// the scene as indented text, and Resolve finds objects again from that same text. Under a
    /// parent, the "#N" suffix that Screen prints is counted over the same list of siblings that
    /// Resolve searches, hidden ones included, so a printed suffix always points back to the object
    /// it was printed for.
    /// </summary>
    internal static class Commands
    {
        // Time a user takes between two actions.
        private const float ActionTime = 0.1f;

        /// <summary>
        /// Every reply and every error message goes to this writer. It is public, so a caller can
        /// swap it for another TextWriter to capture the output.
        /// </summary>
        public static TextWriter Out = Console.Out;

        // Runs one command; false when the game has ended.
        public static bool Execute(string line)
        {
            // Blank lines and lines starting with "#" do nothing and return without advancing game
            // time, so a script can hold comments and spacing.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            // The first space splits the command word from its argument. For example, "click
            // Canvas/Main/Play" gives command "click" and rest "Canvas/Main/Play", and "quit"
            // gives rest "".
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Bad input from the user is printed and the session goes on: a path that doesn't
            // resolve, a field that isn't an input, an unknown key name from Enum.Parse, or an
            // unparsable number from float.Parse. In those cases the trailing ActionTime is
            // skipped. Any other exception is not caught here.
            try
            {
                switch (command)
                {
                    case "screen":
                        // Reading the screen returns before the time step at the end, so looking
                        // at the game never moves it forward.
                        Out.Write(Screen(rest));
                        return true;
                    case "click":
                        Click(rest);
                        break;
                    case "rclick":
                        Press3D(rest, KeyCode.Mouse1);
                        break;
                    case "hover":
                        // Only moves the simulated pointer. The game sees the hover during the
                        // ActionTime run at the end.
                        Input.pointer = Resolve(rest);
                        break;
                    case "type":
                        // Only the first space splits the path from the text, so the text may hold
                        // spaces. "Canvas/Private/JoinCode AB 12" types "AB 12". With no space at
                        // all, the text is "" and the field is cleared.
                        int split = rest.IndexOf(' ');
                        Type(split < 0 ? rest : rest.Substring(0, split), split < 0 ? "" : rest.Substring(split + 1));
                        break;
                    case "key":
                        // Key names are matched to KeyCode without regard to case, so "escape"
                        // becomes KeyCode.Escape. All names on the line are passed in one Press
                        // call.
                        Input.Press(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)));
                        // One frame runs right after the press, before the shared ActionTime
                        // below.
                        Engine.Step();
                        break;
                    case "scroll":
                        Input.Scroll(float.Parse(rest, CultureInfo.InvariantCulture));
                        Engine.Step();
                        break;
                    case "wait":
                        // Waiting runs the given number of seconds and returns at once, so no
                        // extra ActionTime is added on top.
                        Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                        return !Engine.quitRequested;
                    case "pick":
                    case "cancel":
                        if (!FileBrowser.IsOpen)
                        {
                            Out.WriteLine("No file dialog is open.");
                            return true;
                        }
                        // "pick" makes the argument absolute against the host process's working
                        // directory. An empty argument makes Path.GetFullPath throw an
                        // ArgumentException, which is reported above. "cancel" answers the dialog
                        // with null.
                        FileBrowser.Answer(command == "pick" ? Path.GetFullPath(rest) : null);
                        break;
                    case "quit":
                        // Returns before any time runs. Main's read loop stops on false.
                        return false;
                    default:
                        Out.WriteLine("Unknown command: " + command);
                        return true;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is KeyNotFoundException)
            {
                Out.WriteLine(e.Message);
                return true;
            }
            // Each action that reaches this point is followed by ActionTime (0.1 s) of game time.
            // The result is false if the game asked to quit during that time.
            Engine.Run(ActionTime);
            return !Engine.quitRequested;
        }

        /// <summary>
        /// Click invokes a Button's onClick directly, but only while the button is interactable,
        /// enabled and active in the hierarchy. When the object has no Button, the click becomes a
        /// left-mouse press on it as a 3D object. A button that can't be clicked gets a message
        /// rather than an exception, so time still advances.
        /// </summary>
        private static void Click(string path)
        {
            GameObject target = Resolve(path);
            Button button = target.GetComponent<Button>();
            if (button == null)
            {
                Press3D(path, KeyCode.Mouse0);
                return;
            }
            if (!button.interactable || !button.enabled || !target.activeInHierarchy)
            {
                Out.WriteLine(path + " can't be clicked now.");
                return;
            }
            button.onClick.Invoke();
        }

        // Points the mouse at a 3D object for a frame, then presses the button.
        private static void Press3D(string path, KeyCode mouseButton)
        {
            // The pointer is set and a frame runs first, so the object is already hovered when the
            // press arrives in the next frame.
            Input.pointer = Resolve(path);
            Engine.Step();
            Input.Press(new[] { mouseButton });
            Engine.Step();
        }

        /// <summary>
        /// Sets the text and then fires onEndEdit with it, which runs listeners the way the end of
        /// editing would. For example, it triggers ChangeFOV in the Map Builder. A missing, locked
        /// or hidden field throws an ArgumentException, which Execute reports.
        /// </summary>
        private static void Type(string path, string text)
        {
            TMP_InputField input = Resolve(path).GetComponent<TMP_InputField>();
            if (input == null || !input.interactable || !input.gameObject.activeInHierarchy)
            {
                throw new ArgumentException(path + " is not an input field that takes text now.");
            }
            input.text = text;
            input.onEndEdit.Invoke(input.text);
        }

        // A path of object names from a root, "Name#N" picks the N-th sibling of that name.
        public static GameObject Resolve(string path)
        {
            // The search starts at the scene roots, and each '/' segment narrows it to the
            // children of the object the previous segment matched.
            IEnumerable<Transform> level = Engine.roots.Select(r => r.transform);
            Transform current = null;
            foreach (string part in path.Split('/'))
            {
                string name = part;
                int index = -1;
                int hash = part.LastIndexOf('#');
                // The '#' must come after at least one character, so "#x" is taken as a plain
                // name. "Back#1" means name "Back", index 1: the second sibling of that name,
                // active or not. A suffix that isn't a number still leaves index at 0 from
                // TryParse, so "A#b" is matched as the whole name "A#b" and its first match is
                // taken.
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out index))
                {
                    name = part.Substring(0, hash);
                }
                List<Transform> named = level.Where(t => t.gameObject.name == name).ToList();
                // Without an index, the first active match wins over earlier inactive ones of the
                // same name. A Back button in a shown panel is found even when a hidden panel
                // holds one too.
                current = index >= 0 ? named.ElementAtOrDefault(index) : (named.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? named.FirstOrDefault());
                if (current == null)
                {
                    throw new ArgumentException("No object at " + path);
                }
                level = current.children;
            }
            return current.gameObject;
        }

        /// <summary>
        /// With a path, only that object's subtree is printed, with no indent and no sibling
        /// suffix. Without a path, Screen prints a header, every root, and then the GUI labels,
        /// mixer values, last Discord activity and file-dialog state.
        /// </summary>
        public static string Screen(string path = "")
        {
            StringBuilder sb = new StringBuilder();
            if (path.Length > 0)
            {
                Print(Resolve(path).transform, "", "", sb);
            }
            else
            {
                sb.AppendLine("== " + Engine.activeScene + " (t=" + Engine.time.ToString("0.00", CultureInfo.InvariantCulture) + "s)");
                PrintLevel(Engine.roots.Select(r => r.transform).ToList(), "", sb);
                foreach (string label in Engine.guiLabels)
                {
                    sb.AppendLine("[gui] " + label.Trim());
                }
                foreach (KeyValuePair<string, float> value in Scenes.menuMixer.values)
                {
                    sb.AppendLine("[mixer] " + value.Key + " " + value.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
                if (global::Discord.ActivityManager.last.HasValue)
                {
                    global::Discord.Activity activity = global::Discord.ActivityManager.last.Value;
                    sb.AppendLine("[discord] " + activity.Details + " | " + activity.State + " | " + activity.Assets.LargeImage);
                }
                if (FileBrowser.IsOpen)
                {
                    sb.AppendLine("[file dialog open: pick file | cancel]");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The "#i" suffix is added only when names repeat among these siblings. Two MapSave copies
        /// under one Content print as "MapSave#0" and "MapSave#1". The index counts inactive
        /// siblings too, matching Resolve.
        /// </summary>
        private static void PrintLevel(List<Transform> level, string indent, StringBuilder sb)
        {
            foreach (Transform t in level)
            {
                List<Transform> same = level.Where(o => o.gameObject.name == t.gameObject.name).ToList();
                Print(t, indent, same.Count > 1 ? "#" + same.IndexOf(t) : "", sb);
            }
        }

        private static void Print(Transform t, string indent, string suffix, StringBuilder sb)
        {
            // A self-inactive object is skipped together with its whole subtree, so hidden panels
            // and their buttons don't appear.
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            // Each object becomes one line: indent, name, suffix, and the tags from Describe.
            sb.Append(indent).Append(t.gameObject.name).Append(suffix).Append(Describe(t.gameObject)).AppendLine();
            PrintLevel(t.children.ToList(), indent + "  ", sb);
        }

        /// <summary>
        /// Each component adds a tag when its type matches one of the cases below. Components that
        /// match no case add nothing.
        /// </summary>
        private static string Describe(GameObject go)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_InputField input:
                        sb.Append(" [input '").Append(input.text).Append('\'').Append(input.interactable ? "" : ", locked").Append(']');
                        break;
                    case TMP_Text text:
                        // Newlines are escaped so that multi-line text stays on the object's
                        // single line.
                        sb.Append(" '").Append(text.text.Replace("\n", "\\n")).Append('\'');
                        break;
                    case Button button:
                        sb.Append(button.interactable && button.enabled ? " [button]" : " [button, disabled]");
                        break;
                    case Slider slider:
                        sb.Append(" [slider ").Append(slider.value.ToString("0.###", CultureInfo.InvariantCulture)).Append(']');
                        break;
                    case Image image:
                        // White tints are left out, so only coloured images, such as the active
                        // guide tab, show a colour.
                        if (!IsWhite(image.color))
                        {
                            sb.Append(" [colour ").Append(ColorText(image.color)).Append(']');
                        }
                        if (image.sprite != null)
                        {
                            sb.Append(" [sprite ").Append(image.sprite.name).Append(']');
                        }
                        break;
                    case Renderer renderer:
                        if (!IsWhite(renderer.material.color))
                        {
                            sb.Append(" [colour ").Append(ColorText(renderer.material.color)).Append(']');
                        }
                        break;
                    case Animator animator:
                        if (animator.currentState != null)
                        {
                            sb.Append(" [animation ").Append(animator.currentState).Append(']');
                        }
                        break;
                    case Camera camera:
                        if (camera.enabled)
                        {
                            sb.Append(" [camera fov ").Append(camera.fieldOfView.ToString(CultureInfo.InvariantCulture))
                                .Append(" at ").Append(go.transform.position).Append(" rot ").Append(go.transform.eulerAngles).Append(']');
                        }
                        break;
                    case Volume volume:
                        Vignette vignette;
                        // A vignette is reported only when the volume's profile contains one.
                        if (volume.profile.TryGet(out vignette))
                        {
                            sb.Append(" [vignette ").Append(vignette.intensity.value.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
                        }
                        break;
                    case Hexagon hex:
                        // A hexagon prints its coordinates and type. Owner, towers, shield and
                        // ATTACKABLE appear only when they are set.
                        sb.Append(" [hex ").Append(hex.Coordinates.x).Append(',').Append(hex.Coordinates.y).Append(' ').Append(hex.HexType);
                        sb.Append(hex.Owner != null ? " owner " + hex.Owner.name : "").Append(hex.Towers > 0 ? " towers " + hex.Towers : "");
                        sb.Append(hex.Shield ? " shield" : "").Append(hex.Attackable ? " ATTACKABLE" : "").Append(']');
                        break;
                    case BuilderHexagon builder:
                        sb.Append(" [").Append(builder.state).Append(' ').Append(builder.coordinates.x).Append(',').Append(builder.coordinates.y).Append(']');
                        break;
                    case Field field:
                        sb.Append(field.Attackable ? " [field ATTACKABLE]" : " [field]");
                        break;
                    case NetworkPlayer player:
                        sb.Append(" [player '").Append(player.Name).Append("' ").Append(go.tag).Append(" score ").Append(player.Score)
                            .Append(player.GetComponent<ObjectSelectorController>().enabled ? " SELECTING" : "").Append(']');
                        break;
                }
            }
            return sb.ToString();
        }

        private static bool IsWhite(Color c)
        {
            // Alpha is ignored, and each RGB channel only has to exceed 0.999.
            return c.r > 0.999f && c.g > 0.999f && c.b > 0.999f;
        }

        private static string ColorText(Color c)
        {
            // For example, Color(0.55, 0.8, 1) prints as "0.55,0.80,1.00".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00}", c.r, c.g, c.b);
        }
    }
}
