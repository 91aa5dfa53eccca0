/*
 * Declares three separate types: the DeleteTool singleton that sells objects for a refund, an
 * empty FirstPersonTool, and KeyCombination, a key with an optional modifier name that compares by
 * value. DeleteTool hovers like the other tools: it raycasts for an object, reads its data and
 * sell value in a DELETE_TOOL ModelThread action, then shows a highlight and a refund tooltip
 * through RenderThread. A left click runs Delete on the model thread. Delete either reports why
 * the object cannot go, asks for confirmation when the object hosts non-item children, or removes
 * it directly. ManualDeleteModelThread performs the removal and pays the refunds.
 */
using UnityEngine;

public class DeleteTool : MouseTool
{
    private static string DELETE_TOOL = "DELETE_TOOL";

    private static DeleteTool _instance;
    public static DeleteTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DeleteTool();
            }
            return _instance;
        }
    }

    public VisualObject currentlyHovering;

    /// <summary>
    /// Scratch totals used only inside ManualDeleteModelThread, cleared at its start and end; the
    /// refund for the object and its hosted contents is grouped by money type.
    /// </summary>
    private AutoPrimitiveDictionary<ResourceData.MoneyType, int> refundByMoneyType = new AutoPrimitiveDictionary<ResourceData.MoneyType, int>();

    private DeleteTool()
    {

    }

    /// <summary>
    /// Besides undoing OnSelectTool, it calls RenderThread.RemoveAction with the hover key and
    /// hides the tooltip through HideTooltipAlways, so pending hover work tied to this tool is
    /// dropped.
    /// </summary>
    public override void OnDeselectTool()
    {
        HideHighlight();
        RenderThread.RemoveAction(DELETE_TOOL);
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
        Cursor.SetCursor(null, new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.deleteTool.isOn = false;
    }

    public override void OnSelectTool()
    {
        Cursor.SetCursor(SingletonPrefab<Backbone>.instance.resourceManager.GetCursor("cursor_sell"), new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    public override void WhileHovering(Vector2 mousePos)
    {
        var deleteVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (deleteVO != null) {
            ModelThread.Do(DELETE_TOOL, new System.Action(() => {
                var data = deleteVO.GetAssignedObjectData();
                // Hover decides with the CanBeDeleted event value, which defaults to true when
                // unset; Delete applies its own checks on click.
                if (data != null && data.GetWithDefault(Events.CanBeDeleted, true)) {
                    // The shown refund is the object's sell value plus that of each hosted object
                    // that is not an item. For example, a 100 object hosting two non-item objects
                    // worth 20 each shows 140 and switches the text key to sellAndContentsForX;
                    // hosted items add nothing.
                    int refund = ModelThread.model.costData.GetSellValue(data);
                    string tooltip = "sellForX";
                    if (data.hosting != null) {
                        foreach (var hosted in data.hosting.GetObjectsHostedOnMe()) {
                            if (hosted.item == null) {
                                refund += ModelThread.model.costData.GetSellValue(hosted);
                                tooltip = "sellAndContentsForX";
                            }
                        }
                    }
                    // The current tool is checked here and again inside the render action, because
                    // the tool can change while the model and render actions wait to run.
                    if (SingletonPrefab<Backbone>.instance.control.currentTool == instance) {
                        RenderThread.Do(DELETE_TOOL, new System.Action(() => {
                            if (SingletonPrefab<Backbone>.instance.control.currentTool == instance) {
                                SwitchToDeleteMaterial(deleteVO);
                                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get(tooltip, Utility.GetMoneyString(refund)), this);
                            }
                        }));
                    }
                } else {
                    // Objects that fail the check clear both the highlight and this tool's
                    // tooltip.
                    RenderThread.Do(DELETE_TOOL, new System.Action(() => {
                        HideHighlight();
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
                    }));
                }
            }));
        } else {
            HideHighlight();
        }
    }

    public void SwitchToDeleteMaterial(VisualObject deleteVO)
    {
        if (SingletonPrefab<Backbone>.instance.control.currentTool != instance)
        {
            return;
        }
        if (currentlyHovering == deleteVO)
        {
            return;
        }
        HideHighlight();
        currentlyHovering = deleteVO;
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
        // A right click deselects every build tool through the build window rather than setting
        // NoTool directly as MoveTool does.
        if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
        {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
        }
        else
        {
            var selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
            if (selectVO != null)
            {
                // Object data is read on the model thread; Delete then schedules its UI work back
                // onto RenderThread.
                ModelThread.Do(new System.Action(() => {
                    var data = selectVO.GetAssignedObjectData();
                    Delete(data);
                }));
            }
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        var pos = SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0);
        return new Coord(pos);
    }

    internal void Delete(ObjectData o)
    {
        // Floors, walls, entrances, guests, staff and rubbish are ignored without any message. For
        // anything else, CanBeDeleted returns null when deletion is allowed, or a message that
        // goes to the notification box.
        if (o != null && o.floor == null && o.wall == null && o.entrance == null && o.guest == null && o.staff == null && o.rubbish == null)
        {
            var deleteMessage = o.CanBeDeleted();
            if (deleteMessage == null)
            {
                // Objects hosting non-item children need confirmation. The dialog opens only if no
                // gameUI.dialog is already showing, so clicking again while one is open does
                // nothing.
                if (o.hosting != null && o.hosting.HasNonItemChildren())
                {
                    RenderThread.Do(() => {
                        if (SingletonPrefab<Backbone>.instance.gameUI.dialog == null) {
                            CheckThenDelete(o);
                        }
                    });
                }
                else {
                    // Direct path: the highlight and sound are handled on the render thread, and
                    // the removal itself is then queued back onto the model thread.
                    RenderThread.Do(() => {
                        HideHighlight();
                        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("sell_object"));
                        ModelThread.Do(() => {
                            ManualDeleteModelThread(o);
                        });
                    });
                }
            } else {
                RenderThread.Do(() => {
                    SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(deleteMessage, null);
                });
            }
        }
    }

    private void CheckThenDelete(ObjectData o)
    {
        // Three styles are opened around building the dialog and closed by the three CloseStyle
        // calls below; the counts must stay matched.
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.MainMenu);
        UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
        // Cancel has no action. Confirm removes the highlight, queues ManualDeleteModelThread,
        // plays the sell sound and clears gameUI.dialog so a later confirmation can open.
        SingletonPrefab<Backbone>.instance.gameUI.Add(out SingletonPrefab<Backbone>.instance.gameUI.dialog)
            .Title(SS.Get("confirmSellTitle"))
            .Text(SS.Get("confirmSellText"))
            .FlatTextButton(SS.Get("cancel"))
            .FlatTextButton(SS.Get("confirmSell"), new System.Action(() => {
                HideHighlight();
                ModelThread.Do(new System.Action(() => {
                    ManualDeleteModelThread(o);
                }));
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("sell_object"));
                SingletonPrefab<Backbone>.instance.gameUI.dialog = null;
            }), true)
            .Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
        // Pending hover render actions are dropped, and the tooltip is hidden after a 0.05 s delay
        // so it does not remain over the dialog.
        RenderThread.RemoveAction(DELETE_TOOL);
        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.05f, () => {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
        }));
    }

    internal void ManualDeleteModelThread(ObjectData o)
    {
        refundByMoneyType.Clear();
        // The main object's refund seeds the total for its money type, and hosted non-item objects
        // add to the total for their own money type. All totals are gathered before RemoveObject
        // is called.
        refundByMoneyType[ModelThread.model.costData.GetMoneyType(o.GetSpec())] = ModelThread.model.costData.GetSellValue(o);
        if (o.hosting != null)
        foreach (var hosted in o.hosting.GetObjectsHostedOnMe()) {
            if (hosted.item == null) {
                refundByMoneyType[ModelThread.model.costData.GetMoneyType(hosted.GetSpec())] += ModelThread.model.costData.GetSellValue(hosted);
            }
        }
        ModelThread.model.RemoveObject(o);

        // Pays one money change per money type, each 0.4 s after the previous one. With two money
        // types, the first is applied at delay 0 and the second at 0.4.
        float delay = 0f;
        foreach (var pair in refundByMoneyType) {
            ModelThread.model.playerData.resources.ChangeMoneyAtMouse(pair.Value, pair.Key, delay);
            delay += 0.4f;
        }

        refundByMoneyType.Clear();
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
        });
    }
}
/// <summary>
/// Tool with no select or deselect behaviour; it has only the camera and pointer handling inherited
/// from MouseTool.
/// </summary>
public class FirstPersonTool : MouseTool
{

