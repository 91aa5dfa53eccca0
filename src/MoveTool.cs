/*
 * Move tool: hovering highlights movable objects, a left click asks the player's hand to pick the
 * object up, and a right click switches back to NoTool. Hover work passes across threads. The
 * raycast runs directly in WhileHovering, object data is read inside a ModelThread action tagged
 * MOVE_TOOL, and highlight changes go back through RenderThread actions under the same tag.
 * currentlyHovering names the single highlighted object, and SwitchToMoveMaterial and
 * HideHighlight add and remove its highlight in pairs.
 */
using UnityEngine;

public class MoveTool : MouseTool
{
    private static string MOVE_TOOL = "MOVE_TOOL";

    /// <summary>
    /// Created lazily on first access; the private constructor means no other instance can be made.
    /// </summary>
    private static MoveTool _instance;
    public static MoveTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MoveTool();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The object this tool has highlighted, or null; HideHighlight removes its highlight before
    /// the field changes.
    /// </summary>
    public VisualObject currentlyHovering;

    private MoveTool()
    {

    }

    /// <summary>
    /// Undoes OnSelectTool. It removes any highlight, restores the default cursor, makes world
    /// bubbles interactable again and turns off the move toggle in the build window.
    /// </summary>
    public override void OnDeselectTool()
    {
        HideHighlight();
        Cursor.SetCursor(null, new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.moveTool.isOn = false;
    }

    public override void OnSelectTool()
    {
        Cursor.SetCursor(SingletonPrefab<Backbone>.instance.resourceManager.GetCursor("cursor_move"), new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    public override void WhileHovering(Vector2 mousePos)
    {
        var moveVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (moveVO != null) {
            ModelThread.Do(MOVE_TOOL, new System.Action(() => {
                var data = moveVO.GetAssignedObjectData();
                // Floors, walls, entrances and skirts are excluded, and hovering one of them
                // clears the highlight instead.
                if (data != null && data.floor == null && data.wall == null && data.entrance == null && data.skirt == null) {
                    // Skips queuing a render action when this object is already highlighted.
                    // SwitchToMoveMaterial repeats the check on the render side because
                    // currentlyHovering can change in between.
                    if (moveVO != currentlyHovering) {
                        RenderThread.Do(MOVE_TOOL, new System.Action(() => {
                            SwitchToMoveMaterial(moveVO);
                        }));
                    }
                } else {
                    RenderThread.Do(MOVE_TOOL, new System.Action(() => {
                        HideHighlight();
                    }));
                }
            }));
        } else {
            // With nothing under the pointer the highlight is dropped at once, without going
            // through either thread.
            HideHighlight();
        }
    }

    public void SwitchToMoveMaterial(VisualObject moveVO)
    {
        // The render action can run after another tool has been selected, so a late request must
        // not add a highlight.
        if (SingletonPrefab<Backbone>.instance.control.currentTool != instance)
        {
            return;
        }
        if (currentlyHovering == moveVO)
        {
            return;
        }
        HideHighlight();
        currentlyHovering = moveVO;
        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, true);
    }

    private void HideHighlight()
    {
        if (currentlyHovering != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, true);
            currentlyHovering = null;
        }
    }

    public override void OnClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
        {
            SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
        }
        else
        {
            var selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
            if (selectVO != null)
            {
                // The hover highlight is removed before the pick-up request is queued. The same
                // floor, wall, entrance and skirt filter as hovering decides what may be picked
                // up, and this tool is passed to AttemptPickUp.
                HideHighlight();
                ModelThread.Do(new System.Action(() => {
                    var data = selectVO.GetAssignedObjectData();
                    if (data != null && data.floor == null && data.wall == null && data.entrance == null && data.skirt == null) {
                        ModelThread.model.playerData.handData.AttemptPickUp(data, this);
                    }
                }));
            }
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        var pos = SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0);
        return new Coord(pos);
    }
}
