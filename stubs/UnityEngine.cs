// Stand-in for the Unity engine, which is not on these machines and is not rebuilt. It holds only
// the members that the game's code and its host call, and a small player loop (Engine) that plays
// the scene on simulated time: nothing is drawn or heard, and missing art and sound are blank
// placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Advertisements
{
}

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.AwakeActive();
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Engine.AwakeActive();
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public void StartCoroutine(string methodName)
        {
            StartCoroutine(methodName, null);
        }

        // The method is found by name and runs at once up to its first yield.
        public void StartCoroutine(string methodName, object value)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object[] arguments = method.GetParameters().Length == 0 ? null : new[] { value };
            Coroutine coroutine = new Coroutine { name = methodName, routine = (IEnumerator)method.Invoke(this, arguments) };
            coroutines.Add(coroutine);
            Engine.Step(this, coroutine);
        }

        public void StopCoroutine(string methodName)
        {
            coroutines.RemoveAll(c => c.name == methodName);
        }
    }

    public class Coroutine
    {
        internal string name;
        internal IEnumerator routine;
        internal double resumeAt;
        internal int frame;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;
    }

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
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.time; } }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // An orthographic camera at the origin: a screen's height spans twice orthographicSize.
    public class Camera : Behaviour
    {
        /// <summary>
        /// Here this is one fixed Camera with no GameObject, and it is never null; Unity returns
        /// the enabled camera tagged MainCamera, or null if there is none.
        /// </summary>
        public static Camera main = new Camera();
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float orthographicSize = 5f;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            float unit = orthographicSize * 2f / Screen.height;
            return new Vector3((point.x - Screen.width / 2f) * unit, (point.y - Screen.height / 2f) * unit, point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            float unit = orthographicSize * 2f / Screen.height;
            return new Vector3(point.x / unit + Screen.width / 2f, point.y / unit + Screen.height / 2f, point.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 800 by 480 here, whereas Unity reports the real window size.
        /// </summary>
        public static int width = 800;
        public static int height = 480;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public static class Input
    {
        internal static bool mouseDown;
        internal static KeyCode keyDown;
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == keyDown;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Collider2D>()).FirstOrDefault(c => c != null && c.enabled
                && Math.Abs(point.x - c.transform.position.x) <= c.size.x / 2 && Math.Abs(point.y - c.transform.position.y) <= c.size.y / 2);
        }
    }

    public class Sprite : Object
    {
        public Bounds bounds = new Bounds { size = new Vector3(1f, 1f, 0f) };
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Bounds bounds { get { return sprite.bounds; } }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub; Unity's Animator sets the named parameter.
        /// </summary>
        public void SetInteger(string name, int value)
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void PlayDelayed(float delay)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            // This always makes a new object named after the path and never gives null; Unity
            // returns null when nothing is found at the path.
            return new T { name = path };
        }
    }

    public class ParticleSystem : Component
    {
        public int maxParticles;
        public float duration = 1f;

        public void Play()
        {
        }
    }

    // Values are kept in one file, "key<TAB>value" a line, written on every change.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Application
    {
        public static string persistentDataPath = "";

        public static void Quit()
        {
            // Here this only sets Engine.quitting so that the host's loop can end; Unity's Quit
            // closes the player.
            Engine.quitting = true;
        }
    }

    // The player loop: Awake on active components (later ones on their first activation), Start
    // before a component's first Update, Update on active ones each frame, then the coroutines that
    // are due. Time is simulated: a frame is 0.02 s and no frame sleeps.
    public static class Engine
    {
        public const double FrameTime = 0.02;
        public static bool quitting;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static double time;
        private static int frame;
        private static bool loaded;

        public static void Load()
        {
            loaded = true;
            AwakeActive();
        }

        internal static void AwakeActive()
        {
            if (!loaded)
                return;
            foreach (MonoBehaviour behaviour in Behaviours(false))
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
        }

        public static void Frame()
        {
            frame++;
            time += FrameTime;
            foreach (MonoBehaviour behaviour in Behaviours(true))
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in Behaviours(true))
                Call(behaviour, "Update");
            // Coroutines stop when their object is turned off, and go on while it is only disabled.
            foreach (MonoBehaviour behaviour in objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray())
                if (!behaviour.gameObject.activeInHierarchy)
                    behaviour.coroutines.Clear();
                else
                    foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                        if (coroutine.frame < frame && coroutine.resumeAt <= time + 1e-6 && behaviour.coroutines.Contains(coroutine))
                            Step(behaviour, coroutine);
            Input.mouseDown = false;
            Input.keyDown = KeyCode.None;
        }

        public static void Run(double seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds / FrameTime); i++)
                Frame();
        }

        public static void Tap(Vector3 screenPoint)
        {
            Input.mouseDown = true;
            Input.mousePosition = screenPoint;
            Frame();
        }

        public static void Press(KeyCode key)
        {
            Input.keyDown = key;
            Frame();
        }

        public static void Send(string message, object value)
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
                Call(behaviour, message, value);
        }

        internal static void Step(MonoBehaviour behaviour, Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                behaviour.coroutines.Remove(coroutine);
                return;
            }
            WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
            coroutine.frame = frame;
            coroutine.resumeAt = time + (wait == null ? 0 : wait.seconds);
        }

        private static MonoBehaviour[] Behaviours(bool enabledOnly)
        {
            return objects.ToArray().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled || !enabledOnly).ToArray();
        }

        private static void Call(MonoBehaviour behaviour, string name, params object[] arguments)
        {
            MethodInfo method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return;
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
