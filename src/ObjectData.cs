/*
 * Runtime record for one game object. Json.NET serializes it as an id, a spec id, some flags and a
 * set of optional data parts, and it also acts as a string-keyed event bus that those parts hook
 * into. After loading, RegisterCallbacks resolves the spec, drops parts the spec no longer
 * declares and calls Setup on the rest, which lets each part register Do and Get handlers here.
 * Lifecycle methods such as Create, PreLoad, AddToGameWorld and Remove mostly fire named events in
 * a fixed order and keep the model's per-spec total and in-world counts in step. Listeners are
 * held weakly and dispatched in registration order, and Get-style calls take the first handler
 * whose delegate type matches.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ObjectData
{
	/// <summary>
	/// Pairs a weakly held listener object with a strongly held handler delegate; only the
	/// listener's lifetime decides IsAlive.
	/// </summary>
	private class WeakListener
	{
		public readonly WeakReference Listener;

		public readonly object Handler;

		public bool IsAlive
		{
			get
			{
				// Checks Target as well, so an entry whose listener has been collected counts as
				// dead; StopListening prunes such entries.
				return Listener.IsAlive && Listener.Target != null;
			}
		}

		public WeakListener(object listener, object handler)
		{
			Listener = new WeakReference(listener);
			Handler = handler;
		}
	}

	/// <summary>
	/// Set by NameSelf or SetName; when non-null it feeds the three sort keys below.
	/// </summary>
	public string name;

	/// <summary>
	/// Identifier looked up through model.GetObjectByUID, as TryGetRedirect does with redirect.
	/// </summary>
	public int uid;

	/// <summary>
	/// Key into the global spec store or, failing that, model.dynamicSpecs; see GetSpec.
	/// </summary>
	public string specId;

	/// <summary>
	/// True while placed in the world; it is serialized so PreLoad can rebuild the in-world counts
	/// from it.
	/// </summary>
	public bool inGameWorld;

	/// <summary>
	/// PreLoad turns this into isGift, and AddToGameWorld clears it after the first placement.
	/// </summary>
	public bool isFromMessage;

	public bool isGift;

	/// <summary>
	/// Runtime only; Remove sets it false after all listeners are cleared.
	/// </summary>
	[JsonIgnore]
	public bool isAlive = true;

	/// <summary>
	/// Owning model, not serialized; it must be set before GetSpec falls back to dynamicSpecs and
	/// before any method that touches the counts runs.
	/// </summary>
	[JsonIgnore]
	public Model model { get; set; }

	public bool questItem;

	/// <summary>
	/// Optional data parts: a null field means the object lacks that part, and each non-null one is
	/// checked against the spec and set up in RegisterCallbacks. The field names double as the spec
	/// part names passed to CheckSpecHasDataAndSetup.
	/// </summary>
	public MapData map;

	public HostingData hosting;

	public FloorData floor;

	public WallData wall;

	public ImmobileData immobile;

	public ContainedData contained;

	public ContainerData container;

	public PrefabData prefab;

	public FBXData fbx;

	public TaskfinderData taskfinder;

	public CreatorData creator;

	public DestroyerData destroyer;

	public ChemistryData chemistry;

	public TankData tank;

	public AnimalData animal;

	public AttractionData attraction;

	public GuestData guest;

	public EntranceData entrance;

	public DropawayData dropaway;

	public AquascapingData aquascaping;

	public StaffData staff;

	public ItemBoxData itemBox;

	public DoorData door;

	public UnlockableData unlockable;

	public BarData bar;

	public SoundSpecData sound;

	public ItemData item;

	public PointGeneratorData pointGenerator;

	public SeatData seat;

	public VendingMachineData vendingMachine;

	public MultisizeData multisize;

	public WalkInsideData walkInside;

	public PumpData pump;

	public CompressorData compressor;

	public PaintableData paintable;

	public PaintData paint;

	public PlatformData platform;

	public FreeData free;

	public RubbishData rubbish;

	public BinData bin;

	public CornerMountedData cornerMounted;

	public UglyEquipmentData uglyEquipment;

	public NeedsCleaningData needsCleaning;

	public PodiumData podium;

	public AutofeederData autofeeder;

	public BreakdownData breakdown;

	public PlaceSandData placeSand;

	public AccessoryData accessory;

	public SalinityData salinity;

	public ConnectToData connectTo;

	public PosterData poster;

	public LiveCultureData liveCulture;

	public SkirtData skirt;

	public PrestigeFootprintData prestigeFootprint;

	public SendGuestData sendGuest;

	public GuestStealData guestSteal;

	public SystemListenerData systemListener;

	public ConsumesPointsData consumesPoints;

	/// <summary>
	/// Cached by GetSpec; HasTag, NameSelf, Init and the other query methods read it directly, so
	/// GetSpec must have run first.
	/// </summary>
	private ObjectSpec spec;

	/// <summary>
	/// Event name to its listeners in registration order; private, so Json.NET does not serialize
	/// it by default.
	/// </summary>
	private Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>();

	[JsonIgnore]
	public bool assignedToScene;

	[JsonIgnore]
	public bool assignedToGameUI;

	/// <summary>
	/// Multicast veto checks: each returns a reason string to block deletion or null to allow it;
	/// see CanBeDeleted.
	/// </summary>
	[JsonIgnore]
	public Func<string> DeleteChecks;

	[JsonIgnore]
	public Func<string> PickUpChecks;

	/// <summary>
	/// Invoked by Update; a plain delegate rather than an event on the bus.
	/// </summary>
	[JsonIgnore]
	public Action OnUpdate;

	/// <summary>
	/// Sort keys built by UpdateNameSpecOrder; not serialized, so Init rebuilds them after load.
	/// </summary>
	[JsonIgnore]
	public double nameSpecOrder;

	[JsonIgnore]
	public double nameOrder;

	[JsonIgnore]
	public double nameSpecTagOrder;

	/// <summary>
	/// Uid of another object that TryGetRedirect resolves to; 0 means no redirect.
	/// </summary>
	[JsonIgnore]
	public int redirect;

	public ObjectData()
	{
	}

	/// <summary>
	/// The spec is not looked up here; GetSpec resolves it lazily from specId.
	/// </summary>
	public ObjectData(string specId, int uid)
	{
		this.uid = uid;
		this.specId = specId;
	}

	/// <summary>
	/// On a missing spec or absent DLC the object is taken out of model.objects and false is
	/// returned so the caller can skip it; true means later steps can rely on the spec.
	/// </summary>
	public bool CheckObject()
	{
		if (GetSpec() == null || !model.IsDLCPresent(GetSpec().dlcTag))
		{
			Debug.LogWarning("Cannot find spec or save does not include necessary DLC: " + specId);
			model.objects.Remove(this);
			return false;
		}
		return true;
	}

	public void RegisterCallbacks()
	{
		// The spec's CreateData runs first with this object, so any part it assigns is included in
		// the checks below.
		GetSpec().CreateData(this);
		// Setup order here is the listener registration order, so for Get-style events a part set
		// up earlier answers before one set up later.
		CheckSpecHasDataAndSetup(map, "map");
		CheckSpecHasDataAndSetup(hosting, "hosting");
		CheckSpecHasDataAndSetup(floor, "floor");
		CheckSpecHasDataAndSetup(wall, "wall");
		CheckSpecHasDataAndSetup(immobile, "immobile");
		CheckSpecHasDataAndSetup(contained, "contained");
		CheckSpecHasDataAndSetup(animal, "animal");
		CheckSpecHasDataAndSetup(container, "container");
		CheckSpecHasDataAndSetup(prefab, "prefab");
		CheckSpecHasDataAndSetup(fbx, "fbx");
		CheckSpecHasDataAndSetup(free, "free");
		CheckSpecHasDataAndSetup(taskfinder, "taskfinder");
		CheckSpecHasDataAndSetup(creator, "creator");
		CheckSpecHasDataAndSetup(destroyer, "destroyer");
		CheckSpecHasDataAndSetup(chemistry, "chemistry");
		CheckSpecHasDataAndSetup(tank, "tank");
		CheckSpecHasDataAndSetup(attraction, "attraction");
		CheckSpecHasDataAndSetup(guest, "guest");
		CheckSpecHasDataAndSetup(entrance, "entrance");
		CheckSpecHasDataAndSetup(dropaway, "dropaway");
		CheckSpecHasDataAndSetup(aquascaping, "aquascaping");
		CheckSpecHasDataAndSetup(staff, "staff");
		CheckSpecHasDataAndSetup(itemBox, "itemBox");
		CheckSpecHasDataAndSetup(door, "door");
		CheckSpecHasDataAndSetup(unlockable, "unlockable");
		CheckSpecHasDataAndSetup(bar, "bar");
		CheckSpecHasDataAndSetup(sound, "sound");
		CheckSpecHasDataAndSetup(item, "item");
		CheckSpecHasDataAndSetup(pointGenerator, "pointGenerator");
		CheckSpecHasDataAndSetup(seat, "seat");
		CheckSpecHasDataAndSetup(vendingMachine, "vendingMachine");
		CheckSpecHasDataAndSetup(multisize, "multisize");
		CheckSpecHasDataAndSetup(walkInside, "walkInside");
		CheckSpecHasDataAndSetup(paintable, "paintable");
		CheckSpecHasDataAndSetup(platform, "platform");
		CheckSpecHasDataAndSetup(pump, "pump");
		CheckSpecHasDataAndSetup(compressor, "compressor");
		CheckSpecHasDataAndSetup(rubbish, "rubbish");
		CheckSpecHasDataAndSetup(bin, "bin");
		CheckSpecHasDataAndSetup(cornerMounted, "cornerMounted");
		CheckSpecHasDataAndSetup(uglyEquipment, "uglyEquipment");
		CheckSpecHasDataAndSetup(needsCleaning, "needsCleaning");
		CheckSpecHasDataAndSetup(podium, "podium");
		CheckSpecHasDataAndSetup(autofeeder, "autofeeder");
		CheckSpecHasDataAndSetup(breakdown, "breakdown");
		CheckSpecHasDataAndSetup(placeSand, "placeSand");
		CheckSpecHasDataAndSetup(accessory, "accessory");
		CheckSpecHasDataAndSetup(salinity, "salinity");
		CheckSpecHasDataAndSetup(connectTo, "connectTo");
		CheckSpecHasDataAndSetup(poster, "poster");
		CheckSpecHasDataAndSetup(liveCulture, "liveCulture");
		CheckSpecHasDataAndSetup(skirt, "skirt");
		CheckSpecHasDataAndSetup(prestigeFootprint, "prestigeFootprint");
		CheckSpecHasDataAndSetup(sendGuest, "sendGuest");
		CheckSpecHasDataAndSetup(guestSteal, "guestSteal");
		CheckSpecHasDataAndSetup(systemListener, "systemListener");
		CheckSpecHasDataAndSetup(consumesPoints, "consumesPoints");
	}

	/// <summary>
	/// The global store is tried first, then model.dynamicSpecs. A miss logs a warning, returns
	/// null and leaves the cache empty, so the next call looks again; a found spec stays cached.
	/// </summary>
	public ObjectSpec GetSpec()
	{
		if (spec == null && !SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec))
		{
			try
			{
				spec = model.dynamicSpecs[specId];
			}
			catch (KeyNotFoundException)
			{
				Debug.LogWarning("Error: Could not find ObjectSpec with name: {0}".Insert(specId));
			}
		}
		return spec;
	}

	internal string GetModifiedId()
	{
		return GetSpec().GetModifiedId();
	}

	/// <summary>
	/// A GetSpecDisplayName handler can override the name; a null answer, or no handler at all,
	/// falls back to SS.Get on the modified id.
	/// </summary>
	internal string GetSpecDisplayName()
	{
		string text = this.Get<string>(Events.GetSpecDisplayName);
		if (text != null)
		{
			return text;
		}
		return SS.Get(GetModifiedId());
	}

	/// <summary>
	/// dataName must equal the field name exactly, because a part the spec no longer declares is
	/// cleared by reflection through GetType().GetField(dataName); a mismatched name makes GetField
	/// return null and SetValue throw. Example: a save that holds a pump part, loaded against a
	/// spec without "pump", ends with pump set to null and a warning logged.
	/// </summary>
	private void CheckSpecHasDataAndSetup(ObjectDataChild dataChild, string dataName)
	{
		if (dataChild != null)
		{
			if (GetSpec().ContainsSpec(dataName))
			{
				dataChild.Setup(this);
				return;
			}
			GetType().GetField(dataName).SetValue(this, null);
			Debug.LogWarning("Name: " + name + ", id: " + specId + ", data no longer exists in spec, removing: " + dataName);
		}
	}

	/// <summary>
	/// A multicast Func returns only its last result, so each check is invoked on its own; the
	/// first non-null reason wins and later checks do not run. Quest items are refused only after
	/// every check has passed, and null means deletion is allowed.
	/// </summary>
	public string CanBeDeleted()
	{
		if (DeleteChecks != null)
		{
			Delegate[] invocationList = DeleteChecks.GetInvocationList();
			foreach (Delegate check in invocationList)
			{
				string text = ((Func<string>)check)();
				if (text != null)
				{
					return text;
				}
			}
		}
		if (questItem)
		{
			return SS.Get("cannotSellQuestItem");
		}
		return null;
	}

	/// <summary>
	/// Same first-non-null rule as CanBeDeleted, without the quest item case.
	/// </summary>
	public string CanBePickedUp()
	{
		if (PickUpChecks != null)
		{
			Delegate[] invocationList = PickUpChecks.GetInvocationList();
			foreach (Delegate check in invocationList)
			{
				string text = ((Func<string>)check)();
				if (text != null)
				{
					return text;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Names the object, lets parts react to Create, then adds one to the count keyed by the
	/// counts-as spec's modified id, so objects sharing a counts-as spec share one tally.
	/// </summary>
	public void Create()
	{
		NameSelf();
		Do(Events.Create);
		model.objectCounts[GetCountsAsSpec().GetModifiedId()]++;
	}

	/// <summary>
	/// Like Create, but fires OnScenarioCreate and leaves the counts alone.
	/// </summary>
	internal void OnScenarioCreate()
	{
		NameSelf();
		Do(Events.OnScenarioCreate);
	}

	internal ObjectSpec GetCountsAsSpec()
	{
		return GetSpec().GetCountsAsSpec();
	}

	public override string ToString()
	{
		// The position comes from the GetPositionCoord event and is default(Coord) when no handler
		// answers.
		return "[{0} {1} at {2}]".Insert(GetSpec().id, name, this.Get<Coord>(Events.GetPositionCoord));
	}

	/// <summary>
	/// Skips specs without tags, unselectable specs and specs whose nameSelf flag is set. Otherwise
	/// the name comes from per-spec numbering keyed by GetNameId or from a new name for the first
	/// tag, so a non-null tag list must hold at least one tag.
	/// </summary>
	private void NameSelf()
	{
		if (spec.tags != null && !spec.tags.Contains("unselectable") && !spec.nameSelf)
		{
			if (spec.perSpecNumbering)
			{
				SetName(model.playerData.GetPerSpecName(GetNameId(), null));
			}
			else
			{
				SetName(model.playerData.GetNewName(spec.tags[0]));
			}
		}
	}

	public string GetNameId()
	{
		if (spec.nameId == null)
		{
			return GetModifiedId();
		}
		return spec.nameId;
	}

	/// <summary>
	/// Rebuilds the sort keys for named selectable objects, since those keys are not serialized,
	/// then fires Init.
	/// </summary>
	public void Init()
	{
		if (name != null && !spec.tags.Contains("unselectable"))
		{
			UpdateNameSpecOrder();
		}
		Do(Events.Init);
	}

	/// <summary>
	/// Message objects are marked as gifts before PreLoad handlers run. Then, for a selectable
	/// object, the total count and, if it is placed, the in-world count for its counts-as spec each
	/// go up by one, mirroring what Create and AddToGameWorld do.
	/// </summary>
	public void PreLoad()
	{
		if (isFromMessage)
		{
			isGift = true;
		}
		Do(Events.PreLoad);
		if (!HasTag("unselectable"))
		{
			if (inGameWorld)
			{
				model.objectsInGameWorldCounts[GetCountsAsSpec().GetModifiedId()]++;
			}
			model.objectCounts[GetCountsAsSpec().GetModifiedId()]++;
		}
	}

	/// <summary>
	/// Load, PostLoad, PostInit and PostInit2 each do nothing but fire their own event.
	/// </summary>
	public void Load()
	{
		Do(Events.Load);
	}

	public void PostLoad()
	{
		Do(Events.PostLoad);
	}

	public void PostInit()
	{
		Do(Events.PostInit);
	}

	public void PostInit2()
	{
		Do(Events.PostInit2);
	}

	/// <summary>
	/// Does nothing unless the model is assigned to the scene. If a visual object is given, parts
	/// receive it through AssignVisualObject; otherwise AssignToGameScene fires. The local flag is
	/// set only on this path, and UnassignFromGameScene checks it.
	/// </summary>
	public void AssignToGameScene(VisualObject vo = null)
	{
		if (model.assignedToScene)
		{
			if (vo != null)
			{
				this.Do(Events.AssignVisualObject, vo);
			}
			else
			{
				Do(Events.AssignToGameScene);
			}
			assignedToScene = true;
		}
	}

	internal VisualObject GetVisualObject()
	{
		return this.Get<VisualObject>(Events.GetVisualObject);
	}

	public void PostAssignToGameScene()
	{
		Do(Events.PostAssignToGameScene);
	}

	/// <summary>
	/// Second post-assignment pass, then UI registration, which itself waits for
	/// model.assignedToGameUI.
	/// </summary>
	public void PostAssignToGameScene2()
	{
		Do(Events.PostAssignToGameScene2);
		AssignToGameUI();
	}

	/// <summary>
	/// The flag is cleared before the events, so a nested call returns at once; the three unassign
	/// events fire in a fixed order before the UI is detached.
	/// </summary>
	public void UnassignFromGameScene()
	{
		if (assignedToScene)
		{
			assignedToScene = false;
			Do(Events.PreUnassignToGameScene);
			Do(Events.UnassignToGameScene);
			Do(Events.PostUnassignToGameScene);
			UnassignFromGameUI();
		}
	}

	/// <summary>
	/// The flag records registration with Backbone, so UnassignFromGameUI undoes only a
	/// registration that actually happened.
	/// </summary>
	public void AssignToGameUI()
	{
		if (model.assignedToGameUI)
		{
			assignedToGameUI = true;
			SingletonPrefab<Backbone>.instance.AssignToGameUI(this);
		}
	}

	public void UnassignFromGameUI()
	{
		if (assignedToGameUI)
		{
			assignedToGameUI = false;
			SingletonPrefab<Backbone>.instance.UnassignFromGameUI(this);
		}
	}

	/// <summary>
	/// Per-frame work goes through the OnUpdate delegate; UpdateWhilePaused goes through the event
	/// bus instead.
	/// </summary>
	public void Update()
	{
		if (OnUpdate != null)
		{
			OnUpdate();
		}
	}

	public void UpdateWhilePaused()
	{
		Do(Events.UpdateWhilePaused);
	}

	/// <summary>
	/// inGameWorld is set before AddedToGameWorld fires, so handlers see the object as placed.
	/// Hosting is told before and after the scene work. createVO true builds visuals through
	/// events; false with a vo adopts that vo; false without one places the object with no scene
	/// assignment. The in-world count of a selectable object goes up last.
	/// </summary>
	public void AddToGameWorld(bool createVO = true, VisualObject vo = null)
	{
		inGameWorld = true;
		Do(Events.AddedToGameWorld);
		if (hosting != null)
		{
			hosting.HandleAdditionToGameWorld();
		}
		if (createVO)
		{
			AssignToGameScene();
			PostAssignToGameScene();
			PostAssignToGameScene2();
		}
		else if (vo != null)
		{
			AssignToGameScene(vo);
			PostAssignToGameScene();
			PostAssignToGameScene2();
		}
		if (hosting != null)
		{
			hosting.HandleAdditionToGameWorldPostHost();
		}
		// Cleared after placement, so a later PreLoad does not mark the object as a gift again.
		if (isFromMessage)
		{
			isFromMessage = false;
		}
		if (!HasTag("unselectable"))
		{
			model.objectsInGameWorldCounts[GetCountsAsSpec().GetModifiedId()]++;
		}
	}

	/// <summary>
	/// Scene and UI are detached before RemovedFromGameWorld fires, and inGameWorld stays true
	/// until the handlers and hosting have run; a selectable object then takes one off its in-world
	/// count.
	/// </summary>
	public void RemoveFromGameWorld(bool detachFromHost)
	{
		UnassignFromGameScene();
		Do(Events.RemovedFromGameWorld);
		if (hosting != null)
		{
			hosting.HandleRemovalFromGameWorld(detachFromHost);
		}
		inGameWorld = false;
		if (!HasTag("unselectable"))
		{
			model.objectsInGameWorldCounts[GetCountsAsSpec().GetModifiedId()]--;
		}
	}

	/// <summary>
	/// Counts drop first while inGameWorld still shows the old state. RemovedFromGameWorld fires
	/// only for a placed object, hosting always detaches, and Remove handlers run before every
	/// listener is dropped; isAlive goes false last.
	/// </summary>
	public void Remove()
	{
		if (!HasTag("unselectable"))
		{
			if (inGameWorld)
			{
				model.objectsInGameWorldCounts[GetCountsAsSpec().GetModifiedId()]--;
			}
			model.objectCounts[GetCountsAsSpec().GetModifiedId()]--;
		}
		if (inGameWorld)
		{
			Do(Events.RemovedFromGameWorld);
		}
		if (hosting != null)
		{
			hosting.HandleRemovalFromGameWorld(true);
		}
		inGameWorld = false;
		Do(Events.Remove);
		ClearAllListeners();
		isAlive = false;
	}

	/// <summary>
	/// Fires EditVisualObject and then PostEditVisualObject with the current visual object, which
	/// is null when no GetVisualObject handler answers.
	/// </summary>
	public void RefreshEditVisualObject()
	{
		VisualObject visualObject = GetVisualObject();
		this.Do(Events.EditVisualObject, visualObject);
		this.Do(Events.PostEditVisualObject, visualObject);
	}

	/// <summary>
	/// Tag and spec queries go straight to the cached spec field.
	/// </summary>
	internal bool HasTag(string v)
	{
		return spec.HasTag(v);
	}

	internal bool HasOneOfTags(HashSet<string> hasTags)
	{
		return spec.HasOneOfTags(hasTags);
	}

	internal bool HasSpec(string specName)
	{
		return spec.HasSpec(specName);
	}

	internal bool HasOneOfSpec(IEnumerable<string> hasSpecs)
	{
		return spec.HasOneOfSpec(hasSpecs);
	}

	/// <summary>
	/// The work is queued on RenderThread, and assignedToScene and the visual object are read when
	/// the delegate runs, not when it is queued; an object unassigned in between gets no debug
	/// string.
	/// </summary>
	public void VisualObjectDebugString(string s, bool condition = true)
	{
		if (condition)
		{
			RenderThread.Do(delegate
			{
				if (assignedToScene)
				{
					VisualObject visualObject = GetVisualObject();
					if (visualObject != null)
					{
						visualObject.debugString = s;
					}
				}
			});
		}
	}

	public void SetName(string newName)
	{
		name = newName;
		UpdateNameSpecOrder();
	}

	/// <summary>
	/// Builds three keys from pieces of the modified spec id, the spec's first tag (empty when
	/// there is none) and the name, each turned into a double by ToOrderDouble. nameOrder uses only
	/// the name; the other two put the spec id, or the first tag and then the spec id, ahead of the
	/// name. name must be set.
	/// </summary>
	private void UpdateNameSpecOrder()
	{
		nameSpecOrder = (GetModifiedId().First(10) + name.End(10)).ToOrderDouble();
		nameOrder = name.End(20).ToOrderDouble();
		string text = ((GetSpec().tags != null && GetSpec().tags.Count >= 1) ? GetSpec().tags[0] : string.Empty);
		nameSpecTagOrder = (text.First(5) + GetModifiedId().First(5) + name.End(9)).ToOrderDouble();
	}

	/// <summary>
	/// Zero means no redirect; a uid whose object no longer exists also yields false with a null
	/// out value.
	/// </summary>
	internal bool TryGetRedirect(out ObjectData cachedObject)
	{
		if (redirect != 0)
		{
			cachedObject = model.GetObjectByUID(redirect);
			if (cachedObject != null)
			{
				return true;
			}
		}
		cachedObject = null;
		return false;
	}

	/// <summary>
	/// Counts the stored entries, whether or not their listeners are still alive.
	/// </summary>
	internal bool IsRegisteredForEvent(string eventName)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			return liveListeners.Count > 0;
		}
		return false;
	}

	public void ClearAllListeners()
	{
		_listeners.Clear();
	}

	/// <summary>
	/// Returns the stored list itself, not a copy, or null for an unknown event; entries are not
	/// filtered by IsAlive here.
	/// </summary>
	private List<WeakListener> GetLiveListeners(string eventName)
	{
		List<WeakListener> value;
		if (_listeners.TryGetValue(eventName, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Creates the list on first use. Duplicates are not checked, so registering the same handler
	/// twice makes it run twice per Do.
	/// </summary>
	private void AddListener(string eventName, object listener, object handler)
	{
		if (!_listeners.ContainsKey(eventName))
		{
			_listeners[eventName] = new List<WeakListener>();
		}
		_listeners[eventName].Add(new WeakListener(listener, handler));
	}

	/// <summary>
	/// Also drops any dead entries for that event; listeners of other events stay.
	/// </summary>
	public void StopListening(object listener, string eventName)
	{
		if (_listeners.ContainsKey(eventName))
		{
			_listeners[eventName].RemoveAll((WeakListener l) => !l.IsAlive || l.Listener.Target == listener);
		}
	}

	public void UnregisterEvent(object listener, string eventName)
	{
		StopListening(listener, eventName);
	}

	/// <summary>
	/// Handlers are stored untyped and checked only at dispatch, where the generic arguments must
	/// match. Example: a handler registered with RegisterDo&lt;int&gt; runs for Do&lt;int&gt; on
	/// that event, while a Do&lt;long&gt; on the same event logs a warning and skips it.
	/// </summary>
	public void RegisterDo(object listener, string eventName, Action handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T, U>(object listener, string eventName, Action<T, U> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T, U, V>(object listener, string eventName, Action<T, U, V> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T, U, V, X>(object listener, string eventName, Action<T, U, V, X> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T, U, V, X, Y>(object listener, string eventName, Action<T, U, V, X, Y> handler)
	{
		AddListener(eventName, listener, handler);
	}

	/// <summary>
	/// RegisterGet handlers answer Get, GetWithDefault, GetMany and GetAny; for GetMany the handler
	/// must return List&lt;T&gt;, and for GetAny it must take one argument and return bool.
	/// </summary>
	public void RegisterGet<T>(object listener, string eventName, Func<T> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, T2, TResult>(object listener, string eventName, Func<T, T2, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, T2, T3, TResult>(object listener, string eventName, Func<T, T2, T3, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, T2, T3, T4, TResult>(object listener, string eventName, Func<T, T2, T3, T4, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	/// <summary>
	/// Calls every entry in registration order; a handler of another delegate type is logged and
	/// skipped, and an event with no list does nothing. Enumerating a List throws if it changes, so
	/// handlers must not register or stop listening on the same event during dispatch.
	/// </summary>
	public void Do(string eventName)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action action = item.Handler as Action;
			if (action != null)
			{
				action();
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	/// <summary>
	/// Same dispatch with one argument passed to each handler; the wider Do overloads differ only
	/// in argument count.
	/// </summary>
	public void Do<T>(string eventName, T param)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action<T> action = item.Handler as Action<T>;
			if (action != null)
			{
				action(param);
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	public void Do<T, U>(string eventName, T param1, U param2)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action<T, U> action = item.Handler as Action<T, U>;
			if (action != null)
			{
				action(param1, param2);
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	public void Do<T, U, V>(string eventName, T param1, U param2, V param3)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action<T, U, V> action = item.Handler as Action<T, U, V>;
			if (action != null)
			{
				action(param1, param2, param3);
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	public void Do<T, U, V, X>(string eventName, T param1, U param2, V param3, X param4)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action<T, U, V, X> action = item.Handler as Action<T, U, V, X>;
			if (action != null)
			{
				action(param1, param2, param3, param4);
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	public void Do<T, U, V, X, Y>(string eventName, T param1, U param2, V param3, X param4, Y param5)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners == null)
		{
			return;
		}
		foreach (WeakListener item in liveListeners)
		{
			Action<T, U, V, X, Y> action = item.Handler as Action<T, U, V, X, Y>;
			if (action != null)
			{
				action(param1, param2, param3, param4, param5);
			}
			else
			{
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
	}

	/// <summary>
	/// Returns the first handler whose type matches; mismatched entries before it are logged, and
	/// later entries are never reached. Gives default(T) when nothing answers.
	/// </summary>
	public T Get<T>(string eventName)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T> func = item.Handler as Func<T>;
				if (func != null)
				{
					return func();
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return default(T);
	}

	/// <summary>
	/// Same first-match rule with one argument; the wider Get overloads follow it too.
	/// </summary>
	public TResult Get<T, TResult>(string eventName, T param1)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, TResult> func = item.Handler as Func<T, TResult>;
				if (func != null)
				{
					return func(param1);
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return default(TResult);
	}

	public TResult Get<T, T2, TResult>(string eventName, T param1, T2 param2)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, T2, TResult> func = item.Handler as Func<T, T2, TResult>;
				if (func != null)
				{
					return func(param1, param2);
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return default(TResult);
	}

	public TResult Get<T, T2, T3, TResult>(string eventName, T param1, T2 param2, T3 param3)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, T2, T3, TResult> func = item.Handler as Func<T, T2, T3, TResult>;
				if (func != null)
				{
					return func(param1, param2, param3);
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return default(TResult);
	}

	public TResult Get<T, T2, T3, T4, TResult>(string eventName, T param1, T2 param2, T3 param3, T4 param4)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, T2, T3, T4, TResult> func = item.Handler as Func<T, T2, T3, T4, TResult>;
				if (func != null)
				{
					return func(param1, param2, param3, param4);
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return default(TResult);
	}

	/// <summary>
	/// Joins every matching handler's list, in registration order, into a new list; null lists are
	/// skipped, so the result is empty rather than null when nothing answers.
	/// </summary>
	public List<T> GetMany<T>(string eventName)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		List<T> list = new List<T>();
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<List<T>> func = item.Handler as Func<List<T>>;
				if (func != null)
				{
					List<T> list2 = func();
					if (list2 != null)
					{
						list.AddRange(list2);
					}
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Short-circuit OR: once a handler returns true, later handlers are not called. Example: with
	/// answers false and then true, the result is true and a third handler never runs. Gives false
	/// when nothing answers.
	/// </summary>
	public bool GetAny<T>(string eventName, T param1)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		bool flag = false;
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, bool> func = item.Handler as Func<T, bool>;
				if (func != null)
				{
					flag = flag || func(param1);
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return flag;
	}

	/// <summary>
	/// Like Get, but returns the caller's default when nothing matches, so a bool query can default
	/// to true.
	/// </summary>
	public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<TResult> func = item.Handler as Func<TResult>;
				if (func != null)
				{
					return func();
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return defaultValue;
	}

	/// <summary>
	/// One-argument form of the same rule.
	/// </summary>
	public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			foreach (WeakListener item in liveListeners)
			{
				Func<T, TResult> func = item.Handler as Func<T, TResult>;
				if (func != null)
				{
					return func(param1);
				}
				Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
			}
		}
		return defaultValue;
	}
}