    private static FirstPersonTool _instance;
    public static FirstPersonTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FirstPersonTool();
            }
            return _instance;
        }
    }

    private FirstPersonTool()
    {

    }

    public override void OnDeselectTool()
    {
    }

    public override void OnSelectTool()
    {
    }
}
/// <summary>
/// A key with an optional modifier name, compared by value in Equals, == and GetHashCode.
/// </summary>
public class KeyCombination : System.IEquatable<KeyCombination>
{
    public KeyCode key;
    public string mod;

    public KeyCombination(KeyCode k, string m)
    {
        this.key = k;
        this.mod = m;
    }

    /// <summary>
    /// mod stays null here; two null mods compare equal, and a null mod adds 0 to the hash.
    /// </summary>
    public KeyCombination(KeyCode k)
    {
        this.key = k;
    }

    public KeyCombination() {}

    public bool Equals(KeyCombination other)
    {
        if (other is null) return false;
        return key == other.key && mod == other.mod;
    }

    public override int GetHashCode()
    {
        // The modifier's hash is multiplied by 3739 and added to the key's hash; a null modifier
        // contributes 0, which matches Equals treating two null mods as equal.
        return key.GetHashCode() + (mod?.GetHashCode() ?? 0) * 3739;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as KeyCombination);
    }
    public static bool operator==(KeyCombination one, KeyCombination two) {
        // If either side is null, object.Equals returns true only when both are null, so Equals is
        // never called on a null instance.
        if (one is null || two is null) return object.Equals(one, two);
        return one.Equals(two);
    }
    public static bool operator!=(KeyCombination one, KeyCombination two) {
        return !(one == two);
    }

	public override string ToString()
	{
        // Each part is lowercased with ToLowerInvariant and passed through
        // Utility.GetUppercaseFirst; with a modifier, the parts are joined as mod, " + ", key.
        if (mod == null) return Utility.GetUppercaseFirst(key.ToString().ToLowerInvariant());
        return Utility.GetUppercaseFirst(mod.ToLowerInvariant()) + " + " + Utility.GetUppercaseFirst(key.ToString().ToLowerInvariant());
	}
}
