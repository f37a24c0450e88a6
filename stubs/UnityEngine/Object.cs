// Stand-in for the Unity engine's objects: GameObject, components, transforms, the scene and its frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int id = ++nextId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => id;

        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, (Vector3?)position, rotation);

        private static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object =>
            (T)Scene.Clone(original, true, original.name + "(Clone)", position, rotation);

        public static void Destroy(Object obj)
        {
            if (obj) Scene.doomed.Add(obj);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only runs the type's constructor, private ones included, whereas Unity's
        /// CreateInstance also calls Awake and OnEnable on the new object.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        public int layer;
        public bool activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            Attach(new Transform());
            Scene.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool inScene => !transform.root.gameObject.isPrefab && !destroyed;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (inScene && activeInHierarchy) Scene.Awake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive objects in the hierarchy are searched too, because Scene.Hierarchy never checks
        /// activeSelf, whereas Unity's overloads without includeInactive skip inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Scene.Hierarchy(this).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Here this is a plain field, so switching it calls no OnEnable or OnDisable as Unity's
        /// property does. Scene.Step only reads it to skip Start, FixedUpdate and Update.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            // This returns nothing, where Unity returns a Coroutine. The first step runs at once
            // as in Unity, but each later step runs one frame after the last whatever the routine
            // yields. A yielded WaitForSeconds or inner routine is neither waited on nor run. A
            // disabled or inactive owner does not stop the routine; only a destroyed owner does.
            if (routine.MoveNext()) Scene.routines.Add((this, routine, Time.frameCount));
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform GetParent() => parentTransform;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Vector3 TransformVector(Vector3 vector) => rotation * Vector3.Scale(lossyScale, vector);

        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));

        public void Translate(Vector3 translation) => position += rotation * translation;
    }

    /// <summary>
    /// The scene: the objects in it, the frame loop that runs their lifecycle by method name, and
    /// copying objects with their references remapped into the copy.
    /// </summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame)> routines = new List<(MonoBehaviour, IEnumerator, int)>();
        internal static readonly List<Action> endOfFrame = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Hierarchy(GameObject root) =>
            new[] { root }.Concat(root.transform.children.SelectMany(child => Hierarchy(child.gameObject)));

        private static object Call(Component component, string method)
        {
            Type type = component.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = info;
            }
            return info?.Invoke(component, null);
        }

        internal static void Awake(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.awoken) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }

        internal static List<T> All<T>() => objects.ToList()
            .Where(o => o.inScene && o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<T>())
            .ToList();

        private static IEnumerable<MonoBehaviour> Running(List<MonoBehaviour> live) => live.Where(b => !b.destroyed && b.enabled && b.started && b.gameObject.activeInHierarchy);

        /// <summary>
        /// One frame: Start where it has not run, FixedUpdate, Update, the coroutines waiting a
        /// frame, then the end of the frame.
        /// </summary>
        internal static void Step()
        {
            // Each frame runs exactly one FixedUpdate and sets deltaTime to fixedDeltaTime. Unlike
            // Unity, LateUpdate, OnEnable and OnDisable are never called, and Start runs for every
            // new enabled behaviour at the head of the frame.
            Time.frameCount++;
            Time.deltaTime = Time.fixedDeltaTime;
            List<MonoBehaviour> live = All<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started && b.enabled && !b.destroyed))
            {
                behaviour.started = true;
                if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            foreach (MonoBehaviour behaviour in Running(live)) Call(behaviour, "FixedUpdate");
            foreach (MonoBehaviour behaviour in Running(live)) Call(behaviour, "Update");
            foreach (var entry in routines.ToList())
            {
                if (entry.frame >= Time.frameCount) continue;
                routines.Remove(entry);
                if (entry.owner && entry.routine.MoveNext()) routines.Add((entry.owner, entry.routine, Time.frameCount));
            }
            EndFrame();
        }

        /// <summary>
        /// Destroys what Destroy was called on during the frame, then runs the deferred actions.
        /// </summary>
        internal static void EndFrame()
        {
            while (doomed.Count > 0)
            {
                Object obj = doomed[0];
                doomed.RemoveAt(0);
                DestroyNow(obj);
            }
            objects.RemoveAll(o => o.destroyed);
            foreach (Action action in endOfFrame.ToList())
            {
                endOfFrame.Remove(action);
                action();
            }
        }

        private static void DestroyNow(Object obj)
        {
            // Destroying a Transform does nothing here and gives no message, where Unity logs an
            // error. OnDisable is not called before OnDestroy as it is in Unity.
            if (obj.destroyed || obj is Transform) return;
            if (obj is GameObject gameObject)
            {
                // Every component hears OnDestroy while its siblings are still there.
                List<GameObject> hierarchy = Hierarchy(gameObject).ToList();
                foreach (MonoBehaviour behaviour in hierarchy.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                    if (behaviour.awoken && !behaviour.destroyed) Call(behaviour, "OnDestroy");
                foreach (Object part in hierarchy.SelectMany(o => o.components).Concat<Object>(hierarchy)) part.destroyed = true;
                gameObject.transform.SetParent(null, false);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken) Call(behaviour, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Copies an object. A GameObject is copied with its whole hierarchy; every reference
        /// that points inside the copied hierarchy is pointed at the copy. A copy in the scene
        /// runs Awake.
        /// </summary>
        internal static Object Clone(Object original, bool inScene, string name, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<object, object>(new IdentityComparer());
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, original.GetType(), typeof(Object), map);
                copy.name = name;
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<(Component from, Component to)>();
            GameObject rootCopy = CopyObject(source, null, !inScene, map, pairs);
            rootCopy.name = name;
            rootCopy.transform.localPosition = position ?? rootCopy.transform.localPosition;
            rootCopy.transform.localRotation = rotation ?? rootCopy.transform.localRotation;
            foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), typeof(Component), map);
            if (inScene)
            {
                foreach (var (from, to) in pairs.ToList())
                    if (to.gameObject.activeInHierarchy) Awake(to);
            }
            return original is Component ? (Object)map[original] : rootCopy;
        }

        private static GameObject CopyObject(GameObject source, Transform parent, bool prefab, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, prefab) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component component in source.components.Skip(1))
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(componentCopy);
                map[component] = componentCopy;
                pairs.Add((component, componentCopy));
            }
            foreach (Transform child in source.transform.children) CopyObject(child.gameObject, copy.transform, prefab, map, pairs);
            return copy;
        }

        private static void CopyFields(object from, object to, Type type, Type stop, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field not marked NonSerialized is copied, including private fields
                    // without SerializeField, delegates and dictionaries, and references into the
                    // copied hierarchy are remapped. Unity's Instantiate copies only what it
                    // serializes and leaves other fields at their initial values.
                    if (!field.IsNotSerialized) field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Type) return value;
            if (value is Object obj) return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            if (type.IsValueType)
            {
                object boxed = value;
                CopyFields(value, boxed, type, null, map);
                return boxed;
            }
            if (map.TryGetValue(value, out object done)) return done;
            switch (value)
            {
                case Delegate del:
                    Delegate result = null;
                    foreach (Delegate single in del.GetInvocationList())
                    {
                        object target = single.Target == null || !single.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)
                            ? CopyValue(single.Target, map) : CopyClosure(single.Target, map);
                        result = Delegate.Combine(result, target == null ? single : Delegate.CreateDelegate(type, target, single.Method));
                    }
                    return map[value] = result;
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    map[value] = arrayCopy;
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when type.IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(type);
                    map[value] = listCopy;
                    foreach (object item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                case IDictionary dictionary:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(type);
                    map[value] = dictionaryCopy;
                    foreach (DictionaryEntry entry in dictionary) dictionaryCopy[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
                    return dictionaryCopy;
            }
            return type.IsSerializable ? CopyClosure(value, map) : value;
        }

        // A listener's captured variables and serializable classes are copied field by field.
        private static object CopyClosure(object value, Dictionary<object, object> map)
        {
            if (map.TryGetValue(value, out object done)) return done;
            object copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
            map[value] = copy;
            CopyFields(value, copy, value.GetType(), null, map);
            return copy;
        }

        private class IdentityComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
