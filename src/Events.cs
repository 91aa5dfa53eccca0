/// <summary>
/// Holds the string keys under which objects register and raise events and queries through
/// RegisterDo, RegisterGet, Do and Get, as the data classes here use them. Most values equal their
/// field names, but several differ, so a key should be referred to by its field rather than by its
/// text. The groups cover the object life cycle, the day, scene assignment, hosting, visuals,
/// movement, attraction and score, eating, staff tasks, connected systems and the dropdown walls
/// feature.
/// </summary>
public static class Events {
	//in order u should do

	public static string OnScenarioCreate = "OnScenarioCreate"; //from meta

	/// <summary>
	/// Per the tags, a new object gets Create, Init, PostInit and PostInit2, while a loaded one
	/// gets Load and PostLoad, with PreLoad listed ahead of Load.
	/// </summary>
	public static string Create = "Create"; //only on creation
	public static string PreLoad = "PreLoad";
	/// <summary>
	/// EntranceData rebuilds its waiting queue from saved uids here.
	/// </summary>
	public static string Load = "Load"; //only on load
	public static string Init = "Init"; //only on creation
	/// <summary>
	/// EntranceData adds missing skirt objects here, and EelMovementData drops itself if its spec
	/// section is gone.
	/// </summary>
	public static string PostLoad = "PostLoad"; //only on load
	public static string PostInit = "PostInit"; //only on creation
	public static string PostInit2 = "PostInit2"; //only on creation
	public static string ReturnedToPreviousPosition = "ReturnedToPreviousPosition";
	public static string AddedToGameWorld = "AddedToGameWorld";
	public static string UpdateWhilePaused = "UpdateWhilePaused";
	/// <summary>
	/// DropawayData clears its drop state and neighbour caches on this event.
	/// </summary>
	public static string RemovedFromGameWorld = "RemovedFromGameWorld";
	public static string Remove = "Remove";

	/// <summary>
	/// The value is "EndOfDay", not the field name.
	/// </summary>
	public static string PreDaySummary = "EndOfDay";
	public static string PreDaySummary2 = "PreDaySummary2";
	public static string NewDay = "NewDay";
	public static string GenerateNewDayTask = "GenerateNewDayTask";
	public static string AfterGeneratingNewDayTasks = "AfterGeneratingNewDayTasks";
	public static string HomeTime = "HomeTime";
	public static string PostHomeTime = "PostHomeTime";

	public static string OpenDoors = "OpenDoors"; //unused from now

	public static string AssignToGameScene = "AssignToGameScene"; //applied to all immobiles and staff
	/// <summary>
	/// DropawayData and EelMovementData register for this to apply their UI-driven or saved state
	/// once the object is in the scene.
	/// </summary>
	public static string PostAssignToGameScene = "PostAssignToGameScene"; //applied to all immobiles
	public static string PostAssignToGameScene2 = "PostAssignToGameScene2"; //applied to all immobiles
	public static string PreUnassignToGameScene = "PreUnassignToGameScene";
	public static string UnassignToGameScene = "UnassignToGameScene";
	public static string PostUnassignToGameScene = "PostUnassignToGameScene"; //called straight after PreUnassign

	public static string BoundsNumberUpdated = "BoundsNumberUpdated";
	/// <summary>
	/// The value is "PlaceAtCoord".
	/// </summary>
	public static string PlaceAtCoordWithAngle = "PlaceAtCoord"; //free command
	/// <summary>
	/// DropawayData adds its neighbour offsets to the cell returned for this query.
	/// </summary>
	public static string GetPositionCoord = "GetPositionCoord";
	public static string GetPosition = "GetPosition";
	public static string GetPositionHeight = "GetPositionHeight";
	/// <summary>
	/// EntranceData places spawned and queued objects with the angle this query returns.
	/// </summary>
	public static string GetAngle = "GetAngle"; //immobile command

	public static string ObjectEntered = "ObjectEntered";
	public static string ObjectCrossed = "ObjectCrossed";

    public static string GetSpecDisplayName = "GetSpecDisplayName";

    /// <summary>
    /// Queried as a bool; EntranceData always answers false.
    /// </summary>
    public static string CanBeDeleted = "CanBeDeleted";

    public static string AttachToHost = "AttachToHost";
    public static string AfterBeingAttached = "AfterBeingAttached";
    public static string BeforeBeingDetached = "BeforeBeingDetached";
    /// <summary>
    /// Carries the old host object; EelMovementData clears its cave state on it.
    /// </summary>
    public static string AfterBeingDetached = "AfterBeingDetached";

