// Stand-in for Unity's runtime services the scripts call: coroutine yields, Debug/Application logging, Time,
// SystemInfo, Resources, Input, Physics (raycast hits the object under the host's pointer), Camera, GUILayout, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitingOn;
        private int yieldFrame;
        private float until;

        internal void Wait(object instruction)
        {
            waitingOn = instruction;
            yieldFrame = Engine.frameCount;
            if (instruction is WaitForSeconds w)
            {
                until = Engine.time + w.seconds;
            }
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Engine.time + 0.0001f >= until;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Engine.frameCount > yieldFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Emit(Convert.ToString(message), "", LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Application.Emit(Convert.ToString(message), "", LogType.Warning);
        }

        public static void LogError(object message)
        {
            Application.Emit(Convert.ToString(message), "", LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static Action<string, LogType> console = (text, type) => Console.WriteLine("[" + type + "] " + text);

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Kunfoglalo");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            Engine.quitRequested = true;
        }

        internal static void Emit(string text, string stackTrace, LogType type)
        {
            console(text, type);
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(text, stackTrace, type);
                }
                catch (Exception e)
                {
                    console(e.GetType().Name + ": " + e.Message, LogType.Exception);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get { return Engine.FrameTime; } }
        public static float time { get { return Engine.time; } }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always Desktop in this stub, whatever machine it runs on; Unity reports the actual
        /// device type.
        /// </summary>
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (Engine.resources.TryGetValue(path, out asset))
            {
                return asset as T;
            }
            // Unity returns null for a missing asset of any type, so this placeholder hides paths
            // that would fail in Unity.
            if (typeof(T) == typeof(Sprite))
            {
                // Missing art: a blank placeholder sprite named after its path.
                Sprite blank = new Sprite();
                blank.name = path;
                return blank as T;
            }
            return null;
        }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Delete,
        Return,
        Escape,
        Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift, RightShift, LeftControl, RightControl,
        Mouse0, Mouse1, Mouse2
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly List<Touch> touches = new List<Touch>();
        private static Vector2 scroll;

        // The object under the mouse pointer, set by the host.
        internal static GameObject pointer;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get { return scroll; } }
        public static int touchCount { get { return touches.Count; } }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            // Axes here jump straight to -1, 0 or 1 with no smoothing, and an unknown axis name
            // gives 0; Unity's input manager smooths the value and throws ArgumentException for an
            // axis that is not set up.
            float keys = 0f;
            if (axisName == "Horizontal")
            {
                keys = (held.Contains(KeyCode.RightArrow) || held.Contains(KeyCode.D) ? 1f : 0f) - (held.Contains(KeyCode.LeftArrow) || held.Contains(KeyCode.A) ? 1f : 0f);
            }
            else if (axisName == "Vertical")
            {
                keys = (held.Contains(KeyCode.UpArrow) || held.Contains(KeyCode.W) ? 1f : 0f) - (held.Contains(KeyCode.DownArrow) || held.Contains(KeyCode.S) ? 1f : 0f);
            }
            return keys;
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        // Host: these keys are pressed this frame (down and held until the frame ends).
        internal static void Press(IEnumerable<KeyCode> keys)
        {
            foreach (KeyCode key in keys)
            {
                down.Add(key);
                held.Add(key);
            }
        }

        internal static void Scroll(float y)
        {
            scroll = new Vector2(0f, y);
        }

        internal static void EndFrame()
        {
            down.Clear();
            held.Clear();
            scroll = Vector2.zero;
        }

        internal static void Clear()
        {
            EndFrame();
            touches.Clear();
            pointer = null;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        /// <summary>
        /// This is the hit object's position, not the impact point on the collider's surface as in
        /// Unity.
        /// </summary>
        public Vector3 point { get { return collider == null ? Vector3.zero : collider.transform.position; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public static class Physics
    {
        // The ray is cast from the camera through the pointer: it hits the host's pointed object when it has an enabled collider.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            GameObject target = Input.pointer;
            if (target == null || !target.live || !target.activeInHierarchy)
            {
                return false;
            }
            Collider collider = target.GetComponent<Collider>();
            if (collider == null || !collider.enabled)
            {
                return false;
            }
            hit.collider = collider;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (GameObject root in Engine.roots.ToArray())
            {
                Engine.Walk(root, false, go =>
                {
                    Collider c = go.GetComponent<Collider>();
                    // Distance is measured to the object's position rather than to the collider's
                    // shape, so large colliders near the sphere's edge are missed where Unity
                    // would include them.
                    if (c != null && c.enabled && Vector3.Distance(go.transform.position, position) <= radius)
                    {
                        found.Add(c);
                    }
                });
            }
            return found.ToArray();
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The screen point is ignored and the ray always goes straight out of the camera;
            // Unity casts it through the given pixel.
            return new Ray(transform.position, transform.rotation * Vector3.forward);
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
            Engine.guiLabels.Add(text ?? "");
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute()
        {
        }

        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is not stored, so AddComponent never adds it here; Unity adds the
        /// required component automatically.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}
