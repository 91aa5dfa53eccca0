using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using System.IO;

//! The game model. The low-level simulation not aware of any UI. All code that affects the game state is eventually
//! performed in the Model.
public partial class Model {
	/// <summary>
	/// Fields holding null or their type's default are not written to the save file. On load such a
	/// field keeps whatever its initializer sets.
	/// </summary>
	[JsonIgnore]
	public static JsonSerializerSettings SETTINGS = new JsonSerializerSettings {
		NullValueHandling = NullValueHandling.Ignore,
		DefaultValueHandling = DefaultValueHandling.Ignore
	};

	/// <summary>
	/// Fallback occupancy-layer list, holding only the base layer 0, for specs that define none. It
	/// is one shared static instance, so callers must not modify it.
	/// </summary>
	[JsonIgnore]
	public static List<int> MainLayer = new List<int>{ 0 };

	/// <summary>
	/// World height of one height level. For example, level 4 sits at 4 * 0.35 = 1.4 units.
	/// </summary>
	[JsonIgnore]
	public const float HeightStage = 0.35f;
	
	//! The file name of the model. Doesn't include .sav.
	[JsonIgnore] public string fileName;

	//! The full path of the model's file on disk.
	[JsonIgnore] public string fullPath;
	
	//! The name the player gave to their save.
	public string saveName;

	//! The version of the game this model was saved with. Used for upgrading the model to your current game version.
	public string version;

	public string defaultTheme;

	//! The realworld time the game has been running for this game model.
	public float realSeconds;
	
	//! The number of ticks the game has been simulating this model.
	public int tickNumber;

	//! Whether this model is paused or running.
	public bool isPaused;

	//! The last UID given to an object. Starts at 0, so the first UID given will be 1.
	public int nextUID;

	//! The id of the map, i.e. campaign-1-short_tutorial
	public string mapName;

    //! The set of dlc tags this game model is using. This may be null.
    public HashSet<string> dlcTags;

	//! Null for predefined maps. For custom maps this contains the scenario setup.
	public ScenarioSetup scenarioSetup;
	
	//! The last camera position when the game was saved.
	public CameraData cameraData;

	public int seed;

	/// <summary>
	/// Runtime-only state. It is never saved and is rebuilt when the model is assigned to the scene
	/// and UI.
	/// </summary>
	[JsonIgnore] public bool assignedToScene;
	[JsonIgnore] public bool assignedToGameUI;

	/// <summary>
	/// These three are created in Init, so they are null on a freshly loaded or deserialized model
	/// until Init runs.
	/// </summary>
	[JsonIgnore] public PathFinding pathfinding;
	[JsonIgnore] public Interaction interaction;
	[JsonIgnore] public Tasking tasking;

    //! This is used to get access to a real day/date/time.
    [JsonIgnore]
    public DayTick dayTick {
        get {
            return dateAndTimeData.dayTick;
        }
    }

    //! The base layer of the grid.
    [JsonIgnore]
    private Dictionary<Coord, ObjectData> floorGrid {
        get {
            // Layer 0 of gridByLayer. A key means the coord is floor. A null value means open
            // floor, and a non-null value is the immobile object on it.
            return gridByLayer[0];
        }
    }

    //! The base layer of the edge grid.
    [JsonIgnore]
    private Dictionary<CoordAngle, ObjectData> edgeGrid {
        get {
            // Layer 0 of edgeGridByLayer, keyed by coord plus edge angle (0 or 90).
            return edgeGridByLayer[0];
        }
    }

    /// <summary>
    /// Returns this so it can be chained onto a Load or New call.
    /// </summary>
    internal Model SetDifficulty(DifficultyPreset difficultySetting) {
        gameParameters.SetDifficulty(difficultySetting);
        return this;
    }

	//! This will create a fresh Model.
	static public Model New()
	{
		return new Model ();
	}

