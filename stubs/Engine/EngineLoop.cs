// The engine stand-in's own driver, in place of the Unity player loop: it calls the scripts'
// messages frame by frame, runs physics, coroutines, tweens, destroys and scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame here lasts exactly this fixed step, so FixedUpdate runs once per frame,
        /// unlike Unity, where frame time varies and FixedUpdate may run zero or several times in a
        /// frame.
        /// </summary>
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls a message by name on a component, private methods included; false when it has none.
        public static bool Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return false;
            var type = c.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[(type, message)] = method;
            }
            if (method == null) return false;
            try
            {
                method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                // An exception from a script message propagates out of the frame here, unlike
                // Unity, which logs it and carries on with the remaining scripts.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        // Every enabled script on an active object, in the order the objects were made.
        public static List<MonoBehaviour> Behaviours() => objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && !b.IsDead).ToList();

        public static void SendToAll(string message, params object[] args)
        {
            foreach (var b in Behaviours()) if (b) Send(b, message, args);
        }

        static void SendToStarted(string message)
        {
            foreach (var b in Behaviours())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy && !b.IsDead) Send(b, message);
        }

        // One frame: Starts due, FixedUpdate, physics, Update, coroutines, tweens, destroys, a scene load.
        public static void Step()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            StartDue();
            SendToStarted("FixedUpdate");
            Physics.Step(FrameTime);
            // No LateUpdate follows here, unlike Unity, which sends it each frame after Update and
            // the coroutines.
            SendToStarted("Update");
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if ((c.wait -= FrameTime) <= 1e-4f && !Resume(c)) coroutines.Remove(c);
            }
            DOTween.Step(FrameTime);
            DestroyPending();
            // A new scene's scripts start before it is shown.
            if (SceneManager.LoadPending()) StartDue();
        }

        static void StartDue()
        {
            List<MonoBehaviour> due;
            while ((due = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in due)
                {
                    b.started = true;
                    if (b) Send(b, "Start");
                }
        }

        public static void Run(float seconds)
        {
            for (var i = 0; i < Math.Round(seconds / FrameTime); i++) Step();
        }

        // Destroys everything, singletons included, and clears time, input, tweens, scenes and loaded resources.
        public static void Reset()
        {
            while (objects.Count > 0)
            {
                foreach (var g in objects.ToList()) Object.Destroy(g);
                DestroyPending();
            }
            coroutines.Clear();
            DOTween.Clear();
            Resources.Clear();
            Physics.Clear();
            SceneManager.Clear();
            Input.SetTouches();
            Time.time = 0;
            Handheld.vibrations = 0;
            AudioSource.played.Clear();
        }

        // Runs a coroutine to its next yield; false when it has ended.
        internal static bool Resume(Coroutine c)
        {
            if (!c.routine.MoveNext()) return false;
            // Any yield other than WaitForSeconds, a yielded Coroutine included, resumes on the
            // next frame here, whereas Unity holds the caller until a yielded Coroutine has
            // finished.
            c.wait = c.routine.Current is WaitForSeconds w ? w.seconds : 0;
            return true;
        }

        internal static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToList();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.IsDead) return;
            if (o is Component c)
            {
                if (c is Transform) return;
                // Only OnDestroy is sent here, unlike Unity, which first sends OnDisable to an
                // enabled script on an active object.
                if (c.awoken) Send(c, "OnDestroy");
                c.dead = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
            foreach (var comp in g.components.ToList())
                if (comp.awoken && !comp.dead) Send(comp, "OnDestroy");
            g.dead = true;
            objects.Remove(g);
            if (g.transform.parent) g.transform.parent.children.Remove(g.transform);
        }
    }

    // Builds views from prefab files, clones hierarchies and fills unset references.
    public static class Prefabs
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The public and [SerializeField] fields of a component, as Unity serializes them.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                        yield return f;
        }

        internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var clone = CloneTree(source, null, map, pairs);
            foreach (var (from, to) in pairs)
                foreach (var f in SerializedFields(from.GetType()))
                    f.SetValue(to, MapValue(f.GetValue(from), map));
            return clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActiveQuiet(source.activeSelf);
            if (source.transform.GetType() != typeof(Transform)) go.AddComponent(source.transform.GetType());
            var t = go.transform;
            (t.localPosition, t.localRotation, t.localScale) = (source.transform.localPosition, source.transform.localRotation, source.transform.localScale);
            if (parent) t.SetParent(parent, false);
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(MapValue(a.GetValue(i), map), i);
                    return array;
                case System.Collections.IList l when value.GetType().IsGenericType:
                    var list = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(MapValue(item, map));
                    return list;
                // A [Serializable] class instance held in a field ends up shared by original and
                // clone here, while Unity's Instantiate gives the clone its own copy.
                default: return value;
            }
        }

        // Each unset GameObject, Transform or component field gets the child of its name, else
        // that component on the same object, else a new blank child of that name holding it.
        public static void Fill(GameObject go)
        {
            // Unity leaves unassigned references null; this filling has no counterpart there.
            foreach (var c in go.components.ToList())
                foreach (var f in SerializedFields(c.GetType()))
                {
                    var type = f.FieldType;
                    if (!typeof(Object).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)
                        || f.GetValue(c) is Object current && current) continue;
                    if (type == typeof(Material) || type == typeof(Sprite) || type == typeof(AudioClip)) continue;
                    var child = FindChild(go.transform, f.Name);
                    Object found;
                    if (type == typeof(GameObject)) found = child ? child.gameObject : NewChild(go, f.Name, go.asset).gameObject;
                    else if (type == typeof(Transform)) found = child ? child : NewChild(go, f.Name, go.asset);
                    else found = child ? child.gameObject.GetComponent(type) ?? child.gameObject.AddComponent(type)
                        : go.GetComponent(type) ?? NewChild(go, f.Name, go.asset).gameObject.AddComponent(type);
                    f.SetValue(c, found);
                }
            foreach (var child in go.transform.children.ToList()) Fill(child.gameObject);
        }

        static Transform FindChild(Transform t, string name)
        {
            foreach (var child in t.children)
                if (child.name == name) return child;
            foreach (var child in t.children)
            {
                var found = FindChild(child, name);
                if (found) return found;
            }
            return null;
        }

        static Transform NewChild(GameObject parent, string name, bool asset)
        {
            var child = new GameObject(name, asset);
            child.transform.SetParent(parent.transform, false);
            return child.transform;
        }
    }
}
