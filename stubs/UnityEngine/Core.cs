// Stand-in for the game engine's object model (UnityEngine Object/GameObject/Component/Transform/MonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every scene game object in one static list, with each object's Transform always first
    /// in its component list. Destruction, enabling and activation changes are handed to Player.
    /// Unlike UnityEngine, HideFlags holds only None and HideAndDontSave.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum Space { World, Self }
    /// <summary>
    /// UnityEngine also has Plane and Quad here.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public class Object
    {
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// A plain Object is copied with MemberwiseClone, so its reference fields stay shared with
        /// the original; UnityEngine copies the serialized fields instead.
        /// </summary>
        internal virtual Object CloneObject() => (Object)MemberwiseClone();
        internal virtual void DestroyNow() => destroyed = true;

        public static void Destroy(Object o, float t = 0) { if (o) Player.ScheduleDestroy(o, t); }
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is Component c)
            {
                var go = GameObject.Clone(c.gameObject, parent);
                return (T)(Object)go.components[c.gameObject.components.IndexOf(c)];
            }
            if (original is GameObject g) return (T)(Object)GameObject.Clone(g, parent);
            var o = original.CloneObject(); o.name = original.name + "(Clone)"; return (T)o;
        }
        // instantiateInWorldSpace keeps the original's world placement under the new parent
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            // A Component original is copied with local placement even when
            // instantiateInWorldSpace is true, whereas UnityEngine keeps the world placement for
            // components as well.
            if (!instantiateInWorldSpace || !(original is GameObject g)) return Instantiate(original, parent);
            var copy = GameObject.Clone(g, null);
            copy.transform.position = g.transform.position; copy.transform.rotation = g.transform.rotation; copy.transform.localScale = g.transform.lossyScale;
            copy.transform.SetParent(parent, true);
            return (T)(Object)copy;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Concat(GameObject.all.Where(g => g.activeInHierarchy).OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Nothing stops a Transform from being destroyed here, which removes it from the slot that
        /// transform reads at index zero; UnityEngine refuses to destroy a Transform and logs an
        /// error.
        /// </summary>
        internal override void DestroyNow()
        {
            if (destroyed) return;
            Player.Deactivate(this, true);
            go.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class ScriptableObject : Object { }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; Player.Refresh(this); } }
        public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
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
        internal bool awoken, started, on;
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Player.StopCoroutines(this);
        public static void print(object message) => Debug.Log(message);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;
        internal bool wasActive, asset;
        /// <summary>
        /// Any number is stored; UnityEngine accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored; UnityEngine throws for a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types) : this(name, true, types) { }
        internal GameObject(string name, bool inScene, params Type[] types)
        {
            this.name = name;
            Attach(new Transform());
            if (inScene) all.Add(this); else asset = true;
            wasActive = inScene;
            foreach (var t in types) AddComponent(t);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { if (_active == value) return; _active = value; Player.RefreshTree(this); }

        void Attach(Component c) { c.go = this; components.Add(c); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t.IsInstanceOfType(transform)) return transform;
                var nt = (Transform)Activator.CreateInstance(t);
                nt.go = this; nt.CopyFrom(transform); components[0] = nt;
                return nt;
            }
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(t);
            if (c is UI.IRectComponent && !(transform is RectTransform)) AddComponent(typeof(RectTransform));
            Attach(c);
            Player.Refresh(c);
            return c;
        }
        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var res = new List<T>();
            void Walk(GameObject g) { if (!includeInactive && !g.activeInHierarchy) return; res.AddRange(g.components.OfType<T>()); foreach (Transform ch in g.transform) Walk(ch.gameObject); }
            Walk(this);
            return res.ToArray();
        }

        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            foreach (var g in all)
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
                if (ok && (!path.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }

        /// <summary>
        /// Only a MeshFilter and a MeshRenderer are added; UnityEngine also adds a collider
        /// matching the shape.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            g.AddComponent<MeshRenderer>();
            return g;
        }

        internal static GameObject Clone(GameObject src, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject Copy(GameObject s, Transform p)
            {
                var g = new GameObject(s.name) { layer = s.layer, tag = s.tag, _active = s._active, asset = true };
                map[s] = g;
                if (s.transform.GetType() != typeof(Transform)) g.AddComponent(s.transform.GetType());
                g.transform.CopyValues(s.transform); map[s.transform] = g.transform;
                if (p != null) g.transform.SetParent(p, false);
                foreach (var c in s.components.Skip(1))
                {
                    var n = (Component)c.CloneObject(); n.go = g; g.components.Add(n); map[c] = n;
                    if (n is MonoBehaviour m) m.awoken = m.started = m.on = false;
                }
                foreach (Transform ch in s.transform) Copy(ch.gameObject, g.transform);
                return g;
            }
            var root = Copy(src, parent);
            root.name = src.name + "(Clone)";
            foreach (var n in map.Values.OfType<Component>())
                foreach (var f in n.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(n) is Object o && map.TryGetValue(o, out var r) && f.FieldType.IsInstanceOfType(r)) f.SetValue(n, r);
            foreach (var g in map.Values.OfType<GameObject>()) g.asset = g.wasActive = false;
            Player.RefreshTree(root);
            return root;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in transform.Cast<Transform>().ToList()) ch.gameObject.DestroyNow();
            foreach (var c in components.ToList()) Player.Deactivate(c, true);
            transform.SetParent(null, false);
            all.Remove(this);
            foreach (var c in components) c.destroyed = true;
            base.DestroyNow();
        }
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 _pos, _scale = Vector3.one;
        Quaternion _rot = Quaternion.identity;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public bool hasChanged { get; set; } = true;

        internal virtual void CopyValues(Transform t) { _pos = t._pos; _rot = t._rot; _scale = t._scale; }
        internal void CopyFrom(Transform t)
        {
            CopyValues(t);
            if (t._parent != null) { t._parent.children[t._parent.children.IndexOf(t)] = this; _parent = t._parent; }
            foreach (var c in t.children) { c._parent = this; children.Add(c); }
        }
        void Changed() => hasChanged = true;

        public Vector3 localPosition { get => _pos; set { _pos = value; Changed(); } }
        // kept as a unit rotation, as the engine does (a zero quaternion is none)
        public Quaternion localRotation { get => _rot; set { float m = Mathf.Sqrt(value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w); _rot = m < 1e-6f ? Quaternion.identity : new Quaternion(value.x / m, value.y / m, value.z / m, value.w / m); Changed(); } }
        public Vector3 localScale { get => _scale; set { _scale = value; Changed(); } }
        public Vector3 localEulerAngles { get => _rot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Matrix4x4 localToWorldMatrix => _parent == null ? Matrix4x4.TRS(_pos, _rot, _scale) : _parent.localToWorldMatrix * Matrix4x4.TRS(_pos, _rot, _scale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => _parent == null ? _pos : _parent.localToWorldMatrix.MultiplyPoint3x4(_pos);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? _rot : _parent.rotation * _rot;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? _scale : Vector3.Scale(_parent.lossyScale, _scale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            if (p != null && p.IsChildOf(this)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ws.x / ps.x, ws.y / ps.y, ws.z / ps.z);
            }
            Changed();
            if (go != null) Player.RefreshTree(go);
        }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/')) { t = t.children.FirstOrDefault(c => c.name == n); if (t == null) return null; }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        /// <summary>
        /// A root transform stays where it is, whereas UnityEngine reorders it among the scene's
        /// root objects.
        /// </summary>
        public void SetSiblingIndex(int i) { if (_parent == null) return; _parent.children.Remove(this); _parent.children.Insert(Math.Min(Math.Max(i, 0), _parent.children.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void Translate(Vector3 v, Space space = Space.Self) => position += space == Space.World ? v : TransformDirection(v);
        public void Rotate(Vector3 eulers, Space space = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (space == Space.Self) localRotation = _rot * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space space = Space.Self)
        {
            if (space == Space.Self) localRotation = _rot * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 target, Vector3 worldUp) { var d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The text is dropped; UnityEngine keeps it in a tooltip field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// Only the one-type constructor exists; UnityEngine also has two- and three-type forms that
    /// fill m_Type1 and m_Type2.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}