	/// <summary>
	/// Loads a model, or builds an empty one if the file is missing. A file that exists but fails
	/// to parse throws to the caller. fileName is not set here, so callers that need it set it
	/// afterwards.
	/// </summary>
	static public Model Load(string name, bool fromGameData, bool fullpath) {
		Model o;

        string fileName;

        //
        //Work out which path to use when loading.
        //
        if(fullpath)//If the entire path is supplied, use that instead of the name.
            fileName = name; //Ie "C:/saves/save1" instead of "save1".
        else
            fileName = GetSaveName(name, fromGameData); //Create a full name using the user's save folder unless we're loading from the game's data folder.
        
        // A missing file is not an error: the caller gets a blank model with fullPath left null.
        if(!File.Exists(fileName)) {//If the file doesn't exist on disk, just create a new empty model: 
            o = New();

            Debug.Log("Creating fresh map");
        } else {
            o = JsonConvert.DeserializeObject<Model>(File.ReadAllText(fileName));
            o.fullPath = fileName;

            Debug.Log("Loaded game from: " + fileName);
        }

		// Maps run OnCreate before the shared upgrade code and never run the save-only
		// DoLoadUpgradeCode.
		if(fromGameData) { //If we loaded a custom map or a scenario, run the one-time creation code.
			Debug.Log("Starting scenerio, run one-time code");
			o.OnCreate();
            o.DoCreateAndLoadUpgradeCode();
        } else {
            //Do compatability updates that are specific to older versions of the game:
            o.DoLoadUpgradeCode();
            o.DoCreateAndLoadUpgradeCode();
        }
        
        return o; // Success!
	}

    //! Get jobs to load a list of save files from local disc.
    public static JobSet<Model> GetSavesJobSet(Predicate<string> predicate, bool fromGameData)
	{
	    // Builds one job per matching file. Loading happens when the job runs, and a job yields
	    // null if its file fails to load, so consumers must expect null results.
	    var set = new JobSet<Model>();

	    var savesFolder = new DirectoryInfo(Model.GetSavePath(fromGameData));

		var saves = savesFolder.GetFiles("*.sav");
		Debug.Log("saves = " + saves.PrintArray());

        //Sort the saves:
        //-The autosave always comes up first.
        //-Otherwise newer saves come up first.
        Array.Sort(saves, (f1, f2) => {
            // Arguments are swapped so the autosave sorts first, because true compares greater
            // than false. The remaining files sort by newest LastWriteTimeUtc first.
            var fileCompare = (f2.Name=="autosave.sav").CompareTo(f1.Name=="autosave.sav");
            
            if(fileCompare != 0) {
                return fileCompare;
            }

            return f2.LastWriteTimeUtc.CompareTo(f1.LastWriteTimeUtc);
        });

		foreach (var fi in saves)
		{
            // Captured by the job closure, which may run after this loop has moved on.
            var cachedPath = fi.FullName;
			if (predicate(cachedPath))
			    set.Add(Job<Model>.Create(()=>{
                        try {
			                var m = Load(cachedPath, fromGameData, true);
                            // Strips the extension, so "save1.sav" becomes "save1". This matches
                            // fileName's rule of holding no ".sav".
                            m.fileName = fi.Name.TrimEnd(".sav".Length);//Cache the save filename.
                            m.fullPath = cachedPath;
			                return m;
                        } catch(Exception e) {
                            Debug.LogWarning("Warning: Could not load save file at {0}. Probably created with an old, now incompatible, version of the game.\nException: {1}".Insert(cachedPath, e));          
                        }
			            // Reached only after a load failure has been logged.
			            return null;
			        }));
		}

	    return set;
	}
    //! Get jobs to load a list of map files.
	public static JobSet<Model> GetMapsJobSet(List<string> mapPaths, Predicate<string> predicate, bool fromGameData)
	{
	    var set = new JobSet<Model>();

		Debug.Log("maps = " + mapPaths.PrintArray());

        // Sorts the caller's list in place.
        mapPaths.Sort();

		foreach (var path in mapPaths)
		{
            var cachedPath = path;
			if (predicate(cachedPath))
			    set.Add(Job<Model>.Create(()=>{
                        try {
                            var m = Load(cachedPath, fromGameData, true);
                            // Keeps only the part after the last slash, then drops the extension.
                            // For example, "Maps/foo.sav" becomes "foo".
                            m.fileName = cachedPath.TrimBeforeFinalSlash().TrimEnd(".sav".Length);//Cache the map filename.
                            m.fullPath = cachedPath;
                            Debug.Log("model.fileName = " + m.fileName);
                            return m;
                        } catch(Exception e) {
                            Debug.LogWarning("Warning: Could not load save file at {0}. Probably created with an old, now incompatible, version of the game.\nException: {1}".Insert(cachedPath, e));          
                        }
                        return null;
			        }));
		}

	    return set;
	}
    


	/** Runs once afer creating a Model from a .map. */
	void OnCreate()
	{
		playerData.unlockableManager.OnCreate(this);
		playerData.resources.OnCreate(this);
        playerData.prestigeList.OnCreate(this);

		// Makes the next Init call OnScenarioCreate on every object.
		justCreated = true;
	}

