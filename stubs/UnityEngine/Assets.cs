// Stand-in for the Unity engine's physics, renderers, asset loading, networking and events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// A collider's shape is only a box of these half-sizes, so a sphere or capsule is tested
        /// as the box around it. The box is scaled by lossyScale but never rotated, and only its
        /// center follows the object's rotation. Unity tests the true, rotated shape.
        /// </summary>
        internal virtual Vector3 Extents => Vector3.zero;

        internal virtual Vector3 Center => Vector3.zero;

        internal (Vector3 min, Vector3 max) Bounds(float grow)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 extents = Vector3.Scale(new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)), Extents) + Vector3.one * grow;
            Vector3 center = transform.TransformPoint(Center);
            return (center - extents, center + extents);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 Extents => size / 2f;
        internal override Vector3 Center => center;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 Extents => Vector3.one * radius;
        internal override Vector3 Center => center;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 Extents => new Vector3(radius, Math.Max(radius, height / 2f), radius);
        internal override Vector3 Center => center;
    }

    /// <summary>
    /// The world is a flat ground plane at y = 0 on the World layer; colliders are hit by their
    /// axis-aligned bounds on their object's layer.
    /// </summary>
    public static class Physics
    {
        /// <summary>
        /// queryTriggerInteraction is ignored here, while Unity uses it to include or skip trigger
        /// colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = RaycastAll(ray, maxDistance, layerMask, 0f);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        internal static List<RaycastHit> RaycastAll(Ray ray, float maxDistance, int layerMask, float radius)
        {
            var hits = new List<RaycastHit>();
            if ((layerMask & (1 << LayerMask.NameToLayer("World"))) != 0 && ray.direction.y < 0f && ray.origin.y >= 0f)
            {
                float distance = ray.origin.y / -ray.direction.y;
                if (distance <= maxDistance) hits.Add(new RaycastHit { point = ray.GetPoint(distance), distance = distance });
            }
            foreach (Collider collider in Scene.All<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                var (min, max) = collider.Bounds(radius);
                if (Intersect(ray, min, max, out float distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = collider });
            }
            return hits.OrderBy(hit => hit.distance).ToList();
        }

        /// <summary>
        /// A ray that starts inside a box hits it at distance 0, because near starts at 0. Unity's
        /// raycasts do not report a collider that the ray starts inside.
        /// </summary>
        private static bool Intersect(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] low = { min.x, min.y, min.z }, high = { max.x, max.y, max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-8f)
                {
                    if (origin[axis] < low[axis] || origin[axis] > high[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (low[axis] - origin[axis]) / direction[axis], t2 = (high[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }

    public class Renderer : Component { }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public bool emitting;
    }

    public class ParticleSystem : Component
    {
        internal bool playOnAwake = true;
        [NonSerialized] internal bool playing;

        public MainModule main => new MainModule { system = this };
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;

        public struct MainModule
        {
            internal ParticleSystem system;
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
        }
    }

    public class Animator : Behaviour { }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object { }

    /// <summary>
    /// Reads the placeholder bundle, a text file. Each line is one of:
    /// "texture|sprite|material NAME" (a blank asset), "prefab NAME COMPONENT..." (a prefab and
    /// its root's components), "child PREFAB/PATH [at X Y Z] COMPONENT..." (a child under its
    /// declared parent), "locate PREFAB NAME..." (ChildLocator entries on the prefab's root for
    /// the descendants of those names). '#' starts a comment.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var objects = new Dictionary<string, GameObject>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split('#')[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2) continue;
                string path2 = words[1];
                string leaf = path2.Substring(path2.LastIndexOf('/') + 1);
                switch (words[0])
                {
                    case "texture": bundle.assets[leaf] = new Texture { name = leaf }; break;
                    case "sprite": bundle.assets[leaf] = new Sprite { name = leaf }; break;
                    case "material": bundle.assets[leaf] = new Material { name = leaf }; break;
                    case "prefab":
                    case "child":
                        var gameObject = new GameObject(leaf, true);
                        if (words[0] == "prefab") bundle.assets[leaf] = gameObject;
                        else gameObject.transform.SetParent(objects[path2.Substring(0, path2.LastIndexOf('/'))].transform, false);
                        objects[path2] = gameObject;
                        int next = 2;
                        if (words.Length > 5 && words[2] == "at")
                        {
                            gameObject.transform.localPosition = new Vector3(float.Parse(words[3]), float.Parse(words[4]), float.Parse(words[5]));
                            next = 6;
                        }
                        foreach (string typeName in words.Skip(next))
                            gameObject.AddComponent(typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)));
                        break;
                    case "locate":
                        GameObject root = objects[path2];
                        var locator = root.GetComponent<RoR2.ChildLocator>() ?? root.AddComponent<RoR2.ChildLocator>();
                        locator.transformPairs = words.Skip(2).Select(n => new RoR2.ChildLocator.NameTransformPair
                        {
                            name = n,
                            transform = root.GetComponentsInChildren<Transform>().First(t => t.name == n)
                        }).ToArray();
                        break;
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// The handle is done as soon as it is returned. A key with no prefab gives a done handle
        /// with a null Result, whereas Addressables fails the operation for an unknown key.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>(StandIn.GameAssets.Load((string)key) as T, true);
    }

    public class AssetReferenceT<T> where T : Object
    {
        public readonly string AssetGUID;

        public AssetReferenceT(string guid) => AssetGUID = guid;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// A load done at once, or at the end of the frame; Completed runs when it is done.
    /// </summary>
    public class AsyncOperationHandle<T>
    {
        private Action<AsyncOperationHandle<T>> completed;

        public T Result { get; }
        public bool IsDone { get; private set; }

        internal AsyncOperationHandle(T result, bool done)
        {
            Result = result;
            IsDone = done;
            if (done) return;
            Scene.endOfFrame.Add(() =>
            {
                IsDone = true;
                completed?.Invoke(this);
            });
        }

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { if (IsDone) value(this); else completed += value; }
            remove => completed -= value;
        }

        /// <summary>
        /// This returns Result at once even when IsDone is still false, unlike Addressables, which
        /// blocks until the load is done.
        /// </summary>
        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour { }

    public static class NetworkServer
    {
        /// <summary>
        /// This is fixed at true, as if the process were always the server. Unity reports true only
        /// while a server is running.
        /// </summary>
        public static bool active => true;
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream buffer = new MemoryStream();

        public void Write(byte value) => buffer.WriteByte(value);

        public void Write(Vector3 value)
        {
            foreach (float f in new[] { value.x, value.y, value.z }) buffer.Write(BitConverter.GetBytes(f), 0, 4);
        }
    }

    public class NetworkReader
    {
        private readonly MemoryStream buffer;

        public NetworkReader(NetworkWriter writer) => buffer = new MemoryStream(writer.buffer.ToArray());

        public byte ReadByte() => (byte)buffer.ReadByte();

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

        private float ReadSingle()
        {
            var bytes = new byte[4];
            buffer.Read(bytes, 0, 4);
            return BitConverter.ToSingle(bytes, 0);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // Listeners added at run time are not serialized: a copy of the object starts without them.
        [NonSerialized] private List<UnityAction> listeners;

        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);

        /// <summary>
        /// Only listeners added at run time exist in this stub. Unity's UnityEvent also invokes the
        /// persistent listeners set on the object.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners?.ToList() ?? new List<UnityAction>()) listener();
        }
    }
}
