/*
 * Base class for pointer-driven tools. It turns Unity EventSystem pointer callbacks and per-frame
 * key polling into camera pan, orbit and zoom, and into hover, click and drag hooks that
 * subclasses override. Drag, hover and modifier state live in static fields, so every tool shares
 * them and they persist across tool switches until Clear resets them. Update must run each frame
 * to track the orbit and zoom modifier keys, while OnDrag and OnEndDrag keep the per-button drag
 * flags that Update and OnPointerUp read.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class MouseTool
{
    /// <summary>
    /// Set by OnPointerEnter and cleared by OnPointerExit; Update dispatches hover only while it is
    /// true.
    /// </summary>
    public static bool entered;
    /// <summary>
    /// Per-button drag flags. OnDrag sets the flag for the dragged button and OnEndDrag clears the
    /// flag for the same button.
    /// </summary>
    public static bool leftDrag;
    public static bool rightDrag;
    public static bool middleDrag;
    public static bool orbitModifier;
    /// <summary>
    /// Screen position from the previous orbit step. It is re-anchored when the orbit key goes
    /// down, so the first delta is measured from the press point rather than from a stale position.
    /// </summary>
    public static Vector2 orbitLast;
    public static bool zoomModifier;
    /// <summary>
    /// Previous mouse position for modifier zoom, re-anchored on key press in the same way as
    /// orbitLast.
    /// </summary>
    public static Vector2 zoomLast;

	public abstract void OnDeselectTool();
	public abstract void OnSelectTool();

    private bool _locked;
    /// <summary>
    /// Setting it also reports the new state to control.SetToolLocked with this tool, keeping the
    /// field and the controller in step; assign the property, not _locked.
    /// </summary>
    public bool locked {
        get
        {
            return _locked;
        }
        set {
            _locked = value;
            SingletonPrefab<Backbone>.instance.control.SetToolLocked(this, value);
        }
    }

	public void Update()
	{
        // On the frame the key goes down the anchor is reset; the IsKey check below clears the
        // flag once the key is no longer held.
        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ORBIT_MODIFIER)) {
            orbitModifier = true;
            orbitLast = Input.mousePosition;
        }
        if (!SingletonPrefab<Backbone>.instance.control.IsKey(Control.Key.ORBIT_MODIFIER)) {
            orbitModifier = false;
        }
        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ZOOM_MODIFIER)) {
            zoomModifier = true;
            zoomLast = Input.mousePosition;
        }
        if (!SingletonPrefab<Backbone>.instance.control.IsKey(Control.Key.ZOOM_MODIFIER)) {
            zoomModifier = false;
        }
        // Priority is modifier zoom (skipped while worldCamera.mouseLook is on), then modifier
        // orbit, then hover. Passing null is fine because the base OnScroll and WhileDragging read
        // eventData only when the matching modifier is off, and here it is on. Hover runs only
        // while the pointer is over the target and no button is dragging.
        if (zoomModifier && !SingletonPrefab<Backbone>.instance.worldCamera.mouseLook) {
            OnScroll(null);
        } else if (orbitModifier) {
            WhileDragging(null);
        } else if (entered && !leftDrag && !rightDrag && !middleDrag) {
            WhileHovering(Input.mousePosition);
        }
	}

	public virtual void WhileHovering(Vector2 mousePos) {}

	public virtual void OnPointerDown(PointerEventData eventData) {}

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release while a right or middle drag flag is still set (pan or orbit) is not reported
        // as a click; left drags do not suppress OnClick.
        if (!rightDrag && !middleDrag) {
            OnClick(eventData);
        }
    }

    public virtual void OnClick(PointerEventData eventData) {}

    public void OnDrag(PointerEventData eventData)
    {
        // Only the first matching button is flagged, and its flag stays set until OnEndDrag sees
        // the same button.
        if (eventData.button == PointerEventData.InputButton.Left) {
            leftDrag = true;
        } else if (eventData.button == PointerEventData.InputButton.Right) {
            rightDrag = true;
        } else if (eventData.button == PointerEventData.InputButton.Middle) {
            middleDrag = true;
        }
        WhileDragging(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left) {
            leftDrag = false;
        } else if (eventData.button == PointerEventData.InputButton.Right) {
            rightDrag = false;
        } else if (eventData.button == PointerEventData.InputButton.Middle) {
            middleDrag = false;
        }
        OnDragEnded(eventData);
    }

	public virtual void OnDragEnded(PointerEventData eventData) {}

    public virtual void WhileDragging(PointerEventData eventData)
    {
        // Modifier orbit measures its delta from orbitLast instead of eventData, so it works when
        // Update passes null, and it pivots on the world position under the mouse. Right drag pans
        // by the event delta, and middle drag orbits around the world point under the pointer. A
        // plain left drag does nothing here.
        if (orbitModifier) {
            var mousePos = Input.mousePosition;
            SingletonPrefab<Backbone>.instance.worldCamera.Orbit(((Vector2)mousePos - orbitLast), SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos));
            orbitLast = mousePos;
        } else if (rightDrag) {
            SingletonPrefab<Backbone>.instance.worldCamera.Pan(eventData.delta);
        } else if (middleDrag) {
            SingletonPrefab<Backbone>.instance.worldCamera.Orbit(eventData.delta, SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(eventData.position));
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        entered = true;
        OnEnter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        entered = false;
        OnExit(eventData);
    }

    public virtual void OnEnter(PointerEventData eventData) {}
    public virtual void OnExit(PointerEventData eventData) {}

	/// <summary>
	/// With the zoom modifier held, vertical mouse motion since zoomLast is scaled by 0.025. For
	/// example, moving 40 pixels up gives a zoom amount of 1.0, the same as a scrollDelta.y of 1 in
	/// the wheel branch. Both branches zoom toward the world position under the pointer.
	/// </summary>
	public virtual void OnScroll(PointerEventData eventData)
	{
        if (zoomModifier) {
            var mousePos = Input.mousePosition;
            SingletonPrefab<Backbone>.instance.worldCamera.Zoom(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos), ((Vector2)mousePos - zoomLast).y * 0.025f);
            zoomLast = mousePos;
        } else {
		    SingletonPrefab<Backbone>.instance.worldCamera.Zoom(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(eventData.position), eventData.scrollDelta.y);
        }
	}

    /// <summary>
    /// Static forwarder to VisualObject.CreateVOAt with the same arguments.
    /// </summary>
    public static VisualObject CreateVOAt(ObjectSpec spec, Coord c, int angle = 0)
    {
        return VisualObject.CreateVOAt(spec, c, angle);
    }

    /// <summary>
    /// Resets the shared flags but not orbitLast or zoomLast; those are re-anchored on the next
    /// modifier key press before they are read.
    /// </summary>
    internal static void Clear()
    {
        entered = false;
        leftDrag = false;
        rightDrag = false;
        middleDrag = false;
        orbitModifier = false;
        zoomModifier = false;
    }
}
