// Stand-in for Unity's MonoBehaviour and the small static services the scripts call (Debug, Input,
// Application, Cursor, Resources). Input is fed by the typed commands of the start program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        /// <summary>A script that is its class's static Instance (a scene's manager) shows its public number fields, as the Inspector does;
        /// any other game script its own int fields, private ones too (such as an HP count), as the Inspector's debug mode does.</summary>
        internal override string Describe()
        {
            var type = GetType();
            bool manager = type.GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) == (object)this;
            var numbers = (manager ? type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(int) || f.FieldType == typeof(float))
                : type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(int) && !f.Name.StartsWith("<") && type.Assembly != typeof(MonoBehaviour).Assembly))
                .Select(f => f.Name + "=" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}", f.GetValue(this))).ToList();
            return numbers.Count == 0 ? null : type.Name + " " + string.Join(" ", numbers);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public enum CursorLockMode { None }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Application
    {
        public static void Quit() => Engine.QuitRequested = true;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, Mouse0, Mouse1,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> holdFrames = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool anyKeyDown => down.Count > 0;
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;

        /// <summary>Typed command: KEY goes down now and stays held for the given number of frames.</summary>
        internal static void Hold(KeyCode key, int frames)
        {
            down.Add(key);
            held.Add(key);
            holdFrames[key] = Math.Max(1, frames);
        }

        internal static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            down.Clear();
            foreach (var k in holdFrames.Keys.ToList())
                if (--holdFrames[k] <= 0) { holdFrames.Remove(k); held.Remove(k); }
        }

        internal static void Reset() { held.Clear(); down.Clear(); holdFrames.Clear(); axes.Clear(); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        /// <summary>Stand-in only: the start program registers what Unity would find under a Resources folder.</summary>
        public static void Add(string path, Object asset) => registry[path] = asset;

        public static T Load<T>(string path) where T : Object => registry.TryGetValue(path, out var o) ? o as T : null;
    }
}
