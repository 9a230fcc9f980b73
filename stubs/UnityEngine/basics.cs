// Stand-in for Unity's engine: not Unity's code. Values, time, input, settings and the log,
// only as far as the game's scripts use them (shared/engine.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f) { a = c.a / 255f };
        }
    }

    public static class Mathf
    {
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            // Throws when minInclusive is greater than maxExclusive, while Unity's Random.Range
            // accepts either order; equal bounds return minInclusive in both.
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Time
    {
        /// <summary>
        /// A writable field that engine.frame sets to the wall-clock time since the previous frame;
        /// in Unity it is a read-only property of scaled game time.
        /// </summary>
        public static float deltaTime;
    }

    // The mouse: what the player's drag sets; otherwise no button is down.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool down, held;

        /// <summary>
        /// Only button 0 can ever report a press here, so any other button index always gives
        /// false, unlike Unity, which reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Always reports a local network connection, while Unity reports the device's actual
        /// state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
    }

    // Unity's player log: appended to, never printed.
    public static class Debug
    {
        public static string path = "Player.log";

        public static void Log(object message)
        {
            File.AppendAllText(path, message + "\n");
        }
    }

    // Strings kept by key; Save() writes them to a file that the next run reads.
    public static class PlayerPrefs
    {
        static string path = "PlayerPrefs.txt";
        static Dictionary<string, string> data;

        static Dictionary<string, string> prefs
        {
            get
            {
                return data ??= File.Exists(path)
                    ? File.ReadAllLines(path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
                    : new Dictionary<string, string>();
            }
        }

        public static void use(string file)
        {
            path = file;
            data = null;
        }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static string GetString(string key) { return prefs.TryGetValue(key, out string v) ? v : string.Empty; }
        public static void SetString(string key, string value) { prefs[key] = value; }

        public static void Save()
        {
            File.WriteAllLines(path, prefs.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public class Sprite : Object { }
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1f;

        public float alpha { get { return _alpha; } set { _alpha = Math.Clamp(value, 0f, 1f); } }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToList()) a();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
    }

    public class Slider : Selectable
    {
        float _min, _max = 1f, _value;

        public float minValue { get { return _min; } set { _min = value; this.value = _value; } }
        public float maxValue { get { return _max; } set { _max = value; this.value = _value; } }
        public float value { get { return _value; } set { _value = Math.Clamp(value, _min, Math.Max(_min, _max)); } }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            engine.load(sceneName);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public GameObject currentSelectedGameObject;
    }
}
