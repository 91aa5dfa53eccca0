/*
 * Toggle for one accessory in AccessoryGrid. Setup shows the item model and sets the on state from
 * Data.assigned, a click passes the new state to the staff object's AssignAccessory, and hovering
 * shows a tooltip saying whether the accessory is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AccessoryToggle : FlatModelToggleButton
{
    public override void CreateUI()
    {
        base.CreateUI();

        Add(out image).Anchor(UIAnchor.FullStretch).Offset(4).Finish();

        SetOnClick(OnClick);

        SetOnPointerEnter(ShowTooltip);
        SetOnPointerExit(HideTooltip);
    }

    internal void Setup(AccessoryGrid.Data d, ObjectData staffObject)
    {
        if (d.itemSpec != null)
        {
            Model(d.itemSpec);
            image.gameObject.SetActive(false);

        }
        
        // Taken from the snapshot made when the grid list was built.
        isOn = d.assigned;
        
        data = d;
        this.staffObject = staffObject;
    }
    
    public override void Style()
    {
       OpenStyle(StyleSheet.AccessoryToggle);
       base.Style();
       CloseStyle();
    }

    private void OnClick(bool v)
    {
       if (staffObject != null && data != null)
       {
           if (data.itemSpec != null)
           {
               ModelThread.Do(() =>
               {
                   staffObject.staff.AssignAccessory(data.itemSpec.id, v);
               });
               
           }

           // data.assigned still holds the state from before the click, so flipped is set around
           // ShowTooltip to report the state after the click.
           flipped = true;
           ShowTooltip();
           flipped = false;
       }
    }

    private void ShowTooltip()
    {
        if (data != null && data.itemSpec != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(
                SS.Get("currently" + GetAllowedInsert() + "Tooltip", SS.Get(data.itemSpec.id).ColoriseText(data.itemSpec.item.color),
                    SS.Get(data.itemSpec.id + ".effect").ColoriseText(data.itemSpec.item.color)), this, allowClicks: false);
        }
    }

    private string GetAllowedInsert()
    {
        // XOR of the stored state and flipped: assigned false with flipped true gives "Assigned",
        // so the key becomes currentlyAssignedTooltip.
        bool temp = data.assigned ^ flipped;
        return temp ? "Assigned" : "NotAssigned";
    }
    
    private void HideTooltip()
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

    
    private AccessoryGrid.Data data;
    private ObjectData staffObject;
    private ImageWrapper image;
    private bool flipped;
}
