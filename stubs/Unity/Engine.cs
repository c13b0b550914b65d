// Stand-in for the Unity engine's player loop: scene loading, the messages (Awake, OnEnable, Start, FixedUpdate,
// Update, OnGUI, OnDisable, OnDestroy), coroutines, Invoke, Destroy, Instantiate and a simulated clock.
// The host (host/) drives it: it registers scenes and prefabs and steps frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        internal class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        /// <summary>
        /// Each Step adds exactly this much to time and runs FixedUpdate once before Update, unlike
        /// Unity, where frame length varies and FixedUpdate can run zero or several times in one
        /// frame.
        /// </summary>
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        private static AsyncOperation pendingOperation;

        internal static bool building;
        internal static bool buildingPrefab;
        internal static bool quitRequested;
        internal static float time;
        internal static int frameCount;
        internal static string activeScene = "";
        internal static readonly List<string> guiLabels = new List<string>();
        private static readonly MainThreadContext mainThread = new MainThreadContext();

        // Continuations and async void exceptions posted from the scripts run on the frame loop, as with Unity's context.
        private class MainThreadContext : SynchronizationContext
        {
            internal readonly List<KeyValuePair<SendOrPostCallback, object>> posted = new List<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            internal void RunPosted()
            {
                KeyValuePair<SendOrPostCallback, object>[] due;
                lock (posted)
                {
                    due = posted.ToArray();
                    posted.Clear();
                }
                foreach (KeyValuePair<SendOrPostCallback, object> call in due)
                {
                    try
                    {
                        call.Key(call.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
        }

        // Builds a prefab: its objects are templates, never live, and get no messages until instantiated.
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool wasBuilding = building;
            buildingPrefab = true;
            building = true;
            try
            {
                return build();
            }
            finally
            {
                buildingPrefab = false;
                building = wasBuilding;
            }
        }

        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            roots.Clear();
            invokes.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            pendingOperation = null;
            quitRequested = false;
            time = 0f;
            frameCount = 0;
            activeScene = "";
            Input.Clear();
        }

        public static void LoadSceneNow(string name)
        {
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.dontDestroyOnLoad)
                {
                    DestroyNow(root);
                }
            }
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            activeScene = name;
            List<GameObject> before = new List<GameObject>(roots);
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject root in roots.ToArray())
            {
                if (!before.Contains(root) && root.activeSelf)
                {
                    Activate(root);
                }
            }
        }

        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        public static void Step()
        {
            frameCount++;
            time += FrameTime;
            List<Behaviour> live = new List<Behaviour>();
            foreach (GameObject root in roots.ToArray())
            {
                Walk(root, false, go =>
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is Behaviour b)
                        {
                            live.Add(b);
                        }
                    }
                });
            }
            foreach (Behaviour b in live)
            {
                if (b.enabledState && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Pass(live, "FixedUpdate");
            Pass(live, "Update");
            foreach (InvokeEntry entry in invokes.FindAll(i => i.at <= time + 0.0001f))
            {
                if (!invokes.Remove(entry) || entry.owner.destroyed)
                {
                    continue;
                }
                if (FindMethod(entry.owner.GetType(), entry.method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.method + " couldn't be called.");
                }
                Send(entry.owner, entry.method);
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready())
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
            mainThread.RunPosted();
            guiLabels.Clear();
            // OnGUI goes out once per Step, after coroutines and posted continuations, whereas
            // Unity can call it several times a frame, for layout, repaint and each input event.
            Pass(live, "OnGUI");
            foreach (KeyValuePair<Object, float> pair in destroyQueue.FindAll(p => p.Value <= time + 0.0001f))
            {
                destroyQueue.Remove(pair);
                DestroyNow(pair.Key);
            }
            // A requested scene loads at the end of the current or next Step, and its operation
            // turns done with progress 1 in that same Step, while Unity's asynchronous load can
            // span several frames with progress in between.
            if (pendingScene != null)
            {
                string name = pendingScene;
                AsyncOperation op = pendingOperation;
                pendingScene = null;
                LoadSceneNow(name);
                op.isDone = true;
                op.progress = 1f;
            }
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            float end = time + seconds - 0.0001f;
            while (time < end && !quitRequested)
            {
                Step();
            }
        }

        private static void Pass(List<Behaviour> live, string message)
        {
            foreach (Behaviour b in live)
            {
                if (b.enabledState && b.started && !b.destroyed)
                {
                    Send(b, message);
                }
            }
        }

        internal static void Walk(GameObject go, bool includeInactive, Action<GameObject> visit)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelf))
            {
                return;
            }
            visit(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                Walk(child.gameObject, includeInactive, visit);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo found;
            if (methodCache.TryGetValue((type, name), out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methodCache[(type, name)] = found;
            return found;
        }

        internal static void Send(Component target, string message)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    // Any message that returns an IEnumerator starts a coroutine here, including
                    // Awake, which in Unity cannot act as a coroutine.
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // Awake (once) and OnEnable for a component whose GameObject is active in the hierarchy.
        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabledField && !b.enabledState && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledState = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.live || building || go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    Awaken(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enabledState)
                {
                    b.enabledState = false;
                    Send(b, "OnDisable");
                }
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            if (!go.live || building)
            {
                return;
            }
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
            {
                Activate(go);
            }
            else if (!now && wasActive)
            {
                Deactivate(go);
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (!b.gameObject.live || building || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabledField)
            {
                Awaken(b);
            }
            else if (b.enabledState)
            {
                b.enabledState = false;
                Send(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null)
            {
                return;
            }
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is Component component)
            {
                if (component is Behaviour b && b.enabledState)
                {
                    b.enabledState = false;
                    Send(b, "OnDisable");
                }
                if (component.awoken)
                {
                    Send(component, "OnDestroy");
                }
                Forget(component);
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject go = (GameObject)obj;
            if (go.live && go.activeInHierarchy)
            {
                Deactivate(go);
            }
            List<GameObject> all = new List<GameObject>();
            Walk(go, true, all.Add);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.awoken && g.live)
                    {
                        Send(c, "OnDestroy");
                    }
                }
            }
            if (go.transform.parent != null)
            {
                go.transform.parent.children.Remove(go.transform);
            }
            roots.Remove(go);
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    Forget(c);
                }
            }
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.owner == (object)mb);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == (object)owner)
                {
                    c.done = true;
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs a coroutine until it yields something to wait for, or ends.
        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.Wait(current);
                return;
            }
        }

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(source, null, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                clone.transform.rotation = rotation.Value;
            }
            if (clone.activeSelf && !building)
            {
                Activate(clone);
            }
            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            bool wasBuilding = building;
            bool wasPrefab = buildingPrefab;
            building = true;
            buildingPrefab = false;
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            building = wasBuilding;
            buildingPrefab = wasPrefab;
            go.tag = source.tag;
            go.activeSelfField = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform st = source.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            if (st is RectTransform srt)
            {
                ((RectTransform)go.transform).anchoredPosition = srt.anchoredPosition;
            }
            if (parent != null)
            {
                roots.Remove(go);
                go.transform.SetParent(parent, false);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                CloneHierarchy(child.gameObject, go.transform, map);
            }
            return go;
        }

        // Copies what Unity would serialize: public and [SerializeField] fields (every field of the engine's own types),
        // re-pointing references into the source hierarchy at their clones.
        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField)))
                    {
                        continue;
                    }
                    // Fields of other class types, including plain [Serializable] classes and
                    // ordinary delegates, are skipped, so the clone keeps what its own constructor
                    // set; Unity instead copies [Serializable] class fields by value, and it needs
                    // [Serializable] on a custom struct that this stub copies without it.
                    if (!engineType && f.FieldType.IsClass && f.FieldType != typeof(string) && !typeof(Object).IsAssignableFrom(f.FieldType)
                        && !f.FieldType.IsArray && !IsList(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            // Each referenced Material is duplicated for the clone, unlike Unity, whose
            // Instantiate leaves the copy pointing at the same material asset as the original.
            if (value is Material material)
            {
                return new Material(material);
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (IsList(value.GetType()))
            {
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    list.Add(Remap(item, map));
                }
                return list;
            }
            if (value is Events.UnityEventBase unityEvent)
            {
                return unityEvent.CloneWith(map);
            }
            if (value is Delegate d)
            {
                return RemapDelegate(d, map);
            }
            if (value.GetType().IsDefined(typeof(CompilerGeneratedAttribute)))
            {
                object closure = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    f.SetValue(closure, Remap(f.GetValue(value), map));
                }
                return closure;
            }
            return value;
        }

        private static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            if (d.Target == null)
            {
                return d;
            }
            object target = Remap(d.Target, map);
            return ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
        }
    }
}