	/** Called when the camera moves, so we can alert objects in these quarters that they may have come onscreen. */
	internal void CameraUpdated(bool[] quarters) {
		foreach (var o in objects) {
			o.Do(Events.CameraUpdated, quarters);
		}
	}
	public ObjectData GetObjectByUID(int uid) {
		ObjectData o;
		// Null when no object with this uid has been registered by PreInit.
		if (objectByUID.TryGetValue(uid, out o)) {
			return o;
		}
		return null;
	}
	public ObjectData GetObjectByTag(string tag) {
		// objects is a HashSet, so when several objects carry the tag, which one is returned is
		// not defined.
		foreach (var o in objects) {
			if (o.HasTag(tag))
				return o;
		}
		return null;
	}
	public List<ObjectData> GetObjectsByTag(string tag) {
		// The list comes from ListPool rather than a new allocation.
		var l = ListPool<ObjectData>.GetList();
		foreach (var o in objects) {
			if (o.HasTag(tag))
				l.Add(o);
		}
		return l;
	}
	public ObjectData GetObjectBySpecId(string id) {
		foreach (var o in objects) {
			if (o.specId == id)
				return o;
		}
		return null;
	}
	public List<ObjectData> GetObjectsBySpecId(string id) {
		var l = ListPool<ObjectData>.GetList();
		foreach (var o in objects) {
			// Matches on the counts-as spec's modified id, not on specId as GetObjectBySpecId
			// does, so the two can disagree.
			if (o.GetCountsAsSpec().GetModifiedId() == id)
				l.Add(o);
		}
		return l;
	}
    public int CountObjectsBySpecId(string id) {
        // Reads the tally kept in objectCounts. It is not recounted from objects here.
        return objectCounts[id];
    }
    //! Given a spec that an object has, cycle through all of them. Relies on object registered with CacheObjectWithSpec.
    public IEnumerable<ObjectData> CycleObjectsByHasSpec(string spec) {
        //If the spec is cached, use that:
        HashSet<ObjectData> cache;
        // Once a spec has a cache entry, only the cached set is returned. Objects never passed to
        // CacheObjectWithSpec will not appear.
        if(objectCacheByHasSpec.TryGetValue(spec, out cache)) {
            return cache;
        }
        
        //Otherwise use the expensive version:
        return CycleObjects().Where(o => o.HasSpec(spec));
    }
    public void CacheObjectWithSpec(ObjectData o, string specName){
        objectCacheByHasSpec[specName].Add(o);
    }
    public void UncacheObjectWithSpec(ObjectData o, string specName) { 
        objectCacheByHasSpec[specName].Remove(o);
    }
    public List<ObjectData> GetObjectsByHasSpec(string spec) {
		var l = ListPool<ObjectData>.GetList();
		foreach (var o in objects) {
			if (o.HasSpec(spec))
				l.Add(o);
		}
		return l;
	}

    //! Iterates through all the objects.
	public IEnumerable<ObjectData> CycleObjects() {
		return objects;
	}
	/// <summary>
	/// Returns objects that have none of the given specs, in a new unpooled list. With no specs
	/// passed, every object is returned.
	/// </summary>
	public List<ObjectData> GetObjectsByNotHasSpec(params string[] specs) {
		var l = new List<ObjectData>();
		foreach (var o in objects) {
			bool add = false;
			for (int i = 0; i < specs.Length; i++) {
				if (o.HasSpec(specs[i])) {
					add = true;
					break;
				}
			}
			if (!add) {
				l.Add(o);
			}
		}
		return l;
	}

	public void SetCoordToFloor(Coord c, ObjectData floorObject) {
		// Marks the coord as open floor on the base layer and clears the two edges owned by it
		// (angles 0 and 90) before making it walkable.
		floorGrid[c] = null;
		edgeGrid[new CoordAngle(c, 0)] = null;
		edgeGrid[new CoordAngle(c, 90)] = null;
		pathfinding.SetWalkwable(c, true);
		floorObjectByCoord[c] = floorObject;
		floorGridUpdated = true;
	}
	public void SetFloorOccupied(Coord c, ObjectData o, int layer) {
		// Touches only the grid. Pathfinding is not changed here.
		gridByLayer[layer][c] = o;
		floorGridUpdated = true;
	}
    public void SetEdgeOnlyOccupied(CoordAngle ca, ObjectData o, bool walkable, bool staffOnly, int layer) {
		edgeGridByLayer[layer][ca] = o;
        //Only the base layer affects pathfinding.
        if (layer == 0) {
            // Only the base layer affects pathfinding.
            pathfinding.SetEdgeWalkwable(ca, walkable, staffOnly);
            floorGridUpdated = true;
        }
	}

