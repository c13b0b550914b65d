// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform): hierarchy, names, tags, activation and the messages Unity sends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.Destroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Engine.Instantiate(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Instantiate(original, position, rotation);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool live;
        internal bool dontDestroyOnLoad;
        private string tagField = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            live = !Engine.buildingPrefab;
            Type transformType = Array.Exists(types, t => t == typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            if (live)
            {
                Engine.roots.Add(this);
            }
            foreach (Type type in types)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get; private set; }

        public string tag
        {
            get { return tagField; }
            // Any string is accepted as a tag in this stub, unlike Unity, which throws when the
            // tag is not defined in the project's tag list.
            set { tagField = value; }
        }

        public bool activeSelf { get { return activeSelfField; } }

        public bool activeInHierarchy
        {
            get { return activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfField = value;
            Engine.OnHierarchyActiveChanged(this, was);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                transform = t;
            }
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (live && !Engine.building && activeInHierarchy)
            {
                Engine.Awaken(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Engine.Walk(this, includeInactive, go => found.AddRange(go.GetComponents<T>()));
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            GameObject found = null;
            foreach (GameObject root in Engine.roots.ToArray())
            {
                Engine.Walk(root, false, go =>
                {
                    // Names are compared whole, so a name containing '/' matches only an object
                    // literally named that way; Unity's GameObject.Find treats '/' as a path
                    // through the hierarchy.
                    if (found == null && go.name == name)
                    {
                        found = go;
                    }
                });
            }
            return found;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag gives null here, unlike Unity, which throws for a tag that is not
            // defined.
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in Engine.roots.ToArray())
            {
                Engine.Walk(root, false, go =>
                {
                    if (go.tagField == tag)
                    {
                        found.Add(go);
                    }
                });
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        internal bool awoken;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        [NonSerialized] internal bool enabledState;
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                Engine.OnBehaviourEnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.InvokeEntry { owner = this, method = methodName, at = Time.time + time });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.owner == (object)this);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.invokes.Exists(i => i.owner == (object)this && i.method == methodName);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            // Only this transform's own localScale is applied, not its ancestors' scales; Unity's
            // TransformPoint uses the full world matrix, so points under scaled parents land
            // elsewhere than in Unity.
            return position + rotation * Vector3.Scale(local, localScale);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentTransform == newParent)
            {
                return;
            }
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Engine.roots.Remove(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else if (gameObject.live)
            {
                Engine.roots.Add(gameObject);
            }
            // Only the world position is kept across the reparent; Unity with worldPositionStays
            // also keeps world rotation and scale, so here a child takes on the new parent's
            // rotation.
            if (worldPositionStays)
            {
                position = world;
            }
            Engine.OnHierarchyActiveChanged(gameObject, was);
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part && !c.destroyed);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }
}
