// Stand-in for the Unity engine's UI (UnityEngine.UI), events (UnityEngine.Events), event system
// interfaces (UnityEngine.EventSystems), scene switching (UnityEngine.SceneManagement) and
// assertions (UnityEngine.Assertions). UI components hold their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            _listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system passed in is ignored in this stub; Unity's PointerEventData keeps it
        /// for the handlers that receive the event.
        /// </summary>
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public class EventTrigger : MonoBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
        /// <summary>
        /// A plain field in this stub, so values outside 0..1 are kept as set; Unity's Image clamps
        /// fillAmount to 0..1.
        /// </summary>
        public float fillAmount = 1;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float _value;

        public float value
        {
            get { return _value; }
            // Clamped to 0..1 with no change event raised; Unity's Slider clamps to its minValue
            // and maxValue and raises onValueChanged when the value changes.
            set { _value = Mathf.Clamp01(value); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float horizontalNormalizedPosition;
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }
    }

    /// <summary>
    /// Switches scenes on a later frame (see Engine.Scenes for what each one holds).
    /// </summary>
    public static class SceneManager
    {
        private static Scene _active = new Scene(string.Empty);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            Engine.RequestScene(sceneName, operation);
            return operation;
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        internal static void Loaded(string name)
        {
            _active = new Scene(name);
            var handler = sceneLoaded;
            if (handler != null)
            {
                handler(_active, LoadSceneMode.Single);
            }
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            _active = new Scene(string.Empty);
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if (!condition)
            {
                throw new AssertionException("Assertion failed. Value was False");
            }
        }
    }
}