    //! Don't occupy the edge, just block it.
    public void SetEdgeBlockedButDoNotOccupy(CoordAngle ca, ObjectData o, ulong flag) {
        // Only pathfinding flags change. The edge grid is untouched, so GetImmobileObjectAtEdge
        // will not report o here.
        pathfinding.SetFlag(ca, flag);
        floorGridUpdated = true;
    }
    //! Don't occupy the edge, just unblock it.
    public void SetEdgeUnblockedButDoNotUnoccupy(CoordAngle ca, ObjectData o, ulong flag) {
        pathfinding.RemoveFlag(ca, flag);
        floorGridUpdated = true; 
    }

	public ObjectData GetImmobileObjectAtCoord(Coord c, int layer = 0) {
		ObjectData o;
		// Returns null both for open floor and for a coord that is not floor at all. Use IsFloor
		// to tell them apart.
		if (gridByLayer[layer].TryGetValue(c, out o)) {
			return o;
		}
		return null;
	}
	public ObjectData GetImmobileObjectAtCoordOnAnyLayer(Coord c) {//Predictably slow function!
		// Checks every layer and returns the first non-null hit in key order, so the cost grows
		// with the number of layers.
		foreach (var l in gridByLayer.Keys) {
			ObjectData o;
            if(gridByLayer[l].TryGetValue(c, out o) && o != null)
                return o;
		}
		return null;
	}

	public ObjectData GetImmobileObjectAtEdgeOnAnyLayer(CoordAngle c) {//Predictably slow function!
		foreach (var l in edgeGridByLayer.Keys) {
			ObjectData o;
            if(edgeGridByLayer[l].TryGetValue(c, out o) && o != null)
                return o;
		}
		return null;
	}
	public ObjectData GetImmobileObjectAtEdge(CoordAngle c, int layer = 0) {
        ObjectData o;

        if (edgeGridByLayer[layer].TryGetValue(c, out o)) {
			return o;
		}
		return null;
	}

	public bool IsFloor(Coord c) {
		// True for any floor coord, occupied or not, because only key presence is tested.
		return floorGrid.ContainsKey(c);
	}

	public void RemoveObject(ObjectData o) {
		// The object leaves the scene before its data is removed, and only then is it dropped from
		// the three collections.
		o.UnassignFromGameScene();
		o.Remove();
		objects.Remove(o);
		updateObjects.Remove(o);
		objectByUID.Remove(o.uid);
	}

    //! Removes an object but gives you its VisualObject to do what you want with. Currently used by the build tools.
    public VisualObject RemoveObjectPreserveVO(ObjectData o) {
		// The visual object is fetched first and the object is never unassigned from the scene, so
		// the visual survives for the caller to animate.
		var vo = o.Get<VisualObject>(Events.GetVisualObject);
		o.Remove();
		objects.Remove(o);
		updateObjects.Remove(o);
		objectByUID.Remove(o.uid);

        return vo;
	}

	/** Private removal which bypasses current checks. */
	private void RemoveFloor(Coord c) {
		// Requires a floor object at c. The floor object is removed before the grid key and
		// walkability are cleared.
		RemoveObject(floorObjectByCoord[c]);
		floorGrid.Remove(c);
		floorObjectByCoord.Remove(c);
		pathfinding.SetWalkwable(c, false);
		floorGridUpdated = true;
	}
    private VisualObject RemoveFloorPreserveVO(Coord c) {
		var vo = RemoveObjectPreserveVO(floorObjectByCoord[c]);
		floorGrid.Remove(c);
		floorObjectByCoord.Remove(c);
		pathfinding.SetWalkwable(c, false);

        return vo;
    }

	//vv Assumes randomness will only be on the logic thread.
	public int RandomRange(int min, int max) {
		return random.Next(min, max);
	}
	public float RandomRange(float min, float max) {
		// Uniform in [min, max). For example, min 2 and max 5 with NextDouble 0.5 gives 3.5.
		return (float)random.NextDouble() * (max - min) + min;
	}
	public int RandomMinusOneOrOne() {
		// Next(0, 2) yields 0 or 1, which maps to -1 or 1.
		return random.Next(0, 2) * 2 - 1;
	}
	public bool CoinFlip() {
		return random.Next(0, 2) == 1;
	}
	internal void AddUpdateObject(ObjectData o) {
		updateObjects.Add(o);
	}

	public bool IsJustCreated() {
		return justCreated;
	}

