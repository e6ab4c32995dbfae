// Stand-in for the keyboard, the mouse and the screen: the typed commands of the start program.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Commands
    {
        static int Frames(string seconds) => (int)Math.Round(float.Parse(seconds, CultureInfo.InvariantCulture) / Engine.Step);

        /// <summary>Runs one typed command: wait, press, hold, axis, click, choose, slide or screen.</summary>
        public static void Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            Console.WriteLine("> " + line.Trim());
            string rest = string.Join(" ", words.Skip(1).Take(words.Length - 2));
            string last = words.Last();
            try
            {
                switch (words[0])
                {
                    case "wait": Engine.RunFrames(Frames(words[1])); break;
                    case "press": Input.Hold(Key(words[1]), 1); Engine.RunFrames(1); break;
                    case "hold": Input.Hold(Key(words[1]), Frames(words[2])); Engine.RunFrames(Frames(words[2])); break;
                    case "axis": Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture)); break;
                    case "click":
                        var button = Find<Button>(string.Join(" ", words.Skip(1)));
                        if (button == null) Console.WriteLine("no active button named " + string.Join(" ", words.Skip(1)));
                        else if (!button.interactable) Console.WriteLine("button " + button.name + " is not interactable");
                        else Engine.OnMain(button.onClick.Invoke);
                        break;
                    case "choose":
                        var dropdown = Find<TMPro.TMP_Dropdown>(rest);
                        if (dropdown == null) Console.WriteLine("no active dropdown named " + rest);
                        else Engine.OnMain(() => dropdown.value = int.Parse(last));
                        break;
                    case "slide":
                        var slider = Find<Slider>(rest);
                        if (slider == null) Console.WriteLine("no active slider named " + rest);
                        else Engine.OnMain(() => slider.value = float.Parse(last, CultureInfo.InvariantCulture));
                        break;
                    case "screen": Console.Write(Screen()); break;
                    default: Console.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("bad command: " + line.Trim() + " (" + e.Message + ")");
            }
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        static T Find<T>(string name) where T : Component =>
            Engine.LiveComponents(typeof(T)).Cast<T>().FirstOrDefault(c => c.name == name);

        /// <summary>What is shown: the scene, then every active object with its tag, position, components, and rotation and scale when not the default.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            Scene s = SceneManager.GetActiveScene();
            sb.AppendLine($"scene {s.buildIndex} {s.name}");
            foreach (var root in Engine.LiveObjects().Where(g => g.transform.parent == null && g.activeSelf))
                Print(root.transform, 0, sb);
            return sb.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            var parts = t.gameObject.components.Where(c => !c.destroyed).Select(c => c.Describe()).Where(d => d != null);
            sb.Append(new string(' ', depth * 2)).Append(t.name).Append(" [").Append(t.gameObject.tag).Append("] ").Append(t.position);
            foreach (var p in parts) sb.Append(" | ").Append(p);
            if (t.rotation != Quaternion.identity) sb.Append(" | rotation ").Append(t.rotation.eulerAngles);
            if (t.localScale != Vector3.one) sb.Append(" | scale ").Append(t.localScale);
            sb.AppendLine();
            foreach (Transform c in t) if (c.gameObject.activeSelf) Print(c, depth + 1, sb);
        }
    }
}
