// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform, ScriptableObject and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenu : Attribute { }

    public class Object
    {
        internal bool dead;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        internal virtual bool IsDead => dead;

        public static implicit operator bool(Object o) => !(o is null) && !o.IsDead;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, null, position, rotation);

        static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Prefabs.Clone(source, map);
            clone.name = source.name + "(Clone)";
            if (parent) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.Awaken();
            return (T)map[original];
        }

        public static void Destroy(Object o)
        {
            if (o) EngineLoop.toDestroy.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var t = (o as GameObject ?? (o as Component).gameObject).transform;
            while (t.parent) t = t.parent;
            t.gameObject.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool asset;
        internal bool keep;
        bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object") : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            components.Add(new Transform { gameObject = this });
            if (!asset) EngineLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        internal void SetActiveQuiet(bool value) => active = value;

        /// <summary>
        /// Activation sends only Awake here and deactivation sends nothing, unlike Unity, which
        /// also sends OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value) Awaken();
        }

        // Awake runs once for each component, when its object is first active in the scene.
        internal void Awaken()
        {
            if (asset || !activeInHierarchy) return;
            foreach (var c in components.ToArray()) c.Awaken();
            foreach (var child in transform.children.ToArray()) child.gameObject.Awaken();
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c) && !c.dead);

        /// <summary>
        /// Inactive children are searched here, unlike Unity's GetComponentInChildren, which by
        /// default skips components on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform.
                var old = transform;
                (t.localPosition, t.localRotation, t.localScale, t.parentTransform) = (old.localPosition, old.localRotation, old.localScale, old.parentTransform);
                t.children.AddRange(old.children);
                foreach (var child in t.children) child.parentTransform = t;
                if (old.parentTransform) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
                components[0] = t;
                return t;
            }
            components.Add(c);
            if (activeInHierarchy && !asset) c.Awaken();
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken, started;
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool IsDead => dead || gameObject.dead;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string t) => gameObject.CompareTag(t);

        internal void Awaken()
        {
            if (awoken) return;
            awoken = true;
            EngineLoop.Send(this, "Awake");
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float wait;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            if (EngineLoop.Resume(c)) EngineLoop.coroutines.Add(c);
            return c;
        }

        public void StopAllCoroutines() => EngineLoop.coroutines.RemoveAll(c => c.owner == this);
    }

    public class ScriptableObject : Object { }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            if (parentTransform) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent) newParent.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var ps = newParent ? newParent.lossyScale : Vector3.one;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        /// <summary>
        /// Only a direct child with that exact name is found; Unity's Find also takes a
        /// slash-separated path to a deeper child.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A plain field here, unlinked to localPosition and anchors, unlike Unity, where setting
        /// it moves the RectTransform.
        /// </summary>
        public Vector2 anchoredPosition;
    }
}
