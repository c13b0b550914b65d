// Stand-in for Unity UI (UnityEngine.UI, EventSystems, Events), TextMeshPro (TMPro), SceneManagement and the
// URP post-processing volume (Volume, Vignette): plain components that hold their state and fire their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Listeners wired while a scene or prefab is built are persistent (copied by Instantiate), as in Unity's inspector.
        internal readonly List<KeyValuePair<Delegate, bool>> listeners = new List<KeyValuePair<Delegate, bool>>();

        protected void Add(Delegate call)
        {
            listeners.Add(new KeyValuePair<Delegate, bool>(call, Engine.building));
        }

        protected void Remove(Delegate call)
        {
            listeners.RemoveAll(l => l.Key.Equals(call));
        }

        public void RemoveAllListeners()
        {
            listeners.RemoveAll(l => !l.Value);
        }

        protected void Fire(object[] args)
        {
            foreach (KeyValuePair<Delegate, bool> listener in listeners.ToArray())
            {
                if (listener.Key.Target is Object target && target == null)
                {
                    continue;
                }
                try
                {
                    listener.Key.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        internal UnityEventBase CloneWith(Dictionary<object, object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (KeyValuePair<Delegate, bool> listener in listeners)
            {
                if (listener.Value)
                {
                    copy.listeners.Add(new KeyValuePair<Delegate, bool>((Delegate)Engine.Remap(listener.Key, map), true));
                }
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            Fire(new object[0]);
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            Fire(new object[] { arg0 });
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
    }

    public interface IPointerExitHandler
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        /// <summary>
        /// Stored as given in this stub; Unity's Image clamps fillAmount to 0..1.
        /// </summary>
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour, EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler
    {
        public bool interactable = true;

        // Unity registers the selectable and sets its transition state here; nothing in the stand-in reads either.
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        private float current;

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        private string current = "";

        public string text
        {
            get { return current; }
            set
            {
                string next = value ?? "";
                if (next == current)
                {
                    return;
                }
                current = next;
                onValueChanged.Invoke(current);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.RequestScene(sceneName);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent
    {
    }

    public class VolumeProfile
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }
    }

    public class ClampedFloatParameter
    {
        /// <summary>
        /// Stored as given in this stub; URP's ClampedFloatParameter clamps the value to its min
        /// and max.
        /// </summary>
        public float value;
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile = new VolumeProfile();
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter();
    }
}
