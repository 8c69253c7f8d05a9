// Stand-in for the engine's services: time, input, resources, player preferences, quality,
// cursor, application, log and the attributes the scripts carry. State is set by the Host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Escape
    }

    /// <summary>What the host holds this frame: axes by name, and buttons, keys and mouse buttons (Mouse0) by name.</summary>
    public static class Input
    {
        public static Vector3 mousePosition => Host.mousePosition;

        public static float GetAxis(string axisName) => Host.axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static bool GetButton(string buttonName) => Host.held.Contains(buttonName);

        /// <summary>True on the first frame of a press only.</summary>
        public static bool GetButtonDown(string buttonName) => Host.held.Contains(buttonName) && !Host._heldBefore.Contains(buttonName);

        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());

        public static bool GetMouseButton(int button) => GetButton("Mouse" + button);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Host.Load(path) as T;

        public static Object Load(string path) => Host.Load(path);
    }

    /// <summary>Kept in memory; Save writes them to a file that the next run reads.</summary>
    public static class PlayerPrefs
    {
        private static readonly string _path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, float> _values;

        private static Dictionary<string, float> Values => _values ??= File.Exists(_path)
            ? File.ReadAllLines(_path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture))
            : new Dictionary<string, float>();

        public static float GetFloat(string key) => Values.TryGetValue(key, out float value) ? value : 0f;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save() => File.WriteAllLines(_path, Values.Select(p => p.Key + "\t" + p.Value.ToString("R", CultureInfo.InvariantCulture)));

        internal static void Reset() => _values = null;
    }

    public static class QualitySettings
    {
        /// <summary>The level the host sets from the player's settings.</summary>
        public static int GetQualityLevel() => Host.qualityLevel;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>Ends the host's run.</summary>
        public static void Quit() => Host.quit = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
