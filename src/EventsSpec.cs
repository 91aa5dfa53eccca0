/// <summary>
/// Each value is the key string used when raising or registering the event. Where a comment sits
/// above a field, it gives the payload or result type.
/// </summary>
public static class EventsSpec
{
    //These are for spec derived events only

    // Standard events

    public static string GetSpecId = "GetSpecId";


    /// <summary>
    /// Unlike most entries here, this one has no note about a payload or result type.
    /// </summary>
    public static string AfterAllLoad = "AfterAllLoad";

    // Returns VOTraits
    public static string GetTraits = "GetTraits";


    // Returns PointsSpec 
    public static string GetPoints = "GetPoints";

    // Returns VisualObject
    public static string GetVOID = "GetVOID";

    // takes VisualObject argument
    public static string CreateVO = "CreateVO";

    public static string EditVisualObject = "EditVisualObject";

    // Returns Vector3
    public static string GetCenter = "GetCenter";

    // Returns Vector3
    public static string GetModelOffset = "GetModelOffset";

    // Return Vector3
    public static string GetScaleVector = "GetScaleVector";

    // Returns Bool
    public static string AlwaysReloadModel = "AlwaysReloadModel";

    // Return float
    public static string GetGUIScale = "GetGUIScale";

    // Return float
    public static string GetGUIRotation = "GetGUIRotation";

    // Return floats x, y, z
    public static string GetGUIOffset = "GetGUIOffset";

    // Returns float
    public static string GetHueShift = "GetHueShift";

    /// <summary>
    /// No result type is noted for this event, so check the handler before relying on what it
    /// returns.
    /// </summary>
    public static string IsTileHider = "IsTileHider";

    // Returns A LIST of Sticker Ids that VOs can be assigned
    public static string GetStickers = "GetStickers";

    // Returns a list of animals as copy, so they can they be changed
    public static string GetAnimalStats = "GetAnimalStats";

    // Same as above, but for the FULL GROWN onet..
    public static string GetAnimalStatsFullyGrown = "GetAnimalStatsFullyGrown";

    // returns PumpSpec
    public static string GetPumpRange = "GetPumpRange";

    // return bool
    // Talks to things that need to go under a host, such as animals
    public static string CanConnectTo = "CanConnectTo"; 

    // return Vector3 
    // Talks to things that need to go under a host, such as animals
    public static string GetCostMultiplierByHost = "GetCostMultiplierByHost";

    // Returns a float from 0 to 4;
    public static string GetAccessHeight = "GetAccessHeight";

    // Vectors as THOUGHT
    public static string AddContext = "GetContext";

    // Thoughts as THOUGHT
    public static string IsNeedsInfoButtonUpdateOnRankUp = "IsNeedsInfoButtonUpdateOnRankUp";

    // float
    public static string GetUIAnimationSpeed = "GetUIAnimationSpeed";

    // bool as THoguht
    public static string DontShowCostObjectInfoButton = "DontShowCostObjectInfoButton";

    /// <summary>
    /// No result type is noted here either. The value is the plain event name.
    /// </summary>
    public static string PrestigeEnjoyChance = "PrestigeEnjoyChance";

    // string 
    public static string GetUniqueThoughtCode = "GetUniqueThoughtCode";

    // int
    public static string GetExtraVersionPrestigeValue = "GetExtraVersionPrestigeValue"; 

    // string
    public static string GetExtraVersionThoughtCode = "GetExtraVersionThoughtCode";

    // ThoughtCategory
    public static string GetThoughtCategory = "GetThoughtCategory";

    // bool 
    public static string IsRotatable = "IsRotatable";

    // float
    public static string GetWrapAngle = "GetWrapAngle";

    // List<GridHandler.ID>
    public static string GetOccupancyLayers = "GetOccupancyLayers";

    // float
    public static string GetVolume = "GetVolume";

    // float
    public static string GetMaxVolume = "GetMaxVolume";
}
