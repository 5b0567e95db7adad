// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and the
// Instantiate/Destroy semantics (clone a hierarchy, copy serialized fields, remap inner references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static Object Instantiate(Object original) => Instantiate(original, null, false);

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : original is Component c ? c.gameObject : null;
            if (source == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            var clone = Cloner.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            if (parent != null)
            {
                if (worldPositionStays)
                {
                    var p = source.transform.position; var r = source.transform.rotation;
                    t.SetParentRaw(parent);
                    t.position = p; t.rotation = r;
                }
                else
                {
                    t.SetParentRaw(parent);
                }
            }
            else
            {
                Scene.roots.Add(clone);
            }
            Lifecycle.Refresh(clone);
            return map[original];
        }

        /// <summary>Copies a non-scene object (a Mesh, a Material); assets override this.</summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }

        public static void Destroy(Object obj, float t = 0)
        {
            if (!obj) return;
            if (t > 0) { Scene.delayedDestroys.Add((obj, Time.time + t)); return; }
            if (!Scene.pendingDestroys.Contains(obj)) Scene.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A saved prefab asset is destroyed here like any other object, whereas Unity refuses
            // to destroy assets with DestroyImmediate unless allowDestroyingAssets is true.
            if (obj is GameObject go) Lifecycle.DestroyGameObject(go);
            else if (obj is Component c) Lifecycle.DestroyComponent(c);
            else obj.destroyed = true;
        }

    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        /// <summary>True for a saved prefab asset: it never runs lifecycle methods.</summary>
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            var transformType = types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.owner = this;
            components.Add(t);
            Scene.roots.Add(this);
            foreach (var type in types.Where(type => type != transformType)) AddComponent(type);
        }

        internal GameObject(string name, bool rect, bool asset)
        {
            this.name = name;
            isAsset = asset;
            var t = rect ? new RectTransform() : new Transform();
            t.owner = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && !isAsset && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform r) return r;
                var rect = new RectTransform();
                rect.ReplaceTransform(transform);
                components[0] = rect;
                return rect;
            }
            // No [RequireComponent] types are added here, unlike Unity's AddComponent, which also
            // adds the components the new type requires.
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour) Lifecycle.Refresh(this, c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy && !g.isAsset) return;
                result.AddRange(g.components.OfType<T>());
                foreach (var child in g.transform.children.ToArray()) Walk(child.gameObject);
            }
            Walk(this);
            return result.ToArray();
        }

        /// <summary>Finds an active scene object by name, or by a path "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            foreach (var root in Scene.roots.ToArray())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var parts = name.TrimStart('/').Split('/', 2);
                    if (root.name == parts[0])
                    {
                        var t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                    continue;
                }
                var found = Scene.Walk(root).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => owner.GetComponents<T>();

        /// <summary>
        /// This stub searches inactive parents too, while Unity's GetComponentInParent without
        /// includeInactive returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner != null) Lifecycle.Refresh(owner, this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledCalled, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{(owner == null ? "" : owner.name)}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Scene.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
        }
    }

    /// <summary>
    /// Clones a GameObject hierarchy as Unity's Instantiate does: built-in components copy all their
    /// state, MonoBehaviours are constructed fresh and get their serialized fields, and references to
    /// objects inside the clone point at the clones.
    /// </summary>
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var clone = CloneObjects(source, map, pairs);
            foreach (var (from, to) in pairs)
            {
                if (from is MonoBehaviour) CopySerialized(from, to, map);
                else CopyBuiltin(from, to, map);
            }
            return clone;
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform, false) { active = source.active };
            map[source] = clone;
            var t = clone.transform;
            t.CopyLocal(source.transform);
            map[source.transform] = t;
            foreach (var c in source.components.Skip(1))
            {
                if (!c) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = clone;
                clone.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneObjects(child.gameObject, map, pairs);
                childClone.transform.parentTransform = t;
                t.children.Add(childClone.transform);
            }
            return clone;
        }

        static IEnumerable<FieldInfo> AllFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop; t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }

        static void CopyBuiltin(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in AllFields(from.GetType(), typeof(Component)))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, true));
            }
        }

        static void CopySerialized(Component from, Component to, Dictionary<Object, Object> map)
        {
            ((Behaviour)to).isEnabled = ((Behaviour)from).isEnabled;
            foreach (var f in AllFields(from.GetType(), typeof(MonoBehaviour)))
            {
                if (!IsSerialized(f)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, false));
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
            && IsSerializableType(f.FieldType);

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested arrays and lists such as int[][] or List<List<int>> pass this check here.
            // Unity's serializer does not serialize them, so only this stub copies such fields
            // into clones.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
                && !t.IsGenericType;
        }

        /// <summary>Deep-copies serializable data, remapping references into the clone.</summary>
        public static object CopyValue(object value, Dictionary<Object, Object> map, bool builtin)
        {
            switch (value)
            {
                // A null field of a [Serializable] class type stays null in a clone here, whereas
                // Unity's serializer fills such a field with a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, builtin), i);
                    return copy;
                case IDictionary dict:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) newDict[e.Key] = CopyValue(e.Value, map, builtin);
                    return newDict;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, builtin));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || builtin && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return null;
            // The new instance takes the runtime type of the value, so a derived object in a
            // base-typed field survives cloning here. Unity's plain serialization keeps only the
            // field's declared type.
            var instance = Activator.CreateInstance(type, true);
            foreach (var f in AllFields(type, typeof(object)))
            {
                if (builtin ? !f.IsInitOnly : IsSerialized(f)) f.SetValue(instance, CopyValue(f.GetValue(value), map, builtin));
            }
            return instance;
        }
    }
}
