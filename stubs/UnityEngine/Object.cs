// Stand-in for Unity's object model (UnityEngine): Object with Unity's fake null, GameObject,
// Component, Behaviour, MonoBehaviour, Transform and RectTransform, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object o) => Engine.Destroy(o);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)original.CloneAsset();
            GameObject copy = Engine.Clone(source, parent);
            if (original is GameObject) return copy as T;
            int index = source.components.IndexOf(original as Component);
            return copy.components[index] as T;
        }
        /// <summary>
        /// A memberwise copy shares every referenced object, lists included, with the original,
        /// whereas Unity's Instantiate copies an asset's serialized fields.
        /// </summary>
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();
        internal object ShallowCopy() => MemberwiseClone();

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Resources.FindObjectsOfTypeAll(typeof(T)))
                if (o is Component c && c.gameObject.activeInHierarchy) return o as T;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool inScene = true;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            inScene = !Engine.buildingPrefab;
            var t = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.go = this;
            components.Add(t);
            Engine.Register(this);
            foreach (var type in types) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get => tagValue; set { TagManager.CheckTag(value); tagValue = value; } }
        /// <summary>
        /// Unity reports an error for a tag that is not defined; this stub only compares the
        /// strings.
        /// </summary>
        public bool CompareTag(string t) => tagValue == t;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && inScene && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            Engine.ChangeHierarchy(this, () => activeSelfValue = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.UpgradeToRect();
                return transform;
            }
            if (typeof(UI.Graphic).IsAssignableFrom(type) && !(transform is RectTransform)) transform.UpgradeToRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        /// <summary>
        /// Children are searched whether they are active or not, unlike Unity's default, which
        /// skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            var own = GetComponent<T>();
            if (own) return own;
            foreach (var child in transform.children) { var c = child.gameObject.GetComponentInChildren<T>(); if (c) return c; }
            return null;
        }

        /// <summary>
        /// Only a plain name can match here, so a path with slashes, which Unity's GameObject.Find
        /// accepts, finds nothing.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var g in Engine.Objects()) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            var all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            TagManager.CheckTag(tag);
            var found = new List<GameObject>();
            foreach (var g in Engine.Objects()) if (g.tagValue == tag && g.activeInHierarchy) found.Add(g);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => go.GetComponentInChildren<T>();
        // The first T on this object or the nearest parent that has one.
        internal T GetComponentInParent<T>() where T : Component
        {
            // Inactive parents are not skipped, unlike Unity's default.
            for (var t = transform; t != null; t = t.parent) { var c = t.GetComponent<T>(); if (c) return c; }
            return null;
        }
        internal virtual void AfterClone() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (go.activeInHierarchy) Engine.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy;
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waitingOn;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal override void AfterClone() { awoken = started = false; }
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            Engine.ChangeHierarchy(gameObject, () =>
            {
                parentValue?.children.Remove(this);
                parentValue = p;
                p?.children.Add(this);
            });
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentValue == null ? q : parentValue.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            q = Quaternion.Inverse(localRotation) * (q - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal void UpgradeToRect()
        {
            var r = new RectTransform { go = go, parentValue = parentValue, children = children, localPosition = localPosition, localRotation = localRotation, localScale = localScale };
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = r;
            foreach (var c in children) c.parentValue = r;
            go.components[0] = r;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// This is just the x and y of localPosition, ignoring anchors and pivot, which Unity's
        /// anchoredPosition is measured from.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    /// <summary>
    /// AddComponent here never reads this attribute, so the required component is not added as it
    /// would be in Unity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
