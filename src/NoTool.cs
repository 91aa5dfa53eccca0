/*
 * Default selection tool: hovering highlights selectable objects, and a left click opens the
 * object's window through windowManager. An object is selectable when it has assigned data without
 * the "unselectable" tag. Hover follows the same raycast, ModelThread, RenderThread chain as the
 * other tools, keyed NO_TOOL, and OnExit cancels pending actions under that key. currentlyHovering
 * tracks the single highlighted object, kept in step by SwitchToSelectMaterial and HideHighlight.
 */
using UnityEngine;

public class NoTool : MouseTool
{
    private static string NO_TOOL = "NO_TOOL";

    private static NoTool _instance;
    public static NoTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NoTool();
            }
            return _instance;
        }
    }

    public VisualObject currentlyHovering;

    private NoTool()
    {

    }

    public override void WhileHovering(Vector2 mousePos)
    {
        var selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (selectVO != null) {
            ModelThread.Do(NO_TOOL, new System.Action(() => {
                var data = selectVO.GetAssignedObjectData();
                // Unlike the other tools, the render action is always queued and decides there
                // whether to highlight or clear, after checking that this is still the current
                // tool.
                RenderThread.Do(NO_TOOL, new System.Action(() => {
                    if (data != null && !data.HasTag("unselectable") && SingletonPrefab<Backbone>.instance.control.currentTool == this) {
                        SwitchToSelectMaterial(selectVO);
                    } else {
                        HideHighlight();
                    }
                }));
            }));
        } else {
            HideHighlight();
        }
    }

    /// <summary>
    /// Does nothing if another tool is now current or the object is already highlighted; otherwise
    /// it removes the previous highlight before adding the new one.
    /// </summary>
    public void SwitchToSelectMaterial(VisualObject selectVO)
    {
        if (SingletonPrefab<Backbone>.instance.control.currentTool != instance)
        {
            return;
        }
        if (currentlyHovering == selectVO)
        {
            return;
        }
        HideHighlight();
        currentlyHovering = selectVO;
        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, true);
    }

    /// <summary>
    /// Public, unlike the other tools' versions. It removes the highlight once and resets
    /// currentlyHovering, so a repeated call does nothing.
    /// </summary>
    public void HideHighlight()
    {
        if (currentlyHovering != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, true);
            currentlyHovering = null;
        }
    }

    public override void OnClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Any click first deselects all build tools. Only a left click on a selectable object then
        // opens its window, after its data is read on the model thread.
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
        var selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
        if (selectVO != null)
        {
            ModelThread.Do(new System.Action(() => {
                var o = selectVO.GetAssignedObjectData();
                if (o != null && !o.HasTag("unselectable")) {
                    RenderThread.Do(new System.Action(() => {
                        if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(o);
                        }
                    }));
                }
            }));
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        var pos = SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0);
        return new Coord(pos);
    }

    public override void OnDeselectTool()
    {
        HideHighlight();
    }

    public override void OnSelectTool()
    {

    }

	/// <summary>
	/// Leaving the pointer target hides the highlight and calls RemoveAction on both threads for
	/// NO_TOOL to drop pending hover actions.
	/// </summary>
	public override void OnExit(UnityEngine.EventSystems.PointerEventData eventData)
	{
        HideHighlight();
        ModelThread.RemoveAction(NO_TOOL);
        RenderThread.RemoveAction(NO_TOOL);
	}
}
