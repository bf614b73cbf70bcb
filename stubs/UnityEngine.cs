// Stand-in for the Unity engine (namespace UnityEngine): only the members this project calls, written
// from its callers, and Host, the host part's frame loop that Unity's player runs. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // takes effect at the end of the frame, for the object and its children
        public static void Destroy(Object obj)
        {
            // Only GameObjects can be destroyed in this stub, as a component fails the cast, while
            // Unity's Destroy removes just that component.
            Host.destroyed.Add((GameObject)obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity would also send OnEnable or OnDisable.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        Component AddComponent(Type type)
        {
            foreach (RequireComponentAttribute required in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                if (!components.Any(required.type.IsInstanceOfType))
                    AddComponent(required.type);
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake is sent at once even on an inactive object, whereas Unity defers it until the
            // object becomes active.
            Host.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name)
        {
            return Host.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        // runs to the first yield at once, then a step each frame
        public void StartCoroutine(IEnumerator routine)
        {
            // Yielded values are ignored here, so each step takes one frame; Unity honours waits
            // such as WaitForSeconds.
            if (routine.MoveNext())
                coroutines.Add(routine);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Transform parent;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Material
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string property, float value)
        {
            floats[property] = value;
        }

        public float GetFloat(string property)
        {
            return floats.TryGetValue(property, out float value) ? value : 0f;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play()
        {
            // Only logs the clip's name; Unity plays the sound.
            Debug.Log("Sound: " + clip.name);
        }
    }

    public class AudioClip : Object { }

    public class Texture : Object { }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object other) => other is Color color && this == color;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }
    }

    public enum KeyCode { Space, UpArrow, DownArrow, LeftArrow, RightArrow, JoystickButton0, JoystickButton16 }

    // the keys held and the axes moved in this frame, set by the host part
    public static class Input
    {
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Same as GetKey in this stub, unlike Unity, where GetKeyDown is true only in the frame
        /// the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out float value) ? value : 0f;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static string loadedLevelName { get; private set; } = "";
        public static string streamingAssetsPath = "StreamingAssets";
        /// <summary>
        /// A settable field fixed at false here; in Unity it is read-only and reports the actual
        /// platform.
        /// </summary>
        public static bool isMobilePlatform = false;

        // the objects of the level before are destroyed at the end of the frame
        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            // No level content is loaded here, the old objects are only marked; Unity would build
            // the named level's objects.
            Host.destroyed.UnionWith(Host.objects);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponentAttribute : Attribute
    {
        public readonly Type type;

        public RequireComponentAttribute(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute { }

    // The host part: Unity's player loop. One call runs a frame.
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> destroyed = new HashSet<GameObject>();

        public static IReadOnlyList<GameObject> Objects => objects;

        // Start of the components not started yet, Update of the active ones, coroutine steps, then the frame's destroys
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started && Running(b)).ToList())
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(Running))
                Send(behaviour, "Update");
            foreach (var behaviour in behaviours)
            {
                foreach (var routine in behaviour.coroutines.ToList())
                {
                    if (!routine.MoveNext())
                        behaviour.coroutines.Remove(routine);
                }
            }
            var dead = objects.Where(InDestroyed).ToList();
            destroyed.Clear();
            foreach (var obj in dead)
            {
                objects.Remove(obj);
                foreach (var behaviour in obj.components.OfType<MonoBehaviour>().Where(b => b.started))
                    Send(behaviour, "OnDestroy");
            }
        }

        static bool Running(MonoBehaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        static bool InDestroyed(GameObject obj)
        {
            for (var t = obj.transform; t != null; t = t.parent)
            {
                if (destroyed.Contains(t.gameObject))
                    return true;
            }
            return false;
        }

        // a Unity message: the component's method of that name, if it has one
        internal static void Send(Component component, string message)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
                ((Action)Delegate.CreateDelegate(typeof(Action), component, method))();
        }
    }
}
