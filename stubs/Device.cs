// Stand-in for the Unity engine's view of the device (UnityEngine): time, the application, a phone's
// screen, touch input, randomness, the console log, the JNI switch, PlayerPrefs kept in a text file,
// Resources read from the game's data files, audio and animation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate = -1;

        /// <summary>Not reachable while the setting NO_INTERNET is set.</summary>
        public static NetworkReachability internetReachability
        {
            get { return string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NO_INTERNET")) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public enum ScreenOrientation { Portrait, AutoRotation }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    /// <summary>A phone's display, 1440 x 2560.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1440;
        public static int height { get; private set; } = 2560;
        public static Resolution[] resolutions { get { return new[] { new Resolution { width = 720, height = 1280, refreshRate = 60 }, new Resolution { width = 1440, height = 2560, refreshRate = 60 } }; } }
        public static ScreenOrientation orientation;
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
        public static int sleepTimeout;

        public static void SetResolution(int newWidth, int newHeight, bool fullscreen, int preferredRefreshRate)
        {
            width = newWidth;
            height = newHeight;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color operator -(Color x, Color y)
        {
            return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        }
    }

    public static class Input
    {
        internal static bool tapped;

        /// <summary>True in the frame in which the host reported a tap.</summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && tapped;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class AndroidJNIHelper
    {
        public static bool debug;
    }

    /// <summary>
    /// Typed values kept in memory; Save writes them to the file named by the setting PLAYER_PREFS
    /// (default: playerprefs.txt in the system temp folder), one "type key = value" a line, and the
    /// next start reads them back.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> prefs;

        private static string File
        {
            get { return Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? Path.Combine(Path.GetTempPath(), "playerprefs.txt"); }
        }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!System.IO.File.Exists(File)) return prefs;
                foreach (string line in System.IO.File.ReadAllLines(File))
                {
                    int space = line.IndexOf(' '), equals = line.IndexOf(" = ", StringComparison.Ordinal);
                    if (space < 0 || equals < space) continue;
                    string type = line.Substring(0, space), key = line.Substring(space + 1, equals - space - 1), value = line.Substring(equals + 3);
                    if (type == "int") prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                    else if (type == "float") prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
                    else prefs[key] = value;
                }
                return prefs;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetInt(string key, int value) { Prefs[key] = value; }

        public static void SetFloat(string key, float value) { Prefs[key] = value; }

        public static void SetString(string key, string value) { Prefs[key] = value; }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

        public static void DeleteKey(string key) { Prefs.Remove(key); }

        public static void DeleteAll() { Prefs.Clear(); }

        public static void Save()
        {
            System.IO.File.WriteAllLines(File, Prefs.Select(p => (p.Value is int ? "int " : p.Value is float ? "float " : "string ") + p.Key + " = " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    /// <summary>Reads the game's data files, copied beside the program under Resources/.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : TextAsset
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return System.IO.File.Exists(file) ? (T)new TextAsset(System.IO.File.ReadAllText(file)) : null;
        }
    }

    public class AudioSource : Component
    {
        public float volume = 1f;

        public void Play()
        {
            Console.WriteLine("[audio] " + name + " plays at volume " + volume);
        }
    }

    public class Animator : Component
    {
        public void StopPlayback()
        {
            Console.WriteLine("[animator] " + name + " stops playback");
        }
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
        internal string sceneName;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// A scene loads over a few frames up to 0.9 and waits there until its activation is allowed;
    /// then sceneLoaded is raised, on which the host builds the scene's objects.
    /// </summary>
    public static class SceneManager
    {
        public static event Action<Scene> sceneLoaded;
        private static AsyncOperation loading;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            loading = new AsyncOperation { sceneName = sceneName };
            return loading;
        }

        internal static void Update()
        {
            if (loading == null) return;
            if (loading.progress < 0.9f)
            {
                loading.progress = Math.Min(0.9f, loading.progress + 0.15f);
            }
            else if (loading.allowSceneActivation)
            {
                AsyncOperation done = loading;
                loading = null;
                done.progress = 1f;
                Debug.Log("Scene " + done.sceneName + " activated");
                if (sceneLoaded != null) sceneLoaded(new Scene { name = done.sceneName });
            }
        }

        internal static void Reset()
        {
            loading = null;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public float fillAmount;
        private Color current = new Color(1, 1, 1, 1);

        /// <summary>The renderer shows the image while its alpha is above zero.</summary>
        public Color color
        {
            get { return current; }
            set
            {
                if (current.a > 0 != value.a > 0) Engine.Render(name, value.a > 0);
                current = value;
            }
        }
    }

    public class Text : Component
    {
        public string text = string.Empty;
    }
}
