using System; using System.Collections; using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spec for an object that can be held, moved and consumed; its per-object state is ItemData.
/// </summary>
public class ItemSpec : AbstractObjectSpec
{
    public int delay = 0; // How long it takes to deliver - set to 0 to deliver immediately
    public int howManyInPack = 50;
    /// <summary>
    /// Non-consumable items make a box non-consumable only when every item in it is.
    /// </summary>
    public bool nonConsumable = false; // Some objects are just used instead of consumed, like books
    public float itemValue = 0f; // For items that may be placed in boxes this determines the monetary value of the item
	public ResourceData.MoneyType resourceType = ResourceData.MoneyType.AnimalFood; // Determines which resource is used in particular cases, e.g. Fishtank's water costs a different currency to animal food or monkey food, even though they use the same quota.

	public string color = null;
    public int boostValue = 0; // When the item is consumed, what the guest's boosted moodlet is set to
    public GuestData.Moodlet boostMoodlet = GuestData.Moodlet.None; // Which moodlet does it boost?
    public int consumptionTime = 0; // How long it takes to consume an item
    /// <summary>
    /// Counted on the same timer as consumptionTime, so the drop comes at consumptionTime plus
    /// dropTime.
    /// </summary>
    public int dropTime = 0; // after how many consumation units will our items be dropped on the floor?
    public bool droppedOnFloor = false; // does it get dropped on the floor as rubbish when we finish eating?
    public string rubbishSpec = null; // what will it turn into?
    public int giftShopValue = 0; // Determines how much this is worth on the gift shop screen where we choose the most profitable things to build
    public bool dontScaleCost = false;
    public string itemClass = null; // can reference this class in the spec tasks
    public string countsAsTaskItem = null; // Items count as themselves AND something else, e.g. Soaked Arm counts as a normal arm
    public int animalDifficulty = 0;
    public Dictionary<string,string> convertAnimation = null; // Some items e.g. the skipping rope have to be run with particular animations - to do it, set animations on the ITEM not the OBJECT that hosts it
    public Dictionary<string, string> setPatternTextureOfMesh = null; // Some items need to manipulate the VisualObject of the livestock pen, e.g. so we can tell how many bowls of food there's still left
    public HashSet<string> hideWhenHostedByTag = null; // This item won't show when hosted by an object with any one of these tags
    public HashSet<string> hideHostMeshes = null; // Items can hide parts of other meshes, e.g. Grain Twist hides the arm in various states of use

    /// <summary>
    /// Every item spec gets this rough size and first-person hiding before Load runs.
    /// </summary>
    public override void PreLoad(ObjectSpec spec)
    {
        spec.fbx.manualRoughSize = 1.5f; 
        spec.fbx.canBeHidden1stPerson = true;
    }

    public override void Load(ObjectSpec spec)
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.item == null)
        {
            o.item = new ItemData();
        }
    }

    internal bool IsGiftShopItem() {
        // Any item without a boost moodlet counts as a gift shop item.
        return boostMoodlet == GuestData.Moodlet.None;
    }

    /// <summary>
    /// Ids with no mapping, or no map at all, are returned unchanged.
    /// </summary>
    internal string ConvertAnimation(string animationId) {
        string anim;
        if (convertAnimation != null && convertAnimation.TryGetValue(animationId, out anim)) {
            return anim;
        }
        return animationId;
    }

    /// <summary>
    /// Returns null when there is no override, unlike ConvertAnimation, which echoes its input.
    /// </summary>
    internal string GetPatternForMesh(string mesh) {
        string pattern;
        if (setPatternTextureOfMesh != null && setPatternTextureOfMesh.TryGetValue(mesh, out pattern)) {
            return pattern;
        }
        return null;
    }
}
