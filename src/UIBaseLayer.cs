using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The layer under all of the UI, covering the screen on the back canvas (whose camera is below the
/// world canvas's and the screen UI's): the pointer events that reach no window, button or bubble
/// land here and go to the current tool, which works on the world under the pointer. Disabled
/// (during cutscenes) the world takes no pointer input.
/// </summary>
public class UIBaseLayer : UIObject, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
	public override void CreateUI()
	{
		Anchor(UIAnchor.Stretch);
		transform.SetAsFirstSibling();
		Image image = gameObject.AddComponent<Image>();
		image.color = Color.clear;
	}

	MouseTool tool {
		get { return backbone.control.currentTool; }
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		tool.OnPointerEnter(eventData);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		tool.OnPointerExit(eventData);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		tool.OnPointerDown(eventData);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		tool.OnPointerUp(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		tool.OnDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		tool.OnEndDrag(eventData);
	}

	public void OnScroll(PointerEventData eventData)
	{
		tool.OnScroll(eventData);
	}
}
