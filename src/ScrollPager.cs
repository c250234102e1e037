using UnityEngine;
using UnityEngine.EventSystems;

namespace DSPAutoRecycle;

/// <summary>Sits on the panel's box fill, so the mouse wheel over the panel turns its pages.</summary>
internal sealed class ScrollPager : MonoBehaviour, IScrollHandler
{
    internal TrashPanel Panel;

    // Turning the wheel down gives a negative scrollDelta.y, and ScrollPage takes a positive delta
    // as the next page, so down shows the next page and up the previous one.
    public void OnScroll(PointerEventData eventData) => Panel.ScrollPage(-eventData.scrollDelta.y);
}
