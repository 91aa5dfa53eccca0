using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// Dragging does nothing here; the scroll wheel and scrollbar still scroll.
/// </summary>
public class ScrollRectNoDrag : ScrollRect {
  public override void OnBeginDrag (PointerEventData eventData) {
    // Don't do anything
  }

  public override void OnDrag (PointerEventData eventData) {
    // Don't do anything
  }

  public override void OnEndDrag (PointerEventData eventData) {
    // Don't do anything
  }
}
