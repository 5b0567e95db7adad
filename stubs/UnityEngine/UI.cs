// Stand-in for Unity's UI (UnityEngine.UI), events, pointer events (UnityEngine.EventSystems) and
// sprite atlases (UnityEngine.U2D): the widgets keep what they were given, a button invokes its
// listeners when clicked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveListener(Action call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        string value = "";
        public int fontSize { get; set; } = 14;
        public string text { get => value; set => this.value = value ?? ""; }
        /// <summary>The width the text wants: half an em a character.</summary>
        public float preferredWidth => value.Length * fontSize * 0.5f;
    }

    /// <summary>Sizes its RectTransform's width to the Text on the same object at the end of each frame.</summary>
    public class ContentSizeFitter : MonoBehaviour
    {
        /// <summary>
        /// Unity's ContentSizeFitter leaves the size alone while horizontalFit is Unconstrained,
        /// its default, and works through layout rebuilds; this one always sets the width from a
        /// character-count estimate.
        /// </summary>
        void LateUpdate()
        {
            var text = GetComponent<Text>();
            var rect = GetComponent<RectTransform>();
            if (text != null && rect != null) rect.sizeDelta = new Vector2(text.preferredWidth, rect.sizeDelta.y);
        }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        [NonSerialized] ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => clicked ?? (clicked = new ButtonClickedEvent());
            set => clicked = value;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public List<Sprite> sprites = new List<Sprite>();
        /// <summary>
        /// Returns the stored sprite itself, or null; Unity's GetSprite returns a clone.
        /// </summary>
        public Sprite GetSprite(string name) => sprites.Find(s => s.name == name);
    }
}
