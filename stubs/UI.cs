// Stand-in for the engine's UI and event system (UnityEngine.UI, UnityEngine.EventSystems), which
// can't be had here: graphics hold what they would draw, a button runs its listeners on a left
// click, and pointer events carry their button and wheel turn. Only what the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public sealed class Text : Graphic
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public string text { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
    }

    public sealed class Button : MonoBehaviour, IPointerClickHandler
    {
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
        public ButtonClickedEvent onClick { get; } = new();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the mouse button is checked. Unity's Button also ignores a click while it is
            // inactive or not interactable.
            if (eventData.button == PointerEventData.InputButton.Left) onClick.Invoke();
        }

        public sealed class ButtonClickedEvent
        {
            private readonly List<Action> _listeners = new();

            public void AddListener(Action call) => _listeners.Add(call);
            internal void Invoke() => _listeners.ForEach(call => call());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public sealed class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public InputButton button { get; set; }
        public Vector2 scrollDelta { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
