// Stand-in for Unity's engine: not Unity's code. It holds only the types and members that the
// game's scripts call, plus the frame loop that stubs/player runs (rules: shared/engine.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static void Destroy(Object o)
        {
            // Destroying a component here ends up destroying its whole GameObject, because
            // engine.frame destroys the component's owner; Unity removes only that component.
            engine.todestroy.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? ((Component)o).gameObject;
            g.persistent = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be cloned here, and passing a component throws an
            // InvalidCastException, while Unity's Instantiate also clones a component together
            // with its object.
            return (T)(Object)copyof((GameObject)(Object)original, parent);
        }

        static GameObject copyof(GameObject g, Transform parent)
        {
            GameObject c = new GameObject(g.name) { tag = g.tag, active = g.active };
            c.transform.localPosition = g.transform.localPosition;
            foreach (Component k in g.components.Skip(1))
            {
                Component n = (Component)k.MemberwiseClone();
                n.go = c;
                if (n is UI.Button b) b.onClick = new UI.Button.ButtonClickedEvent();
                if (n is MonoBehaviour m) m.started = false;
                c.components.Add(n);
            }
            c.transform.SetParent(parent);
            foreach (Transform t in g.transform.children) copyof(t.gameObject, c.transform);
            return c;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool persistent;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as component 0, while in Unity only UI objects do.
            components.Add(new RectTransform { go = this });
            engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            // Only the flag changes, and no OnEnable or OnDisable is called, unlike Unity.
            active = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            return c;
        }

        public static GameObject Find(string name)
        {
            return engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array in this stub, while Unity throws.
            return engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string n in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == n);
            }
            return t;
        }

        public void Translate(float x, float y, float z)
        {
            localPosition += new Vector3(x, y, z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal int frame;
        internal object wait;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, body = routine };
            engine.coroutines.Add(c);
            engine.step(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
    }

    public class WaitForSeconds
    {
        internal double until;

        public WaitForSeconds(float seconds)
        {
            // Counts wall-clock seconds from the stopwatch, while Unity's WaitForSeconds counts
            // scaled game time.
            until = engine.time + seconds;
        }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    // The frame loop: what Unity's player does each frame, driven by stubs/player.
    public static class engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> todestroy = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastframe;
        static int frameno;
        static string pendingscene;

        public static string scene;
        public static Action<string> builder;

        internal static double time { get { return clock.Elapsed.TotalSeconds; } }

        public static void reset()
        {
            objects.Clear();
            todestroy.Clear();
            coroutines.Clear();
            scene = pendingscene = null;
            lastframe = time;
            Input.mousePosition = new Vector3();
            Input.held = Input.down = false;
            EventSystems.EventSystem.current.currentSelectedGameObject = null;
        }

        public static void load(string name)
        {
            pendingscene = name;
        }

        // Every live object in hierarchy order, the persistent ones last.
        public static IEnumerable<GameObject> hierarchy()
        {
            IEnumerable<GameObject> roots = objects.Where(g => g.transform.parent == null);
            return roots.Where(g => !g.persistent).Concat(roots.Where(g => g.persistent)).SelectMany(below);
        }

        static IEnumerable<GameObject> below(GameObject g)
        {
            return new[] { g }.Concat(g.transform.children.SelectMany(t => below(t.gameObject)));
        }

        public static void frame()
        {
            frameno++;
            Time.deltaTime = (float)(time - lastframe);
            lastframe = time;
            foreach (MonoBehaviour m in behaviours().Where(m => !m.started).ToList())
            {
                m.started = true;
                call(m, "Start");
            }
            foreach (MonoBehaviour m in behaviours().Where(m => m.started).ToList())
            {
                // Only Start and Update are ever called, so Awake, OnEnable, LateUpdate and
                // Unity's other messages never run.
                call(m, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                // Coroutines of deactivated objects keep running here, while Unity stops them when
                // their GameObject is deactivated.
                if (c.frame < frameno && coroutines.Contains(c) && ready(c.wait)) step(c);
            }
            foreach (Object o in todestroy.ToList()) destroy(o as GameObject ?? ((Component)o).gameObject);
            todestroy.Clear();
            if (pendingscene != null)
            {
                foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.persistent).ToList()) destroy(g);
                scene = pendingscene;
                pendingscene = null;
                builder(scene);
            }
        }

        static IEnumerable<MonoBehaviour> behaviours()
        {
            return objects.ToList().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabled);
        }

        static bool ready(object wait)
        {
            if (wait is WaitForSeconds w) return time >= w.until;
            if (wait is WaitUntil u) return u.predicate();
            // Any other yielded value, such as a nested coroutine, resumes on the next frame,
            // while Unity waits for a yielded coroutine to finish.
            return true;
        }

        static void destroy(GameObject g)
        {
            if (g.destroyed) return;
            foreach (Transform t in g.transform.children.ToList()) destroy(t.gameObject);
            g.destroyed = true;
            g.transform.SetParent(null);
            objects.Remove(g);
            coroutines.RemoveAll(c => c.owner.gameObject == g);
        }

        static void call(MonoBehaviour m, string method)
        {
            MethodInfo mi = m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                mi?.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void step(Coroutine c)
        {
            try
            {
                if (c.owner.gameObject.destroyed || !c.body.MoveNext())
                {
                    coroutines.Remove(c);
                    return;
                }
                c.wait = c.body.Current;
                c.frame = frameno;
            }
            catch (Exception e)
            {
                coroutines.Remove(c);
                Debug.Log(e);
            }
        }

        // Makes g a prefab: a template outside the scene, copied by Instantiate.
        public static GameObject template(GameObject g)
        {
            foreach (GameObject o in below(g)) objects.Remove(o);
            return g;
        }
    }
}