    public static string ObjectDetachedFromMeDirectly = "ObjectDetachedFromMeDirectly";

    public static string ObjectAttachedToMeDirectly = "ObjectAttachedToMeDirectly";

    public static string ObjectDetachedFromMeOrChild = "ObjectDetachedFromMeOrChild";

    public static string ObjectAttachedToMeOrChild = "ObjectAttachedToMeOrChild";

    public static string GetSceneryHeight = "GetSceneryHeight";
    /// <summary>
    /// The value is "GetTop".
    /// </summary>
    public static string GetTopHeight = "GetTop";

    //AttachtoHOst also on visual
    //BeforeBeingDetached also on visual
    //AfterBeingDetached also on visual
    public static string HostUpdated = "HostUpdated";

	public static string HasContentsGrid = "HasContentsGrid";
    public static string DontShowInContentsGrid = "DontShowInContentsGrid";
    

	public static string FinishedMove = "FinishedMove";

    public static string FinishedPathfind = "FinishedPathfind";

	public static string SectorMapUpdated = "SectorMapUpdated";

	public static string IsAccessibleFrom = "IsAccessibleFrom";
	
    public static string GetAddToFaceAngle = "GetAddToFaceAngle";

	public static string SetupAudio = "SetupAudio";
    
    //animations/appearance/audio
	public static string ViewPositionAngleUpdated = "ViewPositionAngleUpdated";
	/// <summary>
	/// The value is "SetViewPosition"; EelMovementData raises it with a Vector3 right after a
	/// ViewRotationUpdated carrying a Quaternion to seat the eel.
	/// </summary>
	public static string ViewPositionUpdated = "SetViewPosition";
    public static string ViewPositionUpdatedByIndex = "ViewPositionUpdatedByIndex";

	public static string ViewAngleUpdated = "ViewAngleUpdated";
    public static string ViewAngleUpdatedByIndex = "ViewAngleUpdatedByIndex";

	public static string ViewRotationUpdated = "ViewRotationUpdated";
    public static string ViewRotationUpdatedByIndex = "ViewRotationUpdatedByIndex";

	/// <summary>
	/// Takes an AnimationData, as in AnimationData.Create("static") from EntranceData.
	/// </summary>
	public static string SetAnimation = "SetAnimation";
    public static string SetAnimationByIndex = "SetAnimationByIndex";

    public static string AnimationHasBeenSet = "AnimationHasBeenSet";

    public static string PlaySoundInternal = "PlaySoundInternal";
    public static string PlaySoundByIndexInternal = "PlaySoundByIndexInternal";
	/// <summary>
	/// Takes a sound name such as "create", which EntranceData raises for each new guest.
	/// </summary>
	public static string PlaySound = "PlaySound";

    public static string SetSizeByIndex = "SetSizeByIndex";

    public static string GetVisualObject = "GetVisualObject";  //virtual, visualontangiblelist, staff
	public static string GetVisualObjectByIndex = "GetVisualObjectByIndex";
    public static string AssignVisualObject = "AssignVisualObject";

    public static string EditVisualObject = "EditVisualObject";
    public static string PostEditVisualObject = "PostEditVisualObject";
    public static string GetNumberOfInstances = "GetNumberOfInstances";
	public static string GetCenter = "GetCenter";
    public static string SelectMeshes = "SelectMeshes";
    public static string OnAnimationFinished = "OnAnimationFinished";
    public static string SetDirtyness = "SetDirtyness";
    public static string GetBubbleAddHeight = "GetBubbleAddHeight";
    public static string GetHighlightCoords = "GetHighlightCoords";
    public static string ShadowSettingUpdate = "ShadowSettingUpdate";
    public static string SizeUpdated = "SizeUpdated";
    public static string GetDisableCollider = "GetDisableCollider";
    public static string VONeedsOnScreenCheck = "VONeedsOnScreenCheck";
    public static string ConvertAnimation = "ConvertAnimation";
    public static string GetPatternForMesh = "GetPatternForMesh";
    public static string IsMeshHidden = "IsMeshHidden";
    /// <summary>
    /// The value is "UseContainersForColliders".
    /// </summary>
    public static string HasCustomColliders = "UseContainersForColliders";
    public static string CycleCustomColliders = "CycleCustomColliders";

    //immobile
    public static string GetAdjustedAngleZeroBounds = "GetAdjustedAngleZeroBounds";

