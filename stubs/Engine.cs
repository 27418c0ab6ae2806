// Stand-in for the Unity engine's core (UnityEngine): objects, the hierarchy, scripts and the player
// loop that runs them, with only the members that the player's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Detaches a GameObject from the scene: its scripts and coroutines end.</summary>
        public static void Destroy(Object obj)
        {
            // Removal is immediate and only GameObjects are handled, unlike Unity, which defers
            // destruction to the end of the frame and also destroys components passed to it.
            if (obj is GameObject g)
            {
                g.destroyed = true;
                (g.transform.parent?.children ?? Player.roots).Remove(g.transform);
            }
        }

        /// <summary>Copies the hierarchy and its components; references inside it point at the copies.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject copy = Copy(original, map);
            copy.name += "(Clone)";
            copy.transform.SetParent(parent);
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(c, Repoint(f.GetValue(c), map));
                    }
                }
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var copy = (GameObject)original.MemberwiseClone();
            copy.components = new List<Component>();
            map[original] = copy;
            foreach (Component c in original.components)
            {
                var k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                copy.components.Add(k);
                map[c] = k;
            }
            copy.transform = (Transform)map[original.transform];
            copy.transform.children = new List<Transform>();
            copy.transform.parent = null;
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }

        // Lists are copied and each copy's UnityEvents are its own, with listeners re-pointed.
        static object Repoint(object value, Dictionary<object, object> map)
        {
            if (value is Object o && map.TryGetValue(o, out object copy))
            {
                return copy;
            }
            if (value is Events.UnityEventBase e)
            {
                return e.Copy(d => d.Target != null && map.TryGetValue(d.Target, out object target)
                    ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    l.Add(Repoint(item, map));
                }
                return l;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, unlike Unity, where new GameObject gets a
            // plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Player.roots.Add(transform);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes, unlike Unity, where activating or deactivating calls OnEnable or
        /// OnDisable at once and can call Awake.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        /// <summary>Calls the named method, private included, on each script of this object.</summary>
        public void SendMessage(string methodName)
        {
            // A name that no script has is skipped silently, unlike Unity, whose default options
            // log an error when nothing receives the message.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
            {
                b.Call(methodName);
            }
        }

        /// <summary>
        /// Matches the name only, unlike Unity, which also takes paths with slashes.
        /// </summary>
        public static GameObject Find(string name) => Player.Active().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the routine to its first yield now; each yield then waits one frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // What a routine yields is ignored, so a WaitForSeconds or a nested routine waits one
            // frame just like null, and no Coroutine handle is returned, unlike Unity.
            if (Player.Step(routine))
            {
                Player.coroutines.Add((this, routine));
            }
        }

        internal void Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                m?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; internal set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>Finds a descendant by a path of names such as "Canvas/BackGround", inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.gameObject.name == part);
            }
            return t;
        }

        public void SetParent(Transform p)
        {
            (parent?.children ?? Player.roots).Remove(this);
            parent = p;
            (p?.children ?? Player.roots).Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect { get; set; }
    }

    public struct Rect
    {
        public float height { get; set; }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    /// <summary>Plays one clip of clipLength seconds while active and at the end sends endEvent.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1;
        public float clipLength;
        public string endEvent;
        float time;

        internal void Advance(float dt)
        {
            if (speed <= 0)
            {
                return;
            }
            time += dt * speed;
            if (time >= clipLength)
            {
                time = 0;
                gameObject.SendMessage(endEvent);
            }
        }
    }

    /// <summary>The player loop; the host builds the scene and then runs frames.</summary>
    public static class Player
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        static Player()
        {
            Console.SetIn(TextReader.Null);
        }

        public static IReadOnlyList<Transform> Roots => roots;

        /// <summary>The active objects, in hierarchy order.</summary>
        public static IEnumerable<GameObject> Active() => Active(roots);

        static IEnumerable<GameObject> Active(List<Transform> list) =>
            list.Where(t => t.gameObject.activeSelf).SelectMany(t => Active(t.children).Prepend(t.gameObject));

        internal static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>Runs one frame of Time.deltaTime: scripts, then coroutines, then Animators and AudioSources.</summary>
        public static void Frame()
        {
            MonoBehaviour[] scripts = Active().SelectMany(g => g.GetComponents<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour s in scripts.Where(s => !s.awoken))
            {
                s.awoken = true;
                s.Call("Awake");
            }
            foreach (MonoBehaviour s in scripts.Where(s => !s.started))
            {
                s.started = true;
                s.Call("Start");
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour s in scripts.Where(s => s.gameObject.activeInHierarchy))
                {
                    s.Call(message);
                }
            }
            foreach (var c in coroutines.ToArray())
            {
                if (!c.owner.gameObject.activeInHierarchy || !Step(c.routine))
                {
                    coroutines.Remove(c);
                }
            }
            foreach (GameObject g in Active().ToArray())
            {
                g.GetComponent<Animator>()?.Advance(Time.deltaTime);
                g.GetComponent<AudioSource>()?.Advance(Time.deltaTime);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02, unlike Unity, where it is the real duration of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Application
    {
        /// <summary>
        /// The program's base directory, unlike Unity, whose dataPath is the player's Data folder
        /// or the project's Assets folder.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/');
    }

    /// <summary>Appends to Player.log in the data folder.</summary>
    public static class Debug
    {
        /// <summary>
        /// Written to dataPath, unlike Unity, which keeps Player.log outside the data folder.
        /// </summary>
        static readonly StreamWriter log = new StreamWriter(Application.dataPath + "/Player.log") { AutoFlush = true };
        public static void Log(object message) => log.WriteLine(message);
        public static void LogError(object message) => log.WriteLine("Error: " + message);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
