// Stand-in for Unity's player loop: the scene, lifecycle calls (Awake, OnEnable, Start, Update,
// OnDisable, OnDestroy), coroutines, Time, Debug, Application and Screen. UnityEngine.Player is the
// host's handle, which Unity itself does not have: it runs frames and sets what a player reports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Scene
    {
        public static readonly List<GameObject> roots = new List<GameObject>();
        public static readonly List<Object> pendingDestroys = new List<Object>();
        public static readonly List<(Object, float)> delayedDestroys = new List<(Object, float)>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static int frame;
        public static bool inEndOfFrame;

        public static IEnumerable<GameObject> Walk(GameObject g)
        {
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var d in Walk(child.gameObject)) yield return d;
        }

        public static IEnumerable<GameObject> AllObjects() => roots.ToArray().SelectMany(Walk);
    }

    static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (name.StartsWith("OnApplication") ? 1 : 0));
            return methods[(type, name)] = m;
        }

        public static bool Has(MonoBehaviour b, string name) => Find(b.GetType(), name) != null;

        public static void Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return;
            try
            {
                // The return value is dropped, so a Start or other method declared as IEnumerator
                // never runs its body here, while Unity runs an IEnumerator Start as a coroutine.
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Brings the components of g and its children in line with their active state.</summary>
        public static void Refresh(GameObject g, Component only = null)
        {
            if (g.isAsset || g.destroyed) return;
            bool active = g.activeInHierarchy;
            foreach (var c in g.components.ToArray())
            {
                if (only != null && c != only) continue;
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                    if (g.destroyed || !g.activeInHierarchy) return;
                }
                if (active && b.enabled && !b.enabledCalled && b.awoken)
                {
                    b.enabledCalled = true;
                    Call(b, "OnEnable");
                }
                else if ((!active || !b.enabled) && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    if (!active) b.StopAllCoroutines();
                    Call(b, "OnDisable");
                }
            }
            if (only != null) return;
            foreach (var child in g.transform.children.ToArray()) Refresh(child.gameObject);
        }

        public static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var child in g.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (var c in g.components.ToArray().Reverse()) DestroyComponent(c, false);
            if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
            Scene.roots.Remove(g);
            g.destroyed = true;
        }

        public static void DestroyComponent(Component c, bool detach = true)
        {
            if (c.destroyed) return;
            if (c is Transform && detach) { DestroyGameObject(c.gameObject); return; }
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
            if (detach) c.gameObject.components.Remove(c);
        }

        public static void ProcessDestroys()
        {
            foreach (var (obj, time) in Scene.delayedDestroys.ToArray())
            {
                if (Time.time >= time) { Scene.delayedDestroys.Remove((obj, time)); Object.Destroy(obj); }
            }
            while (Scene.pendingDestroys.Count > 0)
            {
                var obj = Scene.pendingDestroys[0];
                Scene.pendingDestroys.RemoveAt(0);
                Object.DestroyImmediate(obj);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeTime;
        int resumeFrame;
        internal bool endOfFrame;
        internal int endFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            Scene.coroutines.Remove(this);
        }

        /// <summary>True when what the coroutine waits for is over, in the update phase.</summary>
        internal bool Ready()
        {
            switch (waiting)
            {
                case null: return Scene.frame >= resumeFrame;
                case WaitForSeconds _: return Time.time >= resumeTime;
                case WaitForEndOfFrame _: return false;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                default: return Scene.frame >= resumeFrame;
            }
        }

        internal void Step()
        {
            endOfFrame = false;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waiting = current;
                resumeFrame = Scene.frame + 1;
                if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                if (current is WaitForEndOfFrame)
                {
                    endOfFrame = true;
                    endFrame = Scene.inEndOfFrame ? Scene.frame + 1 : Scene.frame;
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Player.logs.Add((type, text));
            if (Player.echo || type == LogType.Exception || type == LogType.Error) Console.Error.WriteLine($"[{type}] {text}");
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxEditor;
        public static bool isEditor { get; internal set; } = true;
        public static bool isMobilePlatform { get; internal set; }
        public static string dataPath { get; internal set; } = "Assets";
        public static string persistentDataPath { get; internal set; } = "";
        public static string streamingAssetsPath { get; internal set; } = "";
        /// <summary>
        /// This only records the address, whereas Unity opens it in the device's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Player.openedUrls.Add(url);
        /// <summary>
        /// This only records the exit code and the game keeps running, whereas in a Unity player
        /// build Quit ends the application.
        /// </summary>
        public static void Quit(int exitCode = 0) => Player.quitCodes.Add(exitCode);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static Rect safeArea { get; internal set; } = new Rect(0, 0, 1080, 1920);
        /// <summary>
        /// Setting this only stores the value here, while Unity applies it to the device's screen
        /// dimming.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// The host's handle on the stand-in (Unity has none): runs frames, resets all state between
    /// runs, sets what a player reports and records what the game asked of the device.
    /// </summary>
    public static class Player
    {
        public static readonly List<(LogType type, string message)> logs = new List<(LogType, string)>();
        public static readonly List<string> openedUrls = new List<string>();
        public static readonly List<int> quitCodes = new List<int>();
        /// <summary>Every log line is echoed to standard error when set; errors always are.</summary>
        public static bool echo;
        /// <summary>Work started by the game that the next frame waits for (web requests).</summary>
        internal static readonly List<System.Threading.Tasks.Task> pending = new List<System.Threading.Tasks.Task>();
        public static event Action onFrame;

        public static IEnumerable<string> errors => logs.Where(l => l.type == LogType.Error || l.type == LogType.Exception).Select(l => l.message);

        public static void SetPlatform(RuntimePlatform platform, bool isEditor, bool isMobile)
        {
            Application.platform = platform;
            Application.isEditor = isEditor;
            Application.isMobilePlatform = isMobile;
        }

        public static void SetPaths(string dataPath, string persistentDataPath, string streamingAssetsPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = streamingAssetsPath;
        }

        public static void SetScreen(int width, int height, Rect? safeArea = null)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.safeArea = safeArea ?? new Rect(0, 0, width, height);
        }

        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours()) Lifecycle.Call(b, "OnApplicationPause", paused);
        }

        public static void Focus(bool focused)
        {
            foreach (var b in Behaviours()) Lifecycle.Call(b, "OnApplicationFocus", focused);
        }

        static MonoBehaviour[] Behaviours() =>
            Scene.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>()
                .Where(b => b.enabled && !b.destroyed).ToArray();

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Frame(float deltaTime = 1 / 60f)
        {
            foreach (var task in pending.ToArray())
            {
                // Each pending task is waited on for up to 30 seconds and then dropped from the
                // list, whether it finished or not. Unity's frames never wait for web requests.
                task.Wait(TimeSpan.FromSeconds(30));
                pending.Remove(task);
            }
            Scene.frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in Behaviours())
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Lifecycle.Call(b, "Start");
                }
            }
            // This loop has no FixedUpdate phase, while Unity calls FixedUpdate on its fixed
            // physics steps.
            foreach (var b in Behaviours())
            {
                if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, "Update");
            }
            foreach (var co in Scene.coroutines.ToArray())
            {
                if (!co.done && !co.endOfFrame && co.Ready()) co.Step();
            }
            foreach (var b in Behaviours())
            {
                if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, "LateUpdate");
            }
            onFrame?.Invoke();
            Scene.inEndOfFrame = true;
            foreach (var co in Scene.coroutines.ToArray())
            {
                if (!co.done && co.endOfFrame && co.endFrame <= Scene.frame) co.Step();
            }
            Scene.inEndOfFrame = false;
            Lifecycle.ProcessDestroys();
        }

        /// <summary>Runs frames of deltaTime until seconds of game time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1 / 60f)
        {
            var end = Time.time + seconds - deltaTime / 2;
            do Frame(deltaTime); while (Time.time < end);
        }

        /// <summary>Destroys every scene object and clears time, logs, assets and recorded calls.</summary>
        public static void Reset()
        {
            foreach (var root in Scene.roots.ToArray()) Lifecycle.DestroyGameObject(root);
            Scene.roots.Clear();
            Scene.coroutines.Clear();
            Scene.pendingDestroys.Clear();
            Scene.delayedDestroys.Clear();
            pending.Clear();
            onFrame = null;
            Time.time = 0;
            Time.deltaTime = 0;
            logs.Clear();
            openedUrls.Clear();
            quitCodes.Clear();
            AssetStore.Clear();
            AndroidJavaClass.calls.Clear();
            AndroidJavaClass.returns.Clear();
            SetPlatform(RuntimePlatform.LinuxEditor, true, false);
            SetScreen(1080, 1920);
        }
    }
}