	//free
	//depends on fish movement, etc
    public static string DoMovement = "DoMovement";
    public static string FeedAtLocation = "FeedAtLocation";
	public static string CancelDoAtTarget = "CancelDoAtTarget";
	public static string MoveToCenter = "MoveToCenter";

	//containing
	public static string ResetMovement = "ResetMovement";
	public static string ContainedGetStarting = "ContainedGetStarting";
	public static string AssignBounds = "AssignBounds";
    public static string MoveAndDoAtLocation = "MoveAndDoAtLocation";
    public static string StartClimb = "StartClimb";
    public static string SetNormalMovementEnabled = "SetNormalMovementEnabled";
    public static string GetRotation = "GetRotation";
    public static string FinishedDashing = "FinishedDashing";


    //attraction/Appeal
	public static string GetTaskIgnoreHeight = "GetTaskIgnoreHeight"; //normal staff objects
	
    public static string GetAttractionIgnoreHeight = "GetAttractionIgnoreHeight"; //appealSpawner or nonstaff items
	
    public static string IsAttractedByMe = "IsAttractedByMe"; //objects that can attract people
	
    public static string IsAttractable = "IsAttractable"; //objects that can be attracted with attractionbonus
	
    public static string CalledToAttraction = "CalledToAttraction"; //anything that can get the call through triggers
	
    //applied to people or things viewing attraction, or anything taking advantage of things beign on or in the containerdata
    public static string GetAttractionCoordAngles = "GetAttractionCoordAngles";
    public static string AttractionViewedBy = "AttractionViewedBy"; //things that accept attraction from something        
    public static string GetViewPeriod = "GetViewPeriod";
    public static string GetViewPercentage = "GetViewPercentage";
    
    //score
    public static string AddPrestigeData = "AddPrestigeData";
    public static string GetAttractionRange = "GetAttractionRange";
    public static string GetAttractionChar = "GetAttractionChar";
    /// <summary>
    /// The value is "ViewPaint".
    /// </summary>
    public static string PaintViewedBy = "ViewPaint";
    public static string PaintViewedByOverrideValue = "PaintViewedByOverrideValue";

    //people care
    public static string ViewedPointGenerator = "ViewedAttraction"; //objects that produce points when viewed 
    public static string GetPoints = "GetPoints";
    public static string GetTankBonus = "GetTankBonus";
    public static string GetEstimatedPointIncome = "GetEstimatedPointIncome";

    public static string PrestigeEnjoyChance = "PrestigeEnjoyChance";
    public static string PrestigeDislikeChance = "PrestigeDislikeChance";

    public static string UpdateTalkStats = "UpdateTalkStats";
    /// <summary>
    /// Returns AnimalStats; EelMovementData treats a hosted object whose stats have isCave set as a
    /// cave.
    /// </summary>
    public static string GetAnimalStats = "GetAnimalStats";

    //need
    public static string IsAllRequirementsMet = "IsAllRequirementsMet";

    //eating
    public static string EatObject = "EatObject";
    public static string EatObjectMovement = "EatObjectMovement";
    public static string Eat = "Eat";
	public static string EatComplete = "EatComplete";
	public static string EatCancel = "EatCancel";
    public static string IsAllowedOnLand = "IsAllowedOnLand";
    public static string IsAllowedOnIce = "IsAllowedOnIce";
    public static string IsAllowedOnFly = "IsAllowedOnFly";
    public static string IsAllowedInNormalContainer = "IsAllowedInNormalContainer";
    public static string ManuallySetOnLand = "ManuallySetOnLand";


	//sticker
    public static string GetStickers = "GetStickers";
    public static string HidePickUpButton = "HidePickUpButton";

    public static string HasRoleSkillLevel = "HasRoleSkillLevel";

	//entrance
	public static string ObjectLeavingAquarium = "ObjectLeavingAquarium";
	/// <summary>
	/// EntranceData has the staff member remove itself from the game world on this event.
	/// </summary>
	public static string StaffLeavingAquarium = "StaffLeavingAquarium";

	//progress bars
	public static string GetBarValue = "GetBarValue"; //progress bar behaviour

	//thermometers (uses ph, filter, trails)
	public static string GetGlobalPointModifier = "GetGlobalPointModifier"; //for behaviours to calculate increase/decrease of the environment, use percentages

	//staff tasks

	public static string HideThisObjectIfStaffHasNoTask = "HideThisObjectIfStaffHasNoTask";

