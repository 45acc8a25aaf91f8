// Stand-in for the Unity engine: the device (input, time, screen), the application, prefs and resources,
// as state in memory that the example or a test sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        // Held, pressed this frame, released this frame: of each key, button and mouse button ("mouse 0") by name.
        private static readonly Dictionary<string, bool[]> keys_ = new Dictionary<string, bool[]>();
        private static readonly Dictionary<string, float> axes_ = new Dictionary<string, float>();

        public static void SetKey(string name, bool held, bool down, bool up)
        {
            keys_[name] = new bool[] { held, down, up };
        }

        public static void SetAxis(string name, float value)
        {
            axes_[name] = value;
        }

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static bool anyKey { get { return keys_.Values.Any(state => state[0]); } }
        public static bool anyKeyDown { get { return keys_.Values.Any(state => state[1]); } }

        public static bool GetKey(string name) { return State(name, 0); }
        public static bool GetKeyDown(string name) { return State(name, 1); }
        public static bool GetKeyUp(string name) { return State(name, 2); }
        public static bool GetButton(string buttonName) { return State(buttonName, 0); }
        public static bool GetButtonDown(string buttonName) { return State(buttonName, 1); }
        public static bool GetButtonUp(string buttonName) { return State(buttonName, 2); }
        public static bool GetMouseButton(int button) { return State("mouse " + button, 0); }
        public static bool GetMouseButtonDown(int button) { return State("mouse " + button, 1); }
        public static bool GetMouseButtonUp(int button) { return State("mouse " + button, 2); }

        /// <summary>
        /// An axis that was never set reads 0 in this stub, whereas Unity throws an
        /// ArgumentException for an axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            axes_.TryGetValue(axisName, out value);
            return value;
        }

        /// <summary>
        /// A name that was never set reads false here, whereas Unity throws an ArgumentException
        /// for an unknown key or button name.
        /// </summary>
        private static bool State(string name, int n)
        {
            bool[] state;
            return keys_.TryGetValue(name, out state) && state[n];
        }
    }

    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
        public static int frameCount { get; set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        /// <summary>
        /// The fullscreen argument is ignored in this stub.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static string loadedLevelName { get; private set; }

        /// <summary>
        /// This stub only raises quitting, and the process keeps running, unlike a Unity player,
        /// which closes.
        /// </summary>
        public static void Quit()
        {
            if (quitting != null) { quitting(); }
        }

        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
        }

        /// <summary>
        /// Unity returns an AsyncOperation and loads over later frames, but here the name is set at
        /// once and nothing is returned.
        /// </summary>
        public static void LoadLevelAsync(string name)
        {
            loadedLevelName = name;
        }
    }

    // Kept in memory: Save has nothing to write.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values_ = new Dictionary<string, object>();

        public static void SetString(string key, string value) { values_[key] = value; }
        public static void SetInt(string key, int value) { values_[key] = value; }
        public static void SetFloat(string key, float value) { values_[key] = value; }
        public static void Save() { }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return values_.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets_ = new Dictionary<string, Object>();

        // Registers the asset that Load gives at the path.
        public static void Add(string path, Object asset)
        {
            assets_[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            assets_.TryGetValue(path, out asset);
            return asset as T;
        }

        // Only the registered assets are held, and each may be loaded again: none is unused.
        public static void UnloadUnusedAssets()
        {
        }
    }
}
