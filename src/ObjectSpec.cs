/*
 * Describes one placeable object type, loaded from data, as a set of optional behaviour fields.
 * Load uses reflection to find the behaviour fields that are set and runs them through three
 * loading passes. It also registers the spec in the store's per-behaviour lists and works out
 * derived values: menu tag and button, sort key and counts-as link. The same instance also acts as
 * a small event bus. Behaviours register handlers under event names, keyed by a weakly held
 * listener object, and other code calls Do, Get or GetMany to reach them. Identity and equality
 * depend only on id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;


public class ObjectSpec : ISpec, IEquatable<ObjectSpec>
{
	public string dlcTag; // strictly speaking doesn't have to be data-driven.
	public string id;
	public string countsAsId;
	public List<string> tags;
	public string menuTag;
	public string menuButton;

	public int initPriority;

	public bool nameSelf = false;
	public string nameId;
	public bool perSpecNumbering = false;

	public int overrideCost;

	public int modifyCost;

	public MapSpec map;
	public HostingSpec hosting;

	// tectonic
	public FloorSpec floor;
	public WallSpec wall;
	public ImmobileSpec immobile;
	public ContainedSpec contained;

	// animals
	public ContainerSpec container;

	// things
	public PrefabSpec prefab;
	public FBXSpec fbx;
	public TaskfinderSpec taskfinder;
	public CreatorSpec creator;
	public DestroyerSpec destroyer;
	public ChemistrySpec chemistry;
	public TankSpec tank;

	// animals
	public AnimalSpec animal;

	// art...
	public AttractionSpec attraction;
	public GuestSpec guest;
	public EntranceSpec entrance;
	public DropawaySpec dropaway;
	public AquascapingSpec aquascaping;

	// people
	public StaffSpec staff;

	// items
	public ItemBoxSpec itemBox;
	public DoorSpec door;
	public UnlockableSpec unlockable;
	public BarSpec bar;
	public SoundSpec sound;

	// items
	public ItemSpec item;
	public PointGeneratorSpec pointGenerator;
	public SeatSpec seat;
	public VendingMachineSpec vendingMachine;
	public MultisizeSpec multisize;

	public WalkInsideSpec walkInside;
	public PumpSpec pump;
	public CompressorSpec compressor;

	// things
	public PaintableSpec paintable;
	public PaintSpec paint;

	public PlatformSpec platform;
	public FreeSpec free;
	public RubbishSpec rubbish;
	public BinSpec bin;
	public CornerMountedSpec cornerMounted;
	public UglyEquipmentSpec uglyEquipment;
	public NeedsCleaningSpec needsCleaning;
	public PodiumSpec podium;
	public AutofeederSpec autofeeder;
	public BreakdownSpec breakdown;
	public PlaceSandSpec placeSand;
	public AccessorySpec accessory;
	public SalinitySpec salinity;
	public ConnectToSpec connectTo;

	public PosterSpec poster;

	public LiveCultureSpec liveCulture;

	public SkirtSpec skirt;

	public PrestigeFootprintSpec prestigeFootprint;

	// rg-specific
	public SendGuestSpec sendGuest;
	public GuestStealSpec guestSteal;
	public SystemListenerSpec systemListener;
	public ConsumesPointsSpec consumesPoints;

	/// <summary>
	/// Behaviours that were non-null when Load ran, in reflection field order; later per-behaviour
	/// passes walk this list.
	/// </summary>
	List<AbstractObjectSpec> behaviourList;

	/// <summary>
	/// Names of the fields holding a behaviour, filled by Load and used by HasSpec, HasOneOfSpec
	/// and ContainsSpec.
	/// </summary>
	HashSet<string> specs;

	/// <summary>
	/// Lower-case single words for menu search; it is null until UpdateSearchTags first runs.
	/// </summary>
	HashSet<string> searchTags;

	private ModInfo modInfo;

	/// <summary>
	/// Sort key fixed once in Load from the first tag and the modified id.
	/// </summary>
	double specTagOrder;

	/// <summary>
	/// Resolved from countsAsId during Load; it stays null if that id was not yet in the store, in
	/// which case GetCountsAsSpec falls back to this spec.
	/// </summary>
	ObjectSpec countsAsSpec;

	public string GetId()
	{
		return id;
	}

	
	/// <summary>
	/// Every behaviour gets PreLoad before any gets Load, and PostLoad runs only once all have
	/// loaded, so each pass can rely on the previous pass having finished for every behaviour. Call
	/// Load before UpdateSearchTags, CreateData or any HasSpec query, because those read the lists
	/// built here.
	/// </summary>
	public void Load()
	{
		specs = new HashSet<string>();

		behaviourList = new List<AbstractObjectSpec>();
		var fields = GetType().GetFields();

		foreach(var f in fields)
		{
			var abs = f.GetValue(this) as AbstractObjectSpec;
			if (abs != null)
			{
				abs.PreLoad(this);
			}
		}
		foreach(var f in fields)
		{
			var abs = f.GetValue(this) as AbstractObjectSpec;
			if(abs != null)
			{
				behaviourList.Add(abs);
				abs.Load(this);
				specs.Add(f.Name);

				// The store keeps a list of specs for each behaviour field name, so callers can
				// find every spec that has, for example, a tank.
				Backbone.instance.store.specsByHasSpec[f.Name].Add(this);
			}
		}
		foreach(var abs in behaviourList)
		{
			abs.PostLoad(this);
		}

		// Menu tag and button are filled in from the tags only when the data left them unset;
		// explicit values are kept.
		if (this.menuTag == null && this.tags != null)
		{
			this.menuTag = Parameters.values.GetMenuTagForTags(this.tags);
		}
		if (this.menuButton == null && this.tags != null)
		{
			this.menuButton = Parameters.values.GetMenuButtonForTags(this.tags);
		}

		// The key joins up to 10 characters of the first tag (empty if there are no tags) with up
		// to 5 of the modified id before converting. Specs then sort by tag first and by id
		// second.
		specTagOrder = (((this.tags != null && this.tags.Count >= 1)?this.tags[0]:string.Empty).First(10) + GetModifiedId().First(5)).ToOrderDouble();

		ObjectSpec countsAs;
		if (countsAsId != null && Backbone.instance.store.allObjectSpecs.TryGetValue(countsAsId, out countsAs))
		{
			countsAsSpec = countsAs;
		}
	}

	/// <summary>
	/// Rebuilds the set from scratch, adding words from the localised name, menu tag, DLC tag and
	/// tags, then lets each behaviour add its own. Keys with no localised string are skipped, apart
	/// from the name.
	/// </summary>
	public void UpdateSearchTags()
	{
		if (searchTags == null)
			searchTags = new HashSet<string>();
		else
		searchTags.Clear();

		AddSearchTag(SS.Get(GetModifiedId()));

		if (menuTag != null && SS.Exists(menuTag))
		{
			AddSearchTag(SS.Get(menuTag));
		}
		if (dlcTag != null && SS.Exists(dlcTag))
		{
			AddSearchTag(SS.Get(dlcTag));
		}

		foreach(var tag in this.tags ?? Enumerable.Empty<string>())
		{
			if (SS.Exists(tag))
			{
				AddSearchTag(SS.Get(tag));
			}
		}

		foreach(var beh in behaviourList)
		{
			beh.UpdateSearchTags(this);
		}
	}

	/// <summary>
	/// Builds the info text from three parts: the optional latin line plus the name, the menu tag
	/// insert plus a rank insert, and the optional ".desc" text followed by a blank line. A
	/// multisize variant uses its original spec's menu tag.
	/// </summary>
	internal string GetIDesc()
	{
		string desc = string.Empty;
		if (SS.Exists(GetModifiedId() + ".desc"))
		{
			desc = SS.Get(GetModifiedId() + ".desc") + "\n\n";
		}
		string menuTag = GetBaseSpecMenuTag();
		string latin;
		SS.TryGet(GetModifiedId() + ".latin", out latin);
		string rankInsert = menuTag != null ? SS.Get("menuTagInsert", new object[] { SS.Get(menuTag) }) : string.Empty;

		string moreInsert = string.Empty;
		if (unlockable != null)
		{
			var rank = unlockable.GetAvailableLevel(ModelThread.model);
			// A rank of 0 adds no rank insert; any other rank adds one formatted through "rank".
			if (rank != 0)
			{
				moreInsert = SS.Get("menuTagInsert", new object[] { SS.Get("rank", new object[] { rank }) });
			}
		}
		return SS.Get("iDesc", new object[] { ((latin != null)?latin + "\n":string.Empty) + SS.Get(GetModifiedId()), rankInsert + moreInsert, desc});
	}

	/// <summary>
	/// Splits on single spaces after lower-casing, so "Clown Fish" adds "clown" and "fish". Blank
	/// input adds nothing. It writes into the set created by UpdateSearchTags.
	/// </summary>
	public void AddSearchTag(string tag)
	{
		if(string.IsNullOrWhiteSpace(tag))
		{
			return;
		}

		var words = tag.ToLowerInvariant().Split(' ');
		for(int i = 0; i < words.Length; i++)
		{
			searchTags.Add(words[i]);
		}
	}

	/// <summary>
	/// Passes a new object's data to each loaded behaviour in turn, in Load order, so each can
	/// attach its own state.
	/// </summary>
	public void CreateData(ObjectData o)
	{
		foreach(var beh in behaviourList)
		{
			if(beh != null)
				beh.CreateData(o);
		}
	}

	/// <summary>
	/// Exact, case-sensitive match; a spec with no tags has none.
	/// </summary>
	internal bool HasTag(string v)
	{
		if (tags == null)
			return false;

		foreach(var tag in tags)
		{
			if (v == tag)
				return true;
		}
		return false;
	}

	internal bool HasOneOfTags(IEnumerable<string> hasTags)
	{
		return tags.ContainsOneOf(hasTags);
	}

	/// <summary>
	/// Takes a field name such as "tank", not a type name.
	/// </summary>
	internal bool HasSpec(string specName)
	{
		return specs.Contains(specName);
	}

	internal bool HasOneOfSpec(IEnumerable<string> hasSpecs)
	{
		return specs.ContainsOneOf(hasSpecs);
	}

	/// <summary>
	/// Copies the spec by serializing it to JSON and reading it back with the shared model
	/// settings; the copy is a separate instance.
	/// </summary>
	internal ObjectSpec CloneSpec()
	{
		return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjectSpec>(Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, Model.SETTINGS));
	}

	internal bool ContainsSpec(string dataChildName)
	{
		return specs.Contains(dataChildName);
	}

	/// <summary>
	/// Listeners may rename a spec through the GetSpecId event; when no handler exists or it
	/// returns null, the plain id is used.
	/// </summary>
	internal string GetModifiedId()
	{
		return this.Get<ObjectSpec, string>(EventsSpec.GetSpecId, this) ?? id;
	}

	internal ObjectSpec GetCountsAsSpec()
	{
		return (countsAsSpec != null) ? countsAsSpec : this;
	}

	public double GetSpecTagOrder()
	{
		return specTagOrder;
	}

	public void ClearAllListeners()
	{
		_listeners.Clear();
	}

	/// <summary>
	/// Keys are copied first so that emptied event entries can be removed while looping.
	/// </summary>
	public void FlushStaleListeners()
	{
		foreach (var name in _listeners.Keys.ToList())
		{
			var listeners = _listeners[name];
			listeners.RemoveAll(l => !l.IsAlive);
			if (listeners.Count == 0)
			{
				_listeners.Remove(name);
			}
		}
	}

	/// <summary>
	/// Returns the stored list itself, after dropping dead entries, or null if nothing was ever
	/// registered for the event. It walks backwards so each RemoveAt leaves the unvisited indices
	/// unchanged.
	/// </summary>
	private List<WeakListener> GetLiveListeners(string eventName)
	{
		if (!_listeners.ContainsKey(eventName))
		{
			return null;
		}

		var listeners = _listeners[eventName];
		// Flush any dead listeners every time we emit an event
		for (var i = listeners.Count - 1; i >= 0; i--)
		{
			if (!listeners[i].IsAlive)
			{
				Debug.Log("Dead listener");
				listeners.RemoveAt(i);
			}
		}
		return listeners;
	}

	private void AddListener(string eventName, object listener, object handler)
	{
		if (!_listeners.ContainsKey(eventName))
		{
			_listeners[eventName] = new List<WeakListener>();
		}
		_listeners[eventName].Add(new WeakListener(listener, handler));
	}

	/// <summary>
	/// Event name to listeners, in registration order; that order decides which handler answers a
	/// Get.
	/// </summary>
	private Dictionary<string, List<WeakListener>> _listeners =
	new Dictionary<string, List<WeakListener>>();

	/// <summary>
	/// Holds the listener only weakly, so a registration does not keep the listener object alive,
	/// while the handler delegate is held strongly.
	/// </summary>
	private class WeakListener
	{
		public readonly WeakReference Listener;
		public readonly object Handler;

		public WeakListener(object listener, object handler)
		{
			Listener = new WeakReference(listener);
			Handler = handler;
		}

		public bool IsAlive
		{
			get { return Listener.IsAlive && Listener.Target != null; }
		}
	}

	/// <summary>
	/// Removes every registration of this listener for the event, along with any dead entries found
	/// there.
	/// </summary>
	public void StopListening(object listener, string eventName)
	{
		if(_listeners.ContainsKey(eventName))
		{
			_listeners[eventName].RemoveAll(l => !l.IsAlive || l.Listener.Target == listener);
		}
	}

	public void RegisterDo(object listener, string eventName, Action handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T>(object listener, string eventName, Func<T> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public void RegisterGet<T, U, V, TResult>(object listener, string eventName, Func<T, U, V, TResult> handler)
	{
		AddListener(eventName, listener, handler);
	}

	/// <summary>
	/// Calls every live handler that is a plain Action; handlers of other types are logged and
	/// skipped.
	/// </summary>
	public void Do(string eventName)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Action;
				if (handler != null)
				{
					handler();
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
	}

	public void Do<T>(string eventName, T param)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Action<T>;
				if (handler != null)
				{
					handler(param);
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
	}

	/// <summary>
	/// The first live handler of the matching Func type answers and the rest are never asked; with
	/// no match, default(TResult) comes back, such as null or 0.
	/// </summary>
	public TResult Get<TResult>(string eventName)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<TResult>;
				if (handler != null)
				{
					return handler();
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return default(TResult);
	}

	/// <summary>
	/// Unlike Get, every matching handler is called, and their lists are joined in registration
	/// order.
	/// </summary>
	public List<T> GetMany<T>(string eventName)
	{
		var listeners = GetLiveListeners(eventName);
		var results = new List<T>();
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<List<T>>;
				if (handler != null)
				{
					results.AddRange(handler());
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return results;
	}

	public List<T> GetMany<U, T>(string eventName, U param1)
	{
		var listeners = GetLiveListeners(eventName);
		var results = new List<T>();
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<U, List<T>>;
				if (handler != null)
				{
					var result = handler(param1);
					// A handler may return null to contribute nothing.
					if (result != null)
					{
						results.AddRange(result);
					}
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return results;
	}

	public TResult Get<T, TResult>(string eventName, T param1)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<T, TResult>;
				if (handler != null)
				{
					return handler(param1);
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return default(TResult);
	}

	public TResult Get<T, U, V, TResult>(string eventName, T param1, U param2, V param3)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<T, U, V, TResult>;
				if (handler != null)
				{
					return handler(param1, param2, param3);
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return default(TResult);
	}

	/// <summary>
	/// Same as Get with one argument, except the caller's fallback is returned when no handler
	/// matches.
	/// </summary>
	public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<T, TResult>;
				if (handler != null)
				{
					return handler(param1);
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return defaultValue;
	}

	public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
	{
		var listeners = GetLiveListeners(eventName);
		if (listeners != null)
		{
			foreach (var item in listeners)
			{
				var handler = item.Handler as Func<TResult>;
				if (handler != null)
				{
					return handler();
				}
				else
				{
					Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + item.Listener.Target + "'");
				}
			}
		}
		return defaultValue;
	}

	/// <summary>
	/// Joins with ", " and cuts the trailing separator: ["fish", "coral"] builds "fish, coral, "
	/// and returns "fish, coral".
	/// </summary>
	internal string GetTagsString()
	{
		var result = string.Empty;
		foreach (var item in tags)
		{
			result = result + item + ", ";
		}
		return result.Substring(0, result.Length - 2);
	}

	public string GetMenuTag()
	{
		return this.menuTag;
	}

	public string GetBaseSpecMenuTag()
	{
		return multisize != null ? multisize.originalMultiSpec.menuTag : menuTag;
	}

	internal IEnumerable<string> GetSearchTags()
	{
		return searchTags;
	}

	public override string ToString()
	{
		return this.id;
	}

	public void SetModInfo(ModInfo modInfo)
	{
		this.modInfo = modInfo;
	}

	public ModInfo GetModInfo()
	{
		return this.modInfo;
	}

	/// <summary>
	/// Two specs are equal when their ids match, whatever their other fields, and GetHashCode uses
	/// the same id.
	/// </summary>
	public bool Equals(ObjectSpec other)
	{
		if (other == null)
			return false;

		return id == other.id;
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as ObjectSpec);
	}

	/// <summary>
	/// The casts to object stop this operator from calling itself; if either side is null the
	/// result is true only when both are.
	/// </summary>
	public static bool operator ==(ObjectSpec one, ObjectSpec two)
	{
		if (((object)one == null) || ((object)two == null))
		{
			return object.Equals(one, two);
		}
		return one.Equals(two);
	}

	public static bool operator !=(ObjectSpec one, ObjectSpec two)
	{
		return !(one == two);
	}
}