	/// <summary>
	/// Task keys use short lowercase values; for example, FixEquipment is "fix" and GiveTalk is
	/// "talk".
	/// </summary>
	public static string Feed = "feed";
	public static string CollectItem = "collectItem";
	public static string FixEquipment = "fix";
	public static string Sweep = "sweep";
	public static string Clean = "clean";
	public static string GiveTalk = "talk";
	public static string RefillShelf = "refillShelf";

	public static string BeingCleaned = "BeingCleaned";

	public static string JustFixed = "JustFixed";
	public static string IsBrokenDown = "IsBrokenDown";
	
   
	public static string WantsItem = "WantsItem"; //returns true if something NEEDS to do the task

	/// <summary>
	/// Also lowercase: "observe".
	/// </summary>
	public static string Observe = "observe"; //observe vs observe (other)

    public static string GetKnockdownForTask = "GetKnockdownForTask";
    public static string GetTaskPriorities = "GetTaskPriorities";
    public static string GetTaskPriority = "GetTaskPriority";
	
    public static string IsAllowedToUseItem = "IsAllowedToUseItem";
    public static string IsAllowedToDoSkillNumber = "IsAllowedToDoSkillNumber";
    public static string ItemNotAvailable = "ItemNotAvailable";
    public static string StartTask = "StartTask";
    public static string StartTaskCustom = "StartTaskCustom";
    public static string StartTaskSeparateDifficulties = "StartTaskSeparateDifficulties";
    public static string TaskFinished = "TaskFinished";

    public static string GetTaskProgress = "GetTaskProgress";
    public static string GetAssignedAccessory = "GetAssignedAccessory";
    public static string TaskStatusChanged = "TaskStatusChanged";

    public static string GetSkillChange = "GetSkillChange";
    public static string GetCapacityChange = "GetCapacityChange";
    public static string GetTalentChange = "GetTalentChange";

    public static string GetSkillString = "GetSkillString";
    public static string GetSkillNote = "GetSkillNote";

    public static string GetTalentString = "GetTalentString";

    public static string GetCustomCapacity = "GetCustomCapacity";

    //systems
    public static string SystemUpdated = "SystemUpdated";
    public static string PreSystemUpdated = "PreSystemUpdated";
    public static string RemovedFromSystem = "RemovedFromSystem";
    public static string ConnectTo = "ConnectTo";
    public static string CanConnectTo = "CanConnectTo";
    public static string GetPumpRange = "GetPumpRange";
    public static string GetConnectedTo = "GetConnectedTo";
    public static string GetVolume = "GetVolume";
    public static string GetAirVolume = "GetAirVolume";
    public static string AffectsSystemChemistry = "AffectsSystemChemistry";
    public static string GetLineType = "GetLineType";
    public static string GetConnectedObjects = "GetConnectedObjects";
    public static string GetConnectLimit = "GetConnectLimit";
    public static string GetConnectLabel = "GetConnectLabel";
    public static string DisconnectObjectFromConnector = "DisconnectObjectFromConnector";

    //bots
    public static string UpdateSpeed = "UpdateSpeed";
    public static string GetSpeedModifier = "GetSpeedModifier";

    //dropdown
    public static string IsCanHoldItemOfClass = "IsCanHoldItemOfClass";

    /// <summary>
    /// Raised before FloorGridUpdated; DropawayData marks its neighbour results stale here so the
    /// later pass recomputes them.
    /// </summary>
    public static string PreFloorGridUpdated = "PreFloorGridUpdated";
    public static string FloorGridUpdated = "FloorGridUpdated";
    /// <summary>
    /// Carries a bool array of camera quarter flags; DropawayData reads indexes 0 to 3.
    /// </summary>
    public static string CameraUpdated = "CameraUpdated";

    /// <summary>
    /// EntranceData attaches this height to the leave cell it picks.
    /// </summary>
    public static string GetAccessHeight = "GetAccessHeight";
    public static string GetWaterHeightAdjustment = "GetWaterHeightAdjustment";
    /// <summary>
    /// Passed by EelMovementData as the arrival event of a swim; the int argument selects the
    /// movement entry to pause.
    /// </summary>
    public static string SitInCave = "SitInCave";
    public static string DoFeedAnimation = "DoFeedAnimation";

    public static string OpenOnAdvanced = "OpenOnAdvanced";

    public static string GetSellFactor = "GetSellFactor";

    public static string DoesNotContributeToCombinedPointValueObjective = "DoesNotContributeToCombinedPointValueObjective";
}
