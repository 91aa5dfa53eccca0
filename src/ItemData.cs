using System; using System.Collections; using System.Collections.Generic;
using System.Linq;using Newtonsoft.Json;using UnityEngine;using UnityEngine.UI;

/// <summary>
/// howMany is the stack count held in this one object. A stack that reaches 0 through Consume, or
/// is loaded at 0, is removed from the model.
/// </summary>
public class ItemData : ObjectDataChild {

    // Item position is where in the ItemBoxSpec.cs ItemPositions array it is. However we have to add 1 so we don't get null position.
    public int itemPosition = 0;
    public int useTimer = 0;
    public int howMany = 0; // For object types that display a pattern; howMany is the fullness
    public int fromUID = 0; // For items that require other objects (e.g. pills require water coolers); store which object the pill came from

    ItemSpec spec;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
        o.RegisterGet<string, string>(this, Events.ConvertAnimation, ConvertAnimation);
        o.RegisterGet<string, string>(this, Events.GetPatternForMesh, GetPatternForMesh);
        o.RegisterGet<string, bool>(this, Events.IsMeshHidden, IsMeshHidden);
        o.RegisterDo(this, Events.AfterBeingAttached, AfterBeingAttached);
        o.RegisterDo<ObjectData>(this, Events.AfterBeingDetached, AfterBeingDetached);
        o.RegisterGet<bool>(this, Events.GetDisableCollider, GetDisableCollider);
		o.RegisterGet<bool>(this, Events.DontShowInContentsGrid, DontShowInContentsGrid);
        // The item spec is cached once here, and every callback below reads it.
        spec = o.GetSpec().item;
    }

    private void Load() {
        if (howMany == 0) {
            // If we cheated or have wierd saves, trying to load this item with 0 items in it - remove it from the game instead.
            o.model.RemoveObject(o);
        }
    }

    private void PostAssignToGameScene() {
        if (o.hosting.hostObject != null) {
            if (spec.hideWhenHostedByTag != null && o.hosting.hostObject.HasOneOfTags(spec.hideWhenHostedByTag)) {
                // e.g. we don't want the bowls of food showing on the sheep's livestock pen, because there's a 'feed' on there already.
                // A bit wacky but I suppose it works without making the sheep feed thing into a whole module.
                o.RemoveFromGameWorld(false);
            } else {
                if (o.hosting.hostObject.itemBox != null) {
                    o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("home"));
                }
            }
        }
        // If we've been created as an item in a fixed position, set the offset and rotation
        if (itemPosition != 0 && o.hosting.hostObject != null && o.hosting.hostObject.itemBox != null && o.hosting.hostObject.GetSpec().itemBox.itemPositions != null) {
            float[] positionOffset = o.hosting.hostObject.GetSpec().itemBox.itemPositions[itemPosition-1];
            o.contained.offset[0] = Quaternion.Euler(0, o.hosting.hostObject.Get<int>(Events.GetAngle),0) * new Vector3(positionOffset[0], positionOffset[1], positionOffset[2]);
            o.contained.rotation[0] = Quaternion.Euler(positionOffset[4], positionOffset[3] + o.hosting.hostObject.Get<int>(Events.GetAngle), positionOffset[5]);
            o.contained.ManuallyUpdateViewPosition();
        }
    }

    private void PostEditVisualObject(VisualObject vo) {
        // Most items are tiny so having a clickable hitbox is actually a bit rubbish, because it doesn't scale with the size
        vo.boxCollider.enabled = false;
    }

    internal bool IsDroppedOnFloor()
    {
        return spec.droppedOnFloor;
    }

    internal ObjectSpec GetRubbishSpec()
    {
        return Backbone.instance.store.allObjectSpecs[spec.rubbishSpec];
    }

    internal void SetPosition(int p)
    {
        // Slot 0 is stored as 1 and read back as itemPositions[0].
        itemPosition = p + 1; // Position actually is pos + 1 so we don't have a default 0 which isn't a token position
        PostAssignToGameScene();
    }

    /// <summary>
    /// Moving into an item box always hands over the whole stack, whatever transferAmount is.
    /// Otherwise a transfer of at least howMany moves or merges the whole stack, and a smaller one
    /// splits it. fromUID records the box an item left, so ReturnItem can send it back.
    /// </summary>
    internal void ChangeOwner(ObjectData newOwner, int transferAmount) {
        if (newOwner.itemBox != null) {
            newOwner.itemBox.RefillItem(o.GetSpec().id, false, false, howMany);
            o.model.RemoveObject(o);
        } else {
            ObjectData existing = GetItemOnHost(newOwner, o.GetSpec().id);
            if (transferAmount >= howMany) {
                if (existing == null) {
                    // Cleared first; it is set again only when the item leaves an item box.
                    fromUID = 0;
                    // The source box is read while still attached, before DetachFromHost below.
                    if (o.hosting.hostObject.itemBox != null) {
                        fromUID = o.hosting.hostObject.uid;
                        o.model.tasking.UpdateTaskAccessibility();
                    }
                    o.hosting.DetachFromHost();
                    o.Do<ObjectData>(Events.AttachToHost, newOwner);
                    // Keeps the old box's slot from being applied on the new host.
                    itemPosition = 0; // Unset item position :)
                    if (!o.inGameWorld)  {
                        // This can happen if we've carried an item into the day, because items don't normally destroy and rebuild their view when attaching to a new host.
                        o.AddToGameWorld(true); // We should become a nomad, but in this case it doesn't matter since we're about to add ourselves straight to a host
                    } else {
                        o.PostAssignToGameScene(); // For if we've come from an itembox, it needs updating etc. plus most objects should update their visuals in this method - though the more kosher way would be to have a VisualObject view counterpart that I could trigger to create all the PortableParticles children
                    }
                }
                else {
                    // Merge into a stack of the same spec already on the new owner; this object is
                    // then removed.
                    existing.item.howMany += howMany;
                    if (o.hosting.hostObject.itemBox != null) {
                        existing.item.fromUID = o.hosting.hostObject.uid;
                        o.model.tasking.UpdateTaskAccessibility();
                    }
                    o.model.RemoveObject(o);
                }    
            } else {
                if (existing == null) {
                    // Partial transfer: this object stays on its current host with the remainder.
                    ObjectData o2 = o.model.CreatePlaceableOnHostDirect(newOwner, o.GetSpec(), true);
                    o2.item.howMany = transferAmount;
                    if (o.hosting.hostObject.itemBox != null) {
                        o2.item.fromUID = o.hosting.hostObject.uid;
                    }
                } else {
                    existing.item.howMany += transferAmount;
                    if (o.hosting.hostObject.itemBox != null) {
                        existing.item.fromUID = o.hosting.hostObject.uid;
                    }
                }
                howMany -= transferAmount;
            }
        }
    }

    /// <summary>
    /// Takes at most howMany and returns the amount taken. With howMany 3 and a request of 5 it
    /// returns 3 and removes the object.
    /// </summary>
    private int Consume(int consumeHowMany)
    {
        int result = Mathf.Min(howMany, consumeHowMany);
        howMany -= result;
        if (howMany <= 0) {
            o.model.RemoveObject(o);
        }
        return result;
    }

    private bool IsOfClass(string itemClass) {
        return spec.itemClass != null && spec.itemClass == itemClass;
    }

    /// <summary>
    /// Each call advances useTimer by the game speed. The mood boost is applied on the first call
    /// only, while useTimer is still 0. Items without a boost moodlet, or not held by a guest, are
    /// never used up here.
    /// </summary>
    internal void UseItem() {
        if (spec.boostMoodlet != GuestData.Moodlet.None) {
            GuestData g = o.hosting.hostObject.guest;
            if (g != null) {
                if (useTimer == 0) {
                    // First time using here's our now boosted moodlet.
                    GuestData.Moodlet m = spec.boostMoodlet;
                    g.moodlets[m] = spec.boostValue;
                    // The current moodlet is cleared only if the boost left it at 0 or above.
                    if (g.moodlets[m] >= 0 &&  g.currentMoodlet == m) {
                        // If we've fulfilled our neediest moodlet then we should reset our current moodlet to the next neediest. The rule is only moodlets above 0 can be a current moodlet.
                        g.currentMoodlet = GuestData.Moodlet.None;
                    }
                }
                useTimer += ModelThread.GetGameSpeed();
                if (useTimer >= spec.consumptionTime) {
                    if (g.moodDelay > 0) {
                        useTimer -= ModelThread.GetGameSpeed(); // Don't 'use up' the food yet if we need to wait for moodDelay, this will stop this block of code being run until moodDelay = 0
                        return;
                    }
                    // Droppable items wait until consumptionTime plus dropTime before they are
                    // removed.
                    if (spec.droppedOnFloor) {
                        if (useTimer >= spec.dropTime + spec.consumptionTime) {
                            // Only drop on the floor once
                            if (o.hosting.hostObject.free == null || o.hosting.hostObject.free.move == null || o.hosting.hostObject.free.move.currentPathfind == null) {
                                // But drop it when we're stationary because it looks rubbish when you can see them still rummaging.
                                if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetGuestDropLitterChance() && o.hosting.hostObject.inGameWorld) {
                                    // Ah, but if you or something omits to clean this up it gets all messy
                                    Vector3 itemPos = o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
                                    int itemHeight = o.hosting.hostObject.Get<int>(Events.GetPositionHeight);
                                    ObjectData litterObject = o.model.CreateFree(GetRubbishSpec().id, new Coord(itemPos), 0);
                                    // On odd heights the litter is snapped to whole x and z.
                                    if (itemHeight.IsOdd()) {
                                        itemPos.x = Mathf.RoundToInt(itemPos.x);
                                        itemPos.z = Mathf.RoundToInt(itemPos.z);
                                    }
                                    litterObject.free.SetPosition(itemPos);
                                    litterObject.Do(Events.ViewRotationUpdated, Quaternion.Euler(0f, o.model.RandomRange(0, 360), 0f));
                                    // The guest records the litter it dropped.
                                    g.litterEncountered.Add(litterObject.uid);

                                    if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetGuestLitterThoughtChance()) {
                                        g.AddThought(-1, SS.Get("cantFindBin"), "Facility", o.hosting.hostObject.GetCountsAsSpec().GetModifiedId());
                                    }

                                }
                                // Removed whether or not litter was dropped. While the host is
                                // pathfinding nothing happens, and later calls retry.
                                o.model.RemoveObject(o);
                            }
                        }

                    } else {
                        o.model.RemoveObject(o);
                    }
                }
            }
        }
    }

    internal bool IsReadyToBin()
    {
        // True once useTimer reaches consumptionTime, before the drop delay has passed.
        return spec.droppedOnFloor && !(useTimer < spec.consumptionTime);
    }
    
    // External method for ItemSpec.ConvertAnimation which make things look like the items are actually being used
    public string ConvertAnimation(string animationId) {
        return spec.ConvertAnimation(animationId);
    }

    // External method for ItemSpec.GetPatternForMesh which updates pattern textures if we want
    public string GetPatternForMesh(string meshName) {
        return spec.GetPatternForMesh(meshName);
    }

    private bool IsMeshHidden(string mesh) {
        return spec.hideHostMeshes != null && spec.hideHostMeshes.Contains(mesh);
    }
    private void AfterBeingAttached() {
        if (NeedsVORefresh(o.hosting.hostObject)) {
            // The host's visual object is rebuilt on the render thread, so its pattern and hidden
            // meshes reflect the item now on it.
            RenderThread.Do(delegate {
                // If we need to refresh the visual object of the host object do so using our own callbacks.
                VisualObject vo = o.hosting.hostObject.GetVisualObject();
                o.hosting.hostObject.Do(Events.EditVisualObject, vo);
                o.hosting.hostObject.Do(Events.PostEditVisualObject, vo);
            });
        }
    }

    private void AfterBeingDetached(ObjectData oldHostObject) {
        // The host is taken from the argument, since this item is no longer hosted by it.
        if (NeedsVORefresh(oldHostObject)) {
            RenderThread.Do(delegate {
                // If we need to refresh the visual object of the host object do so using our own callbacks.
                VisualObject vo = oldHostObject.GetVisualObject();
                oldHostObject.Do(Events.EditVisualObject, vo);
                oldHostObject.Do(Events.PostEditVisualObject, vo);
            });
        }
    }

    private bool NeedsVORefresh(ObjectData hostObject) {
        // && binds tighter than ||, so these are two separate conditions, each checking hostObject
        // for null.
        return spec.setPatternTextureOfMesh != null && hostObject != null && hostObject.GetSpec().hosting.childrenCanAffectPatternTextures || // If they use AdjustCleanlinressByDistance which can set textures of pattern meshes, or 
            spec.hideHostMeshes != null && hostObject != null && hostObject.GetSpec().hosting.childrenCanHideMeshes; // if they use hideHostMeshes to hide other meshes on the object they're placed on
    }

    public bool CountsAsItem(string item) {
        // Matches the item's own spec id or its countsAsTaskItem alias.
        return o.specId == item || spec.countsAsTaskItem == item;
    }

    public void ReturnItem() {
        ObjectData host = o.model.GetObjectByUID(fromUID);
        if (host != null) {
            // int.MaxValue always takes the whole-stack branch of ChangeOwner. If no object is
            // found for fromUID, the item is removed instead.
            ChangeOwner(host, int.MaxValue);
        } else {
            o.model.RemoveObject(o);
        }
    }

    private bool GetDisableCollider() {
        return true;
    }
	private bool DontShowInContentsGrid() {
		return true;
	}

	// Not an event but something which can be run from a host object's event, e.g. HandleFlatPackMilk
	public static void ConsumeItemOfTypeOnHost(ObjectData hostObject, string item, int consumeHowMany) {
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.specId == item) {
				consumeHowMany -= o.item.Consume(consumeHowMany);
				if (consumeHowMany <= 0) {
					return;
				}
            }
        }
    }

    /// <summary>
    /// Sums across all matching stacks; 0 when none.
    /// </summary>
    public static int GetItemCountOnHost(ObjectData hostObject, string item) {
        int result = 0;
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.specId == item) {
                result += o.item.howMany;
            }
        }
        return result;
    }

	internal static bool DoesHostHaveItem(ObjectData hostObject, string item) {
		foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (o.item != null && o.specId == item) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The task lookups also accept countsAsTaskItem aliases and return the first match in hosting
	/// order.
	/// </summary>
	internal static ObjectData GetItemOnHostForTask(ObjectData taskfinder, string item) {
		foreach (ObjectData o in taskfinder.hosting.GetObjectsHostedOnMe()) {
			if (o.item != null && o.item.CountsAsItem(item)) {
				return o;
			}
		}
		return null;
	}
	internal static bool DoesHostHaveItemForTask(ObjectData taskfinder, string item) {
		foreach (ObjectData o in taskfinder.hosting.GetObjectsHostedOnMe()) {
			if (o.item != null && o.item.CountsAsItem(item)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A null itemClass never matches, because IsOfClass needs a non-null class on the spec.
	/// </summary>
	internal static bool DoesHostHaveItemOfClass(ObjectData hostObject, string itemClass) {
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.item.IsOfClass(itemClass)) {
                return true;
            }
        }
        return false;
    }

    internal static ObjectData GetItemOnHost(ObjectData hostObject, string item) {
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.specId == item) {
                return o;
            }
        }
        return null;
    }

    internal static ObjectData GetItemOfClassOnHost(ObjectData hostObject, string itemClass) {
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.item.IsOfClass(itemClass)) {
                return o;
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first matching item is returned.
    /// </summary>
    internal static void ReturnItemOfClass(ObjectData hostObject, string itemClass) {
        foreach (ObjectData o in hostObject.hosting.GetObjectsHostedOnMe()) {
            if (o.item != null && o.item.IsOfClass(itemClass)) {
                o.item.ReturnItem();
                return;
            }
        }
    }
}