	//! The following functions are relevant only to pathfinding.
	internal void OpenHeights(Coord coord, int []heights, bool ignoreZero) {
		pathfinding.OpenHeights(coord, heights, ignoreZero);
	}
	internal void CloseHeights(Coord coord, int []heights, bool ignoreZero) {
		pathfinding.CloseHeights(coord, heights, ignoreZero);
	}
	internal float GetLowestHeight(Coord c) {
		// Converts the lowest open level to world height. For example, level 3 gives 1.05.
		return pathfinding.GetLowestHeight(c.m, c.n) * HeightStage;
	}
    internal int GetLowestHeightLevel(Coord coord) {
        return pathfinding.GetLowestHeight(coord.m, coord.n);
    }
	//! Requires world position.
	internal float GetNearestHeight(Vector3 position, int heightLevel) {
		// The world position is rounded to the nearest grid cell, so x 2.6 reads cell 3.
		return pathfinding.GetNearestHeightLevel(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z), heightLevel) * HeightStage;
	}
	//! Requires world position.
	internal bool IsOpenHeight(Vector3 position, int heightLevel) {
		return pathfinding.IsHeightOpen(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z), heightLevel);
	} 


	public PlayerData            playerData      = new PlayerData            ();

    //! This contains all the custom game options and cached values for the options.
    public GameParameters        gameParameters  = new GameParameters        ();

    public DateAndTimeData dateAndTimeData = new DateAndTimeData();

	public CostData              costData        = new CostData              ();
	public SystemManager         systemManager           = new SystemManager         ();
    public SystemManagerAir      systemManagerAir    = new SystemManagerAir      ();
	public AvailableStaffManager staffManager            = new AvailableStaffManager ();

	public Dictionary<string, ObjectSpec> dynamicSpecs = new Dictionary<string, ObjectSpec> ();
    /// <summary>
    /// The only object collection that is saved. The UID, grid and count lookups are JsonIgnore and
    /// rebuilt from it during Init.
    /// </summary>
    public HashSet<ObjectData> objects = new HashSet<ObjectData>();
	[JsonIgnore] private HashSet<ObjectData> updateObjects = new HashSet<ObjectData> ();
	/// <summary>
	/// Reused each tick so objects can join updateObjects while the copy is being iterated.
	/// </summary>
	[JsonIgnore] private HashSet<ObjectData> tempUpdateObjects = new HashSet<ObjectData> (); //To avoid iteration errors when an object is added to the hashset during iteration.

	/// <summary>
	/// Keyed by layer. Layer 0 is the floor grid, and layer -1 holds skirts under walls.
	/// </summary>
	[JsonIgnore] public AutoDictionary<int, Dictionary<Coord, ObjectData>> gridByLayer  = new AutoDictionary<int, Dictionary<Coord, ObjectData>> ();
	[JsonIgnore] public Dictionary<Coord, ObjectData>            floorObjectByCoord          = new Dictionary<Coord, ObjectData> ();
	[JsonIgnore] private AutoDictionary<int, Dictionary<CoordAngle, ObjectData>> edgeGridByLayer = new AutoDictionary<int, Dictionary<CoordAngle, ObjectData>> ();


    /// <summary>
    /// Filled by PreInit. An object whose uid is already present is not re-registered.
    /// </summary>
    [JsonIgnore] private Dictionary<int, ObjectData>             objectByUID                 = new Dictionary<int, ObjectData> ();

	[JsonIgnore] public AutoPrimitiveDictionary<string, int>     objectsInGameWorldCounts    = new AutoPrimitiveDictionary<string, int>  ();
	[JsonIgnore] public AutoPrimitiveDictionary<string, int>     objectCounts    = new AutoPrimitiveDictionary<string, int>  ();

	/// <summary>
	/// Private and not public, so Newtonsoft does not serialize it by default.
	/// </summary>
	AutoDictionary<string, HashSet<ObjectData>>  objectCacheByHasSpec = new AutoDictionary<string, HashSet<ObjectData>> ();

    /// <summary>
    /// Per aquascaping type: 1 means unlocked, -1 means available later in the scenario, 0 means
    /// unobtainable, and any other value is the unlock rank.
    /// </summary>
    [JsonIgnore] public Dictionary<string, int> unlockedAtRankByAquascaping = new Dictionary<string, int> {};

    //! The result of checking whether something can be placed somewhere.
    public class PlaceInfo {
        public bool valid;
        public Coord coord;
        public float floorHeight;
        public float heightOffset;
        public Coord adjacentOffset;
        public ObjectData hostObject;
        public ObjectSpec spec;
        public ObjectData o;
        public int angle;
        public bool instant;
        public string whyInvalid = SS.Get("invalidLocation");
        public int height = -99;
    }
}
