using UnityEngine;
using UnityEngine.EventSystems;

namespace DSPAutoRecycle;

/// <summary>
/// Sits on a slot's fill, the slot's raycast target, and hands the pointer's click and hover
/// to the panel together with the slot's index on the page.
/// </summary>
internal sealed class SlotInteraction : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    internal TrashPanel Panel;
    internal int Index;

    public void OnPointerClick(PointerEventData eventData) => Panel.OnSlotClicked(Index);

    public void OnPointerEnter(PointerEventData eventData) => Panel.OnSlotHover(Index, true);

    public void OnPointerExit(PointerEventData eventData) => Panel.OnSlotHover(Index, false);
}
