/// <summary>
/// Button showing the accessory assigned to a staff member, plus an icon when it is assigned but
/// not held by that staff member. SetStaff and HoverOver each check whether the staff object holds
/// the accessory. Only if it does not, they check whether any dispenser in the game world holds
/// one, then apply the result inside RenderThread.Do. SetStaff stores the staff object that the
/// click and hover-over handlers read, and until it is called they do nothing. Clicking opens the
/// staff member's object window and sends it Events.OpenOnAdvanced.
/// </summary>
public class AccessoryPanel : FlatModelButton
{
    public override void CreateUI()
    {
        // open new element as button that get as much space as possible and add accessory name and image inside the button
        OpenStyle(StyleSheet.AccessoryPanel);
        base.CreateUI();
        CloseStyle();
        // Overlay icon, visible only when an accessory is assigned but not equipped.
        Add(out assignedNotEquippedIcon)
            .Anchor(0.05f, 0.3f, 0.7f, 0.95f)
            .Finish();

        OnClick(OpenStaffAdvancedTab);
        OnHoverOver(HoverOver);
        OnHoverOut(HoverOut);
    }
    
    public void SetStaff(ObjectData o)
    {
        currentStaff = o;

        var accessory = o.staff.assignedAccessory;

        bool equipped = false;
        bool available = false;
        if (accessory != null)
        {
            equipped = ItemData.DoesHostHaveItem(o, accessory);
            // Dispensers are searched only when the staff member does not hold the accessory;
            // otherwise available stays false and goes unused.
            if (!equipped)
            {
                available = AtLeastOneInAquarium(accessory);
            }
        }
        
        RenderThread.Do(() =>
        {
            // Skips the update if the panel has been destroyed by the time this lambda runs.
            if (IsDestroyed())
            {
                return;
            }

            if (accessory != null)
            {
                Model(accessory);
                Text(SS.Get(accessory));

                if (!equipped)
                {
                    // Assigned but not held: the model is desaturated, and the icon shows
                    // assign_v06 if some dispenser in the world has one, or prevent_v02 if none
                    // does.
                    Desaturate();
                    assignedNotEquippedIcon.gameObject.SetActive(true);
                    if (available)
                    {
                        assignedNotEquippedIcon.BackgroundImage("assign_v06");
                    }
                    else
                    {
                        assignedNotEquippedIcon.BackgroundImage("prevent_v02");  
                    }
                }
                else
                {
                    Resaturate();
                    assignedNotEquippedIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                // No accessory assigned: the model is cleared and a fixed label is shown.
                Clear();
                Text(SS.Get("staffPanel.noAccessoryAssigned"));
                assignedNotEquippedIcon.gameObject.SetActive(false);

            }
        });
    }
    

    private bool AtLeastOneInAquarium(string assignedAccessory)
    {
         var aquaDispenser = ModelThread.model.GetObjectsByTag("accessoryDispenser");
         var inuse = false;
         foreach (var a in aquaDispenser)
         {
             // A dispenser counts only if it holds the item and is in the game world; the loop
             // stops at the first match.
             if (ItemData.DoesHostHaveItem(a, assignedAccessory) && a.inGameWorld)
             {
                 inuse = true;
                 break;
             }
         }

         // The list is returned to its pool after the scan, so it must not be read past this
         // point.
         aquaDispenser.ReturnToListPool();
         return inuse;
    }

    private void OpenStaffAdvancedTab()
    {
        if (currentStaff != null)
        {
            ObjectWindow accessoriesTab = SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(currentStaff);
            // OpenWindow may return null, and then no event is sent.
            if (accessoriesTab != null)
            {
                accessoriesTab.Do(Events.OpenOnAdvanced);
            }
        }
    }

    private void HoverOut()
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

    private void HoverOver()
    {
        if (currentStaff != null)
        {
            // The tooltip reference is set first; the text itself is queued later through
            // SetTooltipLater.
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
            var accessory = currentStaff.staff.assignedAccessory;

            bool equipped = false;
            bool available = false;
            if (accessory != null)
            {
                equipped = ItemData.DoesHostHaveItem(currentStaff, accessory);
                if (!equipped)
                {
                    available = AtLeastOneInAquarium(accessory);
                }
            }
            
            ModelThread.Do(() =>
            {
                RenderThread.Do(() =>
                {
                    if (accessory != null)
                    {
                        var itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[accessory];
                        // Chooses one of three message keys: equipped, assigned with one
                        // available, or not available. Each is formatted with the accessory name
                        // and its effect text coloured in the item's colour.
                        if (equipped)
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get("staffPanel.accessoryEquipped",
                                SS.Get(accessory), SS.Get(accessory+".effect").ColoriseText(itemSpec.item.color)), this);
                        }
                        else
                        {
                            if (available)
                            {
                                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get("staffPanel.accessoryAssigned",
                                    SS.Get(accessory), SS.Get(accessory+".effect").ColoriseText(itemSpec.item.color)), this);
                            }
                            else
                            {
                                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get("staffPanel.accessoryNotAvailable",
                                    SS.Get(accessory), SS.Get(accessory+".effect").ColoriseText(itemSpec.item.color)), this);
                            }
                        }
                    }
                    else
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get("staffPanel.noAccessoryAssignedTooltip"), this);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Shown only in the assigned-but-not-equipped case.
    /// </summary>
    private ImageWrapper assignedNotEquippedIcon;
    /// <summary>
    /// Last staff object passed to SetStaff; null until then, which disables click and hover-over.
    /// </summary>
    private ObjectData currentStaff;
}
