// Stand-in for Unity's built-in components: camera and collider geometry, renderers, meshes, audio,
// animation and particles. Devices keep what they were given so that a host can read it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float Aspect => (float)Screen.width / Screen.height;

        /// <summary>A ray from the camera through a screen point of a perspective view looking along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = position.x / Screen.width * 2 - 1, ny = position.y / Screen.height * 2 - 1;
            var dir = transform.rotation * new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1);
            return new Ray(transform.position, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = p.x / (p.z * TanHalf * Aspect), ny = p.y / (p.z * TanHalf);
            return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, p.z);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// The base collider never reports a hit in this stub. In Unity, every collider type
        /// answers Raycast against its own shape.
        /// </summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>Slab test of the ray against the box in the collider's local space.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled) return false;
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            var min = center - size * 0.5f;
            var max = center + size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMax < Math.Max(tMin, 0)) return false;
            var t = Math.Max(tMin, 0);
            var point = transform.TransformPoint(o + d * t);
            var distance = (point - ray.origin).magnitude;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = point, distance = distance, collider = this };
            return true;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared;
        [NonSerialized] bool instanced;

        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }

        /// <summary>The first access makes this renderer's own copy of the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && shared != null) { shared = new Material(shared); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] bool instanced;

        /// <summary>The first access makes this filter's own copy of the shared mesh, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced) { shared = shared == null ? new Mesh() : (Mesh)shared.CloneAsset(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        /// <summary>Every one-shot played, with its volume.</summary>
        public List<(AudioClip clip, float volume)> oneShots { get; private set; } = new List<(AudioClip, float)>();

        /// <summary>
        /// isPlaying stays true here until Stop is called, whereas in Unity it turns false once the
        /// clip has finished playing.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) => oneShots.Add((clip, volumeScale));
    }

    public class Animator : Behaviour
    {
        Dictionary<string, int> integers = new Dictionary<string, int>();
        /// <summary>
        /// Any name is stored in this stub. Unity sets only parameters defined on the animator's
        /// controller and warns about any other name.
        /// </summary>
        public void SetInteger(string name, int value) => integers[name] = value;
        public int GetInteger(string name) => integers.TryGetValue(name, out var v) ? v : 0;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play always returns true here, and isPlaying stays true until Stop. Unity's Play returns
        /// false when there is no clip to play, and playing ends when the clip ends.
        /// </summary>
        public bool Play() { isPlaying = true; return true; }
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        Vector3 shapeScale = Vector3.one;
        int maxParticleCount = 1000;
        Color startColorValue = Color.white;

        public ShapeModule shape => new ShapeModule(this);
        public MainModule main => new MainModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public int maxParticles { get => system.maxParticleCount; set => system.maxParticleCount = value; }
            public MinMaxGradient startColor { get => new MinMaxGradient(system.startColorValue); set => system.startColorValue = value.color; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    /// <summary>The Android Java bridge: records each static call; a call that returns gets what the
    /// host set for it, else the type's default.</summary>
    public class AndroidJavaClass : IDisposable
    {
        public static readonly List<(string className, string method, object[] args)> calls = new List<(string, string, object[])>();
        public static readonly Dictionary<(string className, string method), object> returns = new Dictionary<(string, string), object>();
        readonly string className;
        bool disposed;

        public AndroidJavaClass(string className) { this.className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            if (disposed) throw new ObjectDisposedException(className);
            calls.Add((className, methodName, args));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            CallStatic(methodName, args);
            return returns.TryGetValue((className, methodName), out var v) ? (T)v : default;
        }

        public void Dispose() => disposed = true;
    }
}
