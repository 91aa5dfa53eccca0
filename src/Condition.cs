/*
 * Evaluates scenario objectives and triggers against the live game model. A Condition has one
 * public field per kind of check; Load picks the first non-null one and stores it with its
 * scenario section. From then on IsComplete, HasInserts and AddInserts forward to that single
 * SubCondition. Most SubCondition subclasses read the Model in IsComplete, cache a progress count
 * and raise their changed flag when that count moves; AddInserts later turns the cached count and
 * its targets into text inserts. Load must run before the other members, and AddInserts reports
 * values from the latest IsComplete call, so that call comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.Reflection;

public class Condition
{
	/// <summary>
	/// The one active check chosen by Load. It is private, so the reflection in Load never treats
	/// it as a candidate.
	/// </summary>
	private SubCondition condition;

	/// <summary>
	/// Every public instance field of this class must be a SubCondition type, because Load casts
	/// each value to SubCondition; a non-null field of any other type would make that cast throw.
	/// </summary>
	public Exist exist;

	public AquariumOpen aquariumOpen;

	public Staff staff;

	public HavePoints havePoints;
	public HavePrestigeFromSource havePrestigeFromSource;
	public TotalPrestigeFromSource totalPrestigeFromSource;

	public HaveMoney haveMoney;

	public CombinedPointValue combinedPointValue;

	public TankPointValue tankPointValue;
	public UnlockSpec unlocked;
	public UnlockedOrUnlockable unlockedOrUnlockable;
	public NotInAquarium notInAquarium;
	public XNotInAquarium xNotInAquarium;
	public Researching researching;

	public PointIncome pointIncome;

	public Rank rank;

	public HoverDone hoverDone;
	public PanDone panDone;
	public OrbitDone orbitDone;
	public ZoomDone zoomDone;
	public HomeDone homeDone;
	public MoveDone moveDone;
	public PauseDone paused;

	public ObjectivesComplete objectivesComplete;
	public Tank tank;
	public Timer timer;

	public AnimalHungry animalHungry;

	public TicksSinceSectionStarted ticksSinceSectionStarted;
	public TicksSinceSectionFinished ticksSinceSectionFinished;
	public RealTimeSinceSectionStarted realTimeSinceSectionStarted;

	public ItemSold itemSold;
	public ItemDailySold itemDailySales;
	public HaveDailyRevenue haveDailyRevenue;

	public UI ui;

	public Tool tool;
	public Zones zones;

	public Bred bred;
	public CompleteTrade completeTrade;

	public MaxSideObjectives maxSideObjectives;

	public FishAvailability fishAvailability;
	public UnlimitedMoney unlimitedMoney;

	public ObserveTask observeTask;
	public FeedTask feedTask;
	public Talks talks;

	public ObjectPrestigeValue objectPrestigeValue;

	public void Load (ScenarioSection section)
	{
		// GetFields with no binding flags returns public fields only. When more than one is set,
		// whichever reflection returns first wins, and reflection does not guarantee declaration
		// order.
		var fields = this.GetType().GetFields();

		foreach (var f in fields)
		{
			var c = (SubCondition) f.GetValue(this);

			if (c != null)
			{
				// The first non-null field becomes the active check and is tied to the section,
				// which checks such as ObjectivesComplete query later; the break ends the scan
				// there.
				condition = c;
				condition.section = section;
				// ObjectivesComplete dereferences section in its IsComplete, so a missing section
				// is flagged here with a warning as soon as the condition loads.
				if (section == null && condition.GetType() == typeof(ObjectivesComplete))
				{
					Debug.LogWarning("Warning: condition is ObjectivesComplete but doesn't have a scenario attached. Is it in the Global Triggers section?");
				}
				break;
			}
		}
	}

	/// <summary>
	/// Forwards to the active check. Load must have found a non-null field, otherwise condition is
	/// null and this call throws.
	/// </summary>
	internal bool IsComplete(Model model)
	{
		return condition.IsComplete(model);
	}

	/// <summary>
	/// Reports through changed whether the active check's progress moved since the last call, then
	/// clears the flag so each movement is reported once. The return value says whether the check
	/// wants text inserts at all.
	/// </summary>
	internal bool HasInserts(ref bool changed)
	{
		changed = condition.changed;
		condition.changed = false;
		return condition.insert;
	}

	/// <summary>
	/// Adds inserts only when a check is present and its insert flag is set. The list is appended
	/// to and never cleared here, so the caller controls what was in it before.
	/// </summary>
	internal void AddInserts(List<string> insertList, Model model)
	{
		if (condition != null)
		{
			if (condition.insert)
			{
				condition.AddInserts(insertList, model);
			}
		}
	}

    /// <summary>
    /// Two Conditions are equal when their active checks are equal, or when neither has one. This
    /// goes through the SubCondition overload of Equals.
    /// </summary>
    public bool Equals(Condition other)
    {
        if (other == null)
            return false;
        if (condition == null)
            return other.condition == null;
        return condition.Equals(other.condition);
    }

    /// <summary>
    /// Hashes the active check, so it needs Load to have set one.
    /// </summary>
    public override int GetHashCode() => condition.GetHashCode();

    public override bool Equals(object obj) => Equals(obj as Condition);

	/// <summary>
	/// Base for every check kind. section and changed are runtime state marked JsonIgnore, while
	/// insert belongs to the check's own settings.
	/// </summary>
	public abstract class SubCondition
	{
		[JsonIgnore] public ScenarioSection section;
		public bool insert;
		[JsonIgnore] public bool changed;

		/// <summary>
		/// Returns whether the check passes now; subclasses that track progress also refresh their
		/// cached count and the changed flag here.
		/// </summary>
		public abstract bool IsComplete(Model model);
	    /// <summary>
	    /// The default adds nothing; subclasses that override it append their values in a fixed
	    /// order.
	    /// </summary>
	    public virtual void AddInserts(List<string> insertList, Model model) {}

	    /// <summary>
	    /// Equality compares the two checks' JSON text under Model.SETTINGS, so members marked
	    /// JsonIgnore (section, changed and several cached counters) never affect it.
	    /// </summary>
	    public bool Equals(SubCondition other)
	    {
	        if (other == null)
	            return false;
	        return (JsonConvert.SerializeObject(this, Formatting.None, Model.SETTINGS)
	            .Equals(JsonConvert.SerializeObject(other, Formatting.None, Model.SETTINGS)));
        }

	    /// <summary>
	    /// The hash is built from the same serialized text as Equals, so checks that compare equal
	    /// also hash alike.
	    /// </summary>
	    public override int GetHashCode() => JsonConvert.SerializeObject(this, Formatting.None, Model.SETTINGS).GetHashCode();

	    public override bool Equals(object obj) => Equals(obj as SubCondition);
    }

	/// <summary>
	/// Passes when the staff manager holds at least quantity staff objects.
	/// </summary>
	public class Staff : SubCondition
	{
		public int quantity;

		[JsonIgnore] private int howMany;

		public override bool IsComplete(Model model)
		{
			var staff = model.playerData.staffManager.staffObjects;
			// The count is kept for AddInserts even when the check passes; this class does not set
			// changed.
			howMany = staff.Count;
			if (staff.Count < quantity)
			{
				return false;
			}

			return true;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}

	    /// <summary>
	    /// Only quantity counts when a Staff is compared as Staff or through object.Equals. Calls
	    /// through the SubCondition overload, which is the one Condition.Equals makes, still use
	    /// the JSON comparison.
	    /// </summary>
	    public bool Equals(Staff other)
	    {
	        if (other == null)
	            return false;
	        return quantity.Equals(other.quantity);
	    }

	    public override int GetHashCode() => quantity;
	    public override bool Equals(object obj) => Equals(obj as Staff);
    }

	/// <summary>
	/// Counts world objects chosen by id, tag, menuTag or spec, narrows them with every filter
	/// whose field is set, and compares the result with quantity.
	/// </summary>
	public class Exist : SubCondition
	{
		/// <summary>
		/// Filters bred animals by the hue and pattern recorded for their parents. specify asks for
		/// an exact pair, the nonDefault flags reject value 0, and differentColor and
		/// differentPattern allow one object per distinct value.
		/// </summary>
		public class Hybrid
		{
			public bool nonDefaultColor;
			public bool nonDefaultPattern;
			public int[] specify;
			public bool differentColor;
			public bool differentPattern;

			/// <summary>
			/// specify holds the colour index and then the pattern index. The display name comes
			/// from the hybridiser of the given spec, and callers pass Exist.id, so id must be set.
			/// </summary>
			internal string GetDisplayName(string specId)
			{
				return Backbone.instance.store.allObjectSpecs[specId].Get<AnimalStats>(Events.GetAnimalStats).hybridiser.GetDisplayName(specify[0], specify[1]);
			}

			/// <summary>
			/// Rejects objects with no animal, no breeding present, or stats without a hybridiser.
			/// An animal with no recorded parent data is treated as hue 0 and pattern 0.
			/// </summary>
			private bool IsValid (ObjectData o, HashSet<int> set)
			{
				if (o.animal == null || !o.model.IsBreedingPresent())
				{
					return false;
				}
				var stats = o.animal.GetAnimalStats();
				if (stats == null || stats.hybridiser == null)
				{
					return false;
				}

				Breeding.ParentData parentData;
				int hue = 0;
				int pattern = 0;
				if (o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out parentData))
				{
					hue = parentData.hue;
					pattern = parentData.pattern;
				}

				// specify overrides every other option. With exactly two entries the object passes
				// only on an exact hue and pattern match; any other length logs a warning and
				// rejects.
				if (specify != null)
				{
					if (specify.Length != 2)
					{
						Debug.LogWarning("Warning: exist.hybrid.specify objective requirement is not length 2 (colorIndex, patternIndex)");
						return false;
					}
					return (hue == specify[0] && pattern == specify[1]);
				}

				// ret is only ever lowered, so any failing rule rejects the object, and both
				// nonDefault rules are checked on their own.
				bool ret = true;

				if (nonDefaultColor && hue == 0)
				{
					ret = false;
				}

				if (nonDefaultPattern && pattern == 0)
				{
					ret = false;
				}

				// set records the keys already seen, so among objects that share a key only the
				// first one in list order passes. The key is added even when a nonDefault rule has
				// already failed the object.
				if (set != null)
				{
					int setValue;
					if (differentColor && differentPattern)
					{
						// Packs both values into one key: pattern 2 and hue 5 give 2005. Pairs
						// stay apart only while hue is below 1000.
						setValue = (pattern * 1000) + hue;
					}
					else if (differentColor)
					{
						setValue = hue;
					}
					else
					{
						// Reached only with differentPattern alone, because set is null unless one
						// of the two flags is on.
						setValue = pattern;
					}

					if (set.Contains(setValue))
					{
						ret = false;
					}
					else
					{
						set.Add(setValue);
					}
				}

				return ret;
			}

			/// <summary>
			/// A new set on each call means distinctness is judged only within this one list.
			/// List.RemoveAll visits items in order, and that order decides which duplicate
			/// survives.
			/// </summary>
			internal void RemoveInvalid(List<ObjectData> collection)
			{
				HashSet<int> set = null;
				if (differentColor || differentPattern)
				{
					set = new HashSet<int>();
				}
				collection.RemoveAll(o => !IsValid(o, set));
			}

		}

		/// <summary>
		/// insertOverride only replaces the object name in AddInserts. The other fields select or
		/// filter objects as GetHowMany describes, and zero, false or null leaves a filter off.
		/// </summary>
		public string insertOverride;
		public string id;
		public string spec;
		public string tag;
		public string menuTag;
		public string eats;
		public int quantity;
		public string hostedOn;
		public string hostedOnTag;
		public string hosts;
		public string[] hostsMany;
		public string hostsTag;
		public string hostsTrait;
		public bool fillTank;
		public bool differentSpec;
		public int size;
		public int footprint;
		public PointValue pointValue;
		public bool earnsScience;
		public GuestData.Moodlet lowMoodlet;
		public bool broken;
		public bool fullyGrown;
		public bool grower;
		public bool supplement;
		public bool coldwater;
		public bool superchilled;
		public bool abyssal;
		public bool fed;
		public string hasSkill;
		public string talkType;
		public bool aboutToLevel;
		public string salinity;
		public string assignedAccessory;
		public string equippedAccessory;
		public bool breedingHasMate;
		public bool exactQuantity;
		public bool lessThan;
		public bool connectedToSomething;
		public Hybrid hybrid;
		public string seen;
		public bool requirementsMet;
		public string paintGroup;

		/// <summary>
		/// The latest count from IsComplete. It is marked JsonIgnore, so it stays out of the
		/// serialized equality check.
		/// </summary>
		[JsonIgnore] private int howMany;

		/// <summary>
		/// changed is only set here, never cleared; Condition.HasInserts clears it after reading
		/// it.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			var hm = GetHowMany(model);

			changed = changed || !(howMany == hm);
			howMany = hm;

			// lessThan makes quantity a strict upper bound: with quantity 3, a count of 2 passes
			// and 3 fails. Without it the count must reach quantity, and exactQuantity then also
			// requires the count to equal it.
			if ((lessThan && howMany >= quantity) || (!lessThan && howMany < quantity))
			{
				return false;
			}

			if (exactQuantity && howMany != quantity)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Objects are chosen by the first set field, in the order id, tag, menuTag, spec. The list
		/// is handed back with ReturnToListPool on both exits that follow this selection.
		/// </summary>
		public int GetHowMany(Model model)
		{
			List<ObjectData> objects = null;

			if (id != null)
			{
				objects = model.GetObjectsBySpecId(id);
			}
			else if (tag != null)
			{
				objects = model.GetObjectsByTag(tag);
			}
			else if (menuTag != null)
			{
				// For menuTag, the matches are copied into a pooled list so the filters below can
				// remove from it just as from the other sources.
				objects = ListPool<ObjectData>.GetList();

				foreach (var o in model.objects.Where(o => o.GetSpec().menuTag == menuTag))
				{
					objects.Add(o);
				}
			}
			else if (spec != null)
			{
				objects = model.GetObjectsByHasSpec(spec);
			}
			else
			{
				Debug.LogWarning("Warning: Objective 'Exist' conditions need either an id, tag or spec to select objects.");
				return 0;
			}

			// Only objects placed in the game world count. Each later filter removes the objects
			// that fail it, so all set filters must hold together.
			objects.RemoveAll(o => !o.inGameWorld);

			if (requirementsMet)
			{
				objects.RemoveAll(o => !o.Get<bool>(Events.IsAllRequirementsMet));
			}

			// The fed, eats, coldwater, superchilled, abyssal, size and fullyGrown filters read
			// o.animal directly, so when they are set the selection must contain only animals.
			if (fed)
			{
				objects.RemoveAll(o => !o.animal.fed);
			}

			if (eats != null)
			{
				objects.RemoveAll(o => o.animal.GetAnimalStats().eats == null || o.animal.GetAnimalStats().eats.item != eats);
			}

			if (coldwater)
			{
				objects.RemoveAll(o => !o.animal.IsColdwater());
			}

			if (superchilled)
			{
				// superchilled keeps only animals whose stats have coldwater data and cannot live
				// in coldwater.
				objects.RemoveAll(o =>
				{
					var stats = o.animal.GetAnimalStats();
					return stats.isColdwater == null || stats.isColdwater.canLiveInColdwater;
				});
			}

			if (abyssal)
			{
				objects.RemoveAll(o => o.animal.GetAnimalStats().needsAbyssal == null);
			}

			if (hostedOn != null)
			{
				// hostedOn keeps objects whose host has that spec id; hostedOnTag keeps objects
				// whose host's spec lists that host tag.
				objects.RemoveAll(o => o.hosting.hostObject == null || o.hosting.hostObject.specId != hostedOn);
			}

			if (hostedOnTag != null)
			{
				objects.RemoveAll(o => o.hosting.hostObject == null || o.hosting.hostObject.GetSpec().hosting.hostTags == null || !o.hosting.hostObject.GetSpec().hosting.hostTags.Contains(hostedOnTag));
			}

			if (hosts != null)
			{
				// Keeps objects hosting more children of spec hosts than GetNeedsMoreThan allows.
				// Without fillTank that limit is 0, so one child is enough.
				objects.RemoveAll(o => o.hosting.GetObjectsHostedOnMe().Count(child => child.specId == hosts) <= GetNeedsMoreThan(o, hosts));
			}

			if (hostsMany != null)
			{
				// Keeps an object only if each spec in hostsMany appears at least once among its
				// hosted children; the first missing spec removes it.
				objects.RemoveAll(o =>
				{
					foreach (var hostSpec in hostsMany)
					{
						var found = false;
						foreach (var child in o.hosting.GetObjectsHostedOnMe())
						{
							if (child.specId == hostSpec)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							return true;
						}
					}
					return false;
				});
			}

			if (hostsTag != null)
			{
				// hostsTag needs at least one hosted child that carries the tag.
				objects.RemoveAll(o => o.hosting.GetObjectsHostedOnMe().Count(child => child.HasTag(hostsTag)) == 0);
			}

			// size is a minimum, so smaller animals are dropped, and 0 turns it off. footprint
			// works the same way on the number of 'x' cells in the object's map.
			if (size != 0)
			{
				objects.RemoveAll(o => o.animal.size < size);
			}

			if (footprint != 0)
			{
				objects.RemoveAll(o => o.map.Count('x') < footprint);
			}

			if (earnsScience)
			{
				objects.RemoveAll(o =>
				{
					var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.science == null;
				});
			}

			// lowMoodlet keeps guests for whom that moodlet is an issue; NONE turns the filter
			// off.
			if (lowMoodlet != GuestData.Moodlet.NONE)
			{
				objects.RemoveAll(o =>
				{
					return !o.guest.IsMoodletIssue(lowMoodlet);
				});
			}

			if (broken)
			{
				// broken keeps objects whose chemistry part reports a breakdown.
				objects.RemoveAll(o => !o.chemistry.BrokenDown());
			}

			if (fullyGrown)
			{
				objects.RemoveAll(o => !o.animal.IsFullyGrown());
			}

			// grower drops animals whose stats require a supplement and keeps objects with no
			// stats. supplement, below, keeps only animals that require one.
			if (grower)
			{
				objects.RemoveAll(o =>
				{
					var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats != null && stats.reqSupplement != null;
				});
			}

			if (supplement)
			{
				objects.RemoveAll(o => o.Get<AnimalStats>(Events.GetAnimalStats).reqSupplement == null);
			}

			if (hasSkill != null)
			{
				// hasSkill, aboutToLevel, assignedAccessory and equippedAccessory keep only staff
				// objects that pass their test; non-staff objects are dropped.
				objects.RemoveAll(o => o.staff == null || !o.staff.skills.ContainsKey(hasSkill));
			}

			if (talkType != null)
			{
				objects.RemoveAll(o => o.podium == null || !o.podium.HasTalk(talkType));
			}

			if (aboutToLevel)
			{
				// aboutToLevel keeps staff whose experience is at or above this fixed threshold.
				objects.RemoveAll(o => o.staff == null || o.staff.experience < 0.99741715f);
			}

			if (salinity != null)
			{
				// Objects with no salinity data are dropped before CanGoIn is asked.
				objects.RemoveAll(o => o.salinity == null || !o.salinity.CanGoIn(salinity, false));
			}

			if (assignedAccessory != null)
			{
				objects.RemoveAll(o => o.staff == null || !o.staff.IsAssignedAccessory(assignedAccessory));
			}

			if (equippedAccessory != null)
			{
				objects.RemoveAll(o => o.staff == null || !ItemData.DoesHostHaveItem(o, equippedAccessory));
			}

			if (breedingHasMate)
			{
				// A mateUID of 0 counts as no mate here, so such animals are dropped together with
				// non-animals and animals without breeding data.
				objects.RemoveAll(o => o.animal == null || o.animal.breedingData == null || o.animal.breedingData.mateUID == 0);
			}

			if (connectedToSomething)
			{
				// connectedToSomething keeps objects that have a connection part with at least one
				// connected uid.
				objects.RemoveAll(o => o.connectTo == null || o.connectTo.connectedToUID.Count == 0);
			}

			if (hybrid != null)
			{
				// Hybrid filtering runs after every other filter, so its distinct-value set sees
				// only the objects that survived them.
				hybrid.RemoveInvalid(objects);
			}

			if (seen != null)
			{
				// seen keeps guests whose record of unique sightings has that key.
				objects.RemoveAll(o => o.guest == null || !o.guest.seen.unique.ContainsKey(seen));
			}

			if (paintGroup != null)
			{
				// The object's paint theme is mapped to a paint group through the store. Objects
				// with no paintable part or no theme are dropped first, so the lookup never gets a
				// null key.
				objects.RemoveAll(o => o.paintable == null || o.paintable.theme == null
                                                           || Backbone.instance.store.paintGroupByTheme[o.paintable.theme] != paintGroup);
			}

			// With differentSpec the result counts distinct counts-as specs rather than objects:
			// three objects of spec A and one of spec B give 2. Objects for which the baby-stats
			// check returns true are skipped.
			if (differentSpec)
			{
				HashSet<ObjectSpec> specs = new HashSet<ObjectSpec>();
				foreach (var o in objects)
				{
					if (!o.CheckStats(stats => stats.baby != null))
					{
						specs.Add(o.GetCountsAsSpec());
					}
				}
				objects.ReturnToListPool();
				return specs.Count;
			}

			var ret = objects.Count;
			objects.ReturnToListPool();
			return ret;
		}

		/// <summary>
		/// The threshold the hosted count must exceed. With fillTank, a host that has a tank and an
		/// animal spec, it is tank volume divided by the spec's starting size in integer division,
		/// minus one: volume 20 and size 4 give 4, so 5 children are needed. Otherwise it is 0.
		/// </summary>
		private int GetNeedsMoreThan(ObjectData o, string specId)
		{
			var ret = 0;
			var spec = Backbone.instance.store.allObjectSpecs[specId];

			if (fillTank && o.tank != null && spec.animal != null)
			{
				ret = (o.tank.GetVolume() / spec.animal.startingSize) - 1;
			}

			return ret;
		}

		/// <summary>
		/// Appends seven entries in this order: current count, target, name, the two 'different'
		/// strings, hybrid name and paint group. Unused slots get empty strings, so the positions
		/// never shift.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			// The name is taken from insertOverride, then id, tag and menuTag; a selection made by
			// spec alone gets an empty name.
			if (insertOverride != null)
			{
				insertList.Add(SS.Get(insertOverride));
			}
			else if (id != null)
			{
				insertList.Add(SS.Get(id));
			}
			else if (tag != null)
			{
				insertList.Add(SS.Get(tag));
			}
			else if (menuTag != null)
			{
				insertList.Add(SS.Get(menuTag));
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (differentSpec)
			{
				insertList.Add(SS.Get("different"));
				insertList.Add(SS.Get("differentStart"));
			}
			else
			{
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}

			// The hybrid name needs both specify and id, because GetDisplayName looks up the spec
			// by id.
			if (hybrid != null && hybrid.specify != null)
			{
				insertList.Add(hybrid.GetDisplayName(id));
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (paintGroup != null)
			{
				insertList.Add(SS.Get(paintGroup));
			}
			else
			{
				insertList.Add(string.Empty);
			}
		}
	}

	/// <summary>
	/// Passes when at least one tank survives all set filters. With hostsMany, pointValues or
	/// plantDestructionChanceZero, the best surviving tank must also meet the final target.
	/// </summary>
	public class Tank : SubCondition
	{
		/// <summary>
		/// One requirement on a tank's hosted children: a selector (id, tag or menuTag), a minimum
		/// quantity, and optional per-child criteria checked by FulfilsCriteria.
		/// </summary>
		public class HostData
		{
			public string insertOverride;
			public string id;
			public string tag;
			public string menuTag;
			public int quantity;
			public bool differentSpec;
			public bool requirementsMet;
			public int animalSizeAtLeast;
			public bool fullyGrown;
			public string eats;
			public bool shoaler;
			public bool wimp;
			public bool activeSwimmer;
			public bool greedy;
			public bool armored;
			public bool bully;
			public bool scavenger;
			public bool plantLover;
			public bool rockLover;
			public bool caveLover;
			public bool nonImmobile;
			public string autofeederType;
			public bool includeConnectedPumps;
		}

		public string salinity;
		public bool isAcidic;
		public bool isHeated;
		public bool isChilled;
		public bool isFiltered;
		public bool isAirConditioned;
		public bool isRounded;
		public bool isLit;
		public int light;
		public bool guestsCantAccess;
		public bool adjacentPlatform;
		public bool accessible;
		public bool noEquipmentConnected;
		public bool connectedToPump;
		public int footprint;
		public int sizeM;
		public int sizeN;
		public int volume;
		public string isSpec;
		/// <summary>
		/// orSpecs lists further modified ids accepted alongside isSpec; it is read only when
		/// isSpec is set.
		/// </summary>
		public HashSet<string> orSpecs;
		public int rock;
		public int plant;
		public int cave;
		public int floatingCover;
		public int bogwood;
		public int fluffyFoliage;
		public int flatSurface;
		public int verticalSurface;
		public int enrichment;
		public int ice;
		public int den;
		/// <summary>
		/// isNotUID excludes one tank, and isNotUIDBelow excludes every tank whose uid is at or
		/// below it; 0 turns either off.
		/// </summary>
		public int isNotUID;
		public int isNotUIDBelow;
		public int skimming;
		public HostData[] hostsMany;
		public PointValue[] pointValues;
		public int openSpace;
		public bool plantDestructionChanceZero;
		public int land;
		public bool requirementsMet;
		public string paint;
		[JsonIgnore] private int howMany;

		public override bool IsComplete(Model model)
		{
			// Starts from every object with a tank spec. Each set filter then removes tanks, so
			// all of them must hold on the same tank.
			List<ObjectData> tanks = model.GetObjectsByHasSpec("tank");

			if (isSpec != null)
			{
				tanks.RemoveAll(o => o.GetModifiedId() != isSpec && (orSpecs == null || !orSpecs.Contains(o.GetModifiedId())));
			}

			if (salinity != null)
			{
				// The name "saltwater" is compared as null, so a pool with no water type counts as
				// saltwater; any other name must match exactly.
				tanks.RemoveAll(o => (model.systemManager.GetPoolByNodeObject(o).waterType != (salinity == "saltwater" ? null : salinity)));
			}

			if (isNotUID != 0)
			{
				tanks.RemoveAll(o => o.uid == isNotUID);
			}

			if (isNotUIDBelow != 0)
			{
				tanks.RemoveAll(o => o.uid <= isNotUIDBelow);
			}

			if (adjacentPlatform)
			{
				tanks.RemoveAll(o => !o.tank.IsPlatformAdjacent());
			}

			if (accessible)
			{
				tanks.RemoveAll(o => !o.tank.IsAccessibleToFloor());
			}

			// Heating and chilling are exclusive: isChilled is tested only when isHeated is off.
			if (isHeated)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyHeated());
			}
			else if (isChilled)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyChilled());
			}

			if (isAcidic)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyAcidic());
			}

			if (isLit)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyLit());
			}

			if (light != 0)
			{
				tanks.RemoveAll(o => o.tank.GetLighting() < light);
			}

			if (isRounded)
			{
				tanks.RemoveAll(o => !o.tank.IsRounded());
			}

			if (isFiltered)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyFiltered());
			}

			if (isAirConditioned)
			{
				tanks.RemoveAll(o => !o.tank.IsSufficientlyAirConditioned());
			}

			if (footprint != 0)
			{
				// footprint counts the 'x' cells in the tank's map, and volume and light are
				// minimums; 0 turns each off.
				tanks.RemoveAll(o => o.map.Count('x') < footprint);
			}

			if (paint != null)
			{
				// paint names a paint spec, and a tank must carry that spec's theme.
				ObjectSpec paintSpec = Backbone.instance.store.allObjectSpecs[paint];
				tanks.RemoveAll(o => o.paintable == null || o.paintable.theme != paintSpec.paint.theme);
			}

			if (volume != 0)
			{
				tanks.RemoveAll(o => o.tank.GetVolume() < volume);
			}

			if (sizeM != 0)
			{
				// sizeM and sizeN must equal the dimensions MultisizeSpec reads from the tank's
				// spec id; 0 leaves that dimension free.
				tanks.RemoveAll(o => sizeM != MultisizeSpec.GetMFromId(o.specId));
			}

			if (sizeN != 0)
			{
				tanks.RemoveAll(o => sizeN != MultisizeSpec.GetNFromId(o.specId));
			}

			if (connectedToPump)
			{
				// Keeps tanks whose water pool contains at least one node whose main object is a
				// pump.
				tanks.RemoveAll(o => model.systemManager.GetPoolByNodeObject(o).nodeObjects.Count(n => n.mainObject.pump != null) == 0);
			}

			// Each decoration filter counts matching items in the tank through CountReqHowMany and
			// keeps tanks with at least the required number; the first out value is discarded.
			if (rock != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, TankData.CountLikesRock, TankData.CountHowManyRock, out int _, out int HowManyRock);
					return HowManyRock < rock;
				});
			}

			if (plant != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, TankData.CountLikesPlant, TankData.CountHowManyPlant, out int _, out int HowManyPlant);
					return HowManyPlant < plant;
				});
			}

			if (cave != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, TankData.CountLikesCave, TankData.CountHowManyCave, out int _, out int HowManyCave);
					return HowManyCave < cave;
				});
			}

			if (floatingCover != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesFloatingCover.CountLikes, AnimalStats.LikesFloatingCover.CountHowMany, out var _, out var HowManyFloatingCover);
					return HowManyFloatingCover < floatingCover;
				});
			}

			if (bogwood != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesBogwood.CountLikesBogwood, AnimalStats.LikesBogwood.CountHowManyBogwood, out var _, out var HowManyBogwood);
					return HowManyBogwood < bogwood;
				});
			}

			if (fluffyFoliage != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesFluffyFoliage.CountLikes, AnimalStats.LikesFluffyFoliage.CountHowMany, out var _, out var HowManyFluffyFoliage);
					return HowManyFluffyFoliage < fluffyFoliage;
				});
			}

			if (flatSurface != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesFlatSurface.CountLikes, AnimalStats.LikesFlatSurface.CountHowMany, out var _, out var HowManyFlatSurface);
					return HowManyFlatSurface < flatSurface;
				});
			}

			if (verticalSurface != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesVerticalSurface.CountLikes, AnimalStats.LikesVerticalSurface.CountHowMany, out var _, out var HowManyVerticalSurface);
					return HowManyVerticalSurface < verticalSurface;
				});
			}

			if (enrichment != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesEnrichment.CountLikes, AnimalStats.LikesEnrichment.CountHowMany, out var _, out var HowManyEnrichment);
					return HowManyEnrichment < enrichment;
				});
			}

			if (ice != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesIce.CountLikes, AnimalStats.LikesIce.CountHowMany, out var _, out var HowManyIce);
					return HowManyIce < ice;
				});
			}

			if (den != 0)
			{
				tanks.RemoveAll(o =>
				{
					TankData.CountReqHowMany(o, AnimalStats.LikesDen.CountLikesDen, AnimalStats.LikesDen.CountHowManyDen, out var _, out var HowManyDen);
					return HowManyDen < den;
				});
			}

			if (noEquipmentConnected)
			{
				// Drops tanks for which HostedObjectSatisfied reports a hosted chemistry object
				// that is itself externally hosted.
				tanks.RemoveAll(o => o.hosting.HostedObjectSatisfied(child => child.HasSpec("chemistry") && child.hosting != null && child.hosting.IsExternallyHosted()));
			}

			if (guestsCantAccess)
			{
				tanks.RemoveAll(o => o.tank.GuestCanAccess());
			}

			if (skimming != 0)
			{
				// skimming is an upper limit: tanks whose pool has more skimming than it are
				// dropped.
				tanks.RemoveAll(o => o.model.systemManager.GetPoolByNodeObject(o).skimming > skimming);
			}

			if (openSpace != 0)
			{
				// openSpace and land are minimums, checked through the open-space host test and
				// the tank spec's land capacity for this object.
				tanks.RemoveAll(o => !AnimalStats.OpenSpace.IsOpenSpaceHost(o, openSpace));
			}

			if (land != 0)
			{
				tanks.RemoveAll(o => o.GetSpec().tank.GetLandCapacity(model, o) < land);
			}

			if (requirementsMet)
			{
				// Drops a tank if any hosted child reports unmet requirements; children that give
				// no answer count as met.
				tanks.RemoveAll(o => GetObjectsHostedOn(o, false).FirstOrDefault(c => !c.GetWithDefault(Events.IsAllRequirementsMet, true)) != null);
			}

			// optimized since there are some very high-volume requirements in eg. nursery fundraising
			// the previous code was disqualifying tanks multiple times for multiple requirements.
			// If we know, however, that a certain requirement makes all others unobtainable (i.e. it's the last one and pointValues is not used)
			// we can finally get away with the remove-as-we-go pattern.
			bool isOftenFailed = false;
			// counts maps each surviving tank to its progress value: the count for the last
			// hostsMany entry, the last point value, or the plant death chance. The tank shown in
			// progress is chosen from it.
			var counts = new Dictionary<ObjectData, int>();
			if (hostsMany != null)
			{
				HashSet<string> specs = new HashSet<string>();
				for (int i = 0; i < hostsMany.Length; i++)
				{
					var hostMany = hostsMany[i];

					// Only the last entry, and only when pointValues is absent, uses the counting
					// path; earlier entries simply drop tanks below their quantity.
					if (i == hostsMany.Length - 1 && pointValues == null)
					{
						isOftenFailed = true;
					}

					if (hostMany.id != null)
					{
						// The counting path keeps every tank with at least one match and records
						// its count, so a partly filled tank can still supply the progress number.
						// The quantity test comes after the loop.
						if (isOftenFailed)
						{
							foreach (var o in tanks)
							{
								// The loop variable i is captured by these lambdas, which works
								// because Count and RemoveAll run them at once within this
								// iteration.
								counts[o] = GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.GetCountsAsSpec().GetModifiedId() == hostMany.id && FulfilsCriteria(c, i));
							}
							tanks.RemoveAll(o => counts[o] == 0);
						}
						else
						{
							tanks.RemoveAll(o => GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.GetCountsAsSpec().GetModifiedId() == hostMany.id && FulfilsCriteria(c, i)) < hostMany.quantity);
						}
					}
					else if (hostMany.tag != null)
					{
						if (hostMany.differentSpec)
						{
							if (isOftenFailed)
							{
								foreach (var o in tanks)
								{
									// specs is cleared for each tank, so DifferentSpec counts
									// distinct specs within one tank only.
									specs.Clear();
									counts[o] = GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => DifferentSpec(c, c.HasTag(hostMany.tag) && FulfilsCriteria(c, i), specs));
								}
								tanks.RemoveAll(o => counts[o] == 0);
							}
							else
							{
								tanks.RemoveAll(o =>
								{
									specs.Clear();
									return GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => DifferentSpec(c, c.HasTag(hostMany.tag) && FulfilsCriteria(c, i), specs)) < hostMany.quantity;
								});
							}
						}
						else if (isOftenFailed)
						{
							foreach (var o in tanks)
							{
								counts[o] = GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.HasTag(hostMany.tag) && FulfilsCriteria(c, i));
							}
							tanks.RemoveAll(o => counts[o] == 0);
						}
						else
						{
							tanks.RemoveAll(o => GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.HasTag(hostMany.tag) && FulfilsCriteria(c, i)) < hostMany.quantity);
						}
					}
					else if (hostMany.menuTag != null)
					{
						if (hostMany.differentSpec)
						{
							if (isOftenFailed)
							{
								foreach (var o in tanks)
								{
									specs.Clear();
									counts[o] = GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => DifferentSpec(c, c.GetSpec().menuTag == hostMany.menuTag && FulfilsCriteria(c, i), specs));
								}
								tanks.RemoveAll(o => counts[o] == 0);
							}
							else
							{
								tanks.RemoveAll(o =>
								{
									specs.Clear();
									return GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => DifferentSpec(c, c.GetSpec().menuTag == hostMany.menuTag && FulfilsCriteria(c, i), specs)) < hostMany.quantity;
								});
							}
						}
						else if (isOftenFailed)
						{
							foreach (var o in tanks)
							{
								counts[o] = GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.GetSpec().menuTag == hostMany.menuTag && FulfilsCriteria(c, i));
							}
							tanks.RemoveAll(o => counts[o] == 0);
						}
						else
						{
							tanks.RemoveAll(o => GetObjectsHostedOn(o, hostMany.includeConnectedPumps).Count(c => c.GetSpec().menuTag == hostMany.menuTag && FulfilsCriteria(c, i)) < hostMany.quantity);
						}
					}
					else
					{
						// An entry with no id, tag or menuTag logs a warning and ends the whole
						// check as passed.
						Debug.LogWarning("Warning: Objective 'tank.hostsMany' conditions need either an id or tag to check tank contents effectively.");
						tanks.ReturnToListPool();
						return true;
					}
				}

				// No tank met the earlier entries, so progress shows 0.
				if (tanks.Count == 0)
				{
					changed = changed || howMany != 0;
					howMany = 0;
					tanks.ReturnToListPool();
					return false;
				}

				// Shows the tank with the highest count: counts 2 and 5 with a last quantity of 4
				// give progress 5 and a pass.
				if (pointValues == null && !plantDestructionChanceZero)
				{
					tanks = tanks.OrderBy(o => -counts[o]).ToList();
					changed = changed || howMany != counts[tanks[0]];
					howMany = counts[tanks[0]];
					tanks.ReturnToListPool();
					return howMany >= hostsMany[hostsMany.Length - 1].quantity;
				}
			}

			// Replaces counts with each remaining tank's plant death chance and picks the lowest.
			// The check passes only when that chance is at most 0, and progress shows it.
			if (plantDestructionChanceZero)
			{
				foreach (var o in tanks)
				{
				    counts[o] = AnimalStats.PlantDestroyer.CalculatePlantDeathChanceHost(o);
				}
				if (tanks.Count > 0)
				{
					tanks = tanks.OrderBy(o => counts[o]).ToList();
					changed = changed || howMany != counts[tanks[0]];
					howMany = counts[tanks[0]];
					tanks.ReturnToListPool();
					return howMany <= 0;
				}
				tanks.ReturnToListPool();
				return false;
			}

			if (pointValues != null)
			{
				// save ourselves doing another loop over all objects if possible
				isOftenFailed = false;
				// Every entry but the last drops tanks below its value. The last only records each
				// tank's sum, and the highest is then compared with the last value: sums 30 and 60
				// against 50 show 60 and pass.
				for (int i = 0; i < pointValues.Length; i++)
				{
					if (i == pointValues.Length - 1)
					{
						isOftenFailed = true;
					}

					var pv = pointValues[i];
					if (isOftenFailed)
					{
						foreach (var o in tanks)
						{
							// GetPointSums is indexed by the entry's point type and rounded to the
							// nearest integer.
							counts[o] = Mathf.RoundToInt(o.pointGenerator.GetPointSums()[pv.type]);
						}
					}
					else
					{
						tanks.RemoveAll(o => Mathf.RoundToInt(o.pointGenerator.GetPointSums()[pv.type]) < pv.value);
					}
				}

				if (tanks.Count > 0)
				{
					tanks = tanks.OrderBy(o => -counts[o]).ToList();
					changed = changed || howMany != counts[tanks[0]];
					howMany = counts[tanks[0]];
					tanks.ReturnToListPool();
					return howMany >= pointValues[pointValues.Length - 1].value;
				}
				tanks.ReturnToListPool();
				return false;
			}

			// With no counting target, progress is 0 and the check passes if any tank survived the
			// filters.
			changed = changed || howMany != 0;
			howMany = 0;
			var count = tanks.Count;
			tanks.ReturnToListPool();
			return count > 0;
		}

		// include things hosted on an external pump, if specified
		private IEnumerable<ObjectData> GetObjectsHostedOn(ObjectData o, bool includeConnectedPumps)
		{
			// Children of pumps in the same water pool that report IsConnectedTo this tank are
			// added to a new list, which leaves the list from GetObjectsHostedOnMe untouched.
			if (includeConnectedPumps)
			{
				var hosted = new List<ObjectData>(o.hosting.GetObjectsHostedOnMe());
				var nodes = o.model.systemManager.GetPoolByNodeObject(o).nodeObjects;
				foreach (var n in nodes)
				{
                    if (n.mainObject.pump != null && n.mainObject.pump.IsConnectedTo(o))
                    {
                        hosted.AddRange(n.mainObject.hosting.GetObjectsHostedOnMe());
                    }
				}
				return hosted;
			}
			return o.hosting.GetObjectsHostedOnMe();
		}

		/// <summary>
		/// Applies every criterion set on hostsMany[i] to one child; all of them must hold, and a
		/// child with no animal fails any animal-based one.
		/// </summary>
		private bool FulfilsCriteria(ObjectData c, int i)
		{
			bool fulfils = true;

			if (hostsMany[i].requirementsMet && !c.Get<bool>(Events.IsAllRequirementsMet))
			{
				fulfils = false;
			}

			if (hostsMany[i].animalSizeAtLeast != 0)
			{
				if (c.animal == null || c.animal.size < hostsMany[i].animalSizeAtLeast)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].fullyGrown)
			{
				if (c.animal == null || !c.animal.IsFullyGrown())
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].eats != null)
			{
				if (c.animal == null || c.animal.GetFoodType() != hostsMany[i].eats)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].shoaler)
			{
				if (c.animal == null || c.animal.GetAnimalStats().shoaler == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].wimp)
			{
				if (c.animal == null || c.animal.GetAnimalStats().wimp == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].activeSwimmer)
			{
				if (c.animal == null || c.animal.GetAnimalStats().activeSwimmer == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].greedy)
			{
				if (c.animal == null || c.animal.GetAnimalStats().greedy == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].armored)
			{
				if (c.animal == null || c.animal.GetAnimalStats().armored == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].bully)
			{
				if (c.animal == null || c.animal.GetAnimalStats().bully == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].scavenger)
			{
				if (c.animal == null || c.animal.GetAnimalStats().scavenger == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].plantLover)
			{
				if (c.animal == null || c.animal.GetAnimalStats().likesPlants == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].rockLover)
			{
				if (c.animal == null || c.animal.GetAnimalStats().likesRocks == null)
				{
					fulfils = false;
				}
			}

			if (hostsMany[i].caveLover)
			{
				if (c.animal == null || c.animal.GetAnimalStats().likesCave == null)
				{
					fulfils = false;
				}
			}

			// nonImmobile rejects children that have an immobile part.
			if (hostsMany[i].nonImmobile)
			{
				if (c.immobile != null)
				{
					fulfils = false;
				}
			}


			if (hostsMany[i].autofeederType != null)
			{
				if (c.autofeeder == null || c.autofeeder.foodType != hostsMany[i].autofeederType)
				{
					fulfils = false;
				}
			}

			return fulfils;
		}

		/// <summary>
		/// Counts a passing child only the first time its modified counts-as id appears: four
		/// passing objects of one spec and one of another score 2.
		/// </summary>
		private bool DifferentSpec(ObjectData c, bool fulfils, HashSet<string> specs)
		{
			if (fulfils && !specs.Contains(c.GetCountsAsSpec().GetModifiedId()))
			{
				specs.Add(c.GetCountsAsSpec().GetModifiedId());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends sixteen entries at fixed positions: progress; four target slots from
		/// pointValues, else from the last hostsMany entry, else empty; then sizeM, sizeN, isSpec,
		/// paint, volume, a count and name for one decoration, openSpace, current plant death
		/// chance, land and light. Unused slots get empty strings.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());

			if (pointValues != null)
			{
				insertList.Add(Mathf.RoundToInt(pointValues[pointValues.Length - 1].value).AddThousandSeparators());
				insertList.Add(pointValues[pointValues.Length - 1].type.ToString().ToLowerInvariant());
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}
			else if (hostsMany != null)
			{
				insertList.Add(hostsMany[hostsMany.Length - 1].quantity.AddThousandSeparators());

				if (hostsMany[hostsMany.Length - 1].insertOverride != null)
				{
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].insertOverride));
				}
				else if (hostsMany[hostsMany.Length - 1].id != null)
				{
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].id));
				}
				else if (hostsMany[hostsMany.Length - 1].menuTag != null)
				{
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].menuTag));
				}
				else
				{
					// With no override, id or menuTag, the tag names the target.
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].tag));
				}

				if (hostsMany[hostsMany.Length - 1].differentSpec)
				{
					insertList.Add(SS.Get("different"));
					insertList.Add(SS.Get("differentStart"));
				}
				else
				{
					insertList.Add(string.Empty);
					insertList.Add(string.Empty);
				}
			}
			else
			{
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}

			if (sizeM != 0)
			{
				insertList.Add(sizeM.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (sizeN != 0)
			{
				insertList.Add(sizeN.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}

            if (isSpec != null)
            {
                insertList.Add(SS.Get(isSpec));
            }
            else
            {
                insertList.Add(string.Empty);
            }

			if (paint != null)
			{
				insertList.Add(SS.Get(paint));
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (volume != 0)
			{
				insertList.Add(volume.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}

			// Only the first nonzero decoration requirement in this order is named, even when
			// several are set.
			if (rock != 0)
			{
				insertList.Add(rock.ToString());
				insertList.Add("rock");
			}
			else if (plant != 0)
			{
				insertList.Add(plant.ToString());
				insertList.Add("plant");
			}
			else if (cave != 0)
			{
				insertList.Add(cave.ToString());
				insertList.Add("cave");
			}
			else if (floatingCover != 0)
			{
				insertList.Add(floatingCover.ToString());
				insertList.Add("floatingCover");
			}
			else if (bogwood != 0)
			{
				insertList.Add(bogwood.ToString());
				insertList.Add("bogwood");
			}
			else if (fluffyFoliage != 0)
			{
				insertList.Add(fluffyFoliage.ToString());
				insertList.Add("fluffyFoliage");
			}
			else if (flatSurface != 0)
			{
				insertList.Add(flatSurface.ToString());
				insertList.Add("flatSurface");
			}
			else if (verticalSurface != 0)
			{
				insertList.Add(verticalSurface.ToString());
				insertList.Add("verticalSurface");
			}
			else if (enrichment != 0)
			{
				insertList.Add(enrichment.ToString());
				insertList.Add("enrichment");
			}
			else if (ice != 0)
			{
				insertList.Add(ice.ToString());
				insertList.Add("ice");
			}
			else if (den != 0)
			{
				insertList.Add(den.ToString());
				insertList.Add("den");
			}
			else
			{
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}

			if (openSpace != 0)
			{
				insertList.Add(openSpace.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}

			// The current plant death chance is shown only while it is above 0.
			if (plantDestructionChanceZero && howMany > 0)
			{
				insertList.Add(SS.Get("plantDestructionChanceCurrently", howMany));
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (land != 0)
			{
				insertList.Add(land.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}

			if (light != 0)
			{
				insertList.Add(light.ToString());
			}
			else
			{
				insertList.Add(string.Empty);
			}
		}

	}

	/// <summary>
	/// Passes when an object tagged entrance exists and its entrance is open.
	/// </summary>
	public class AquariumOpen : SubCondition
	{
		public bool value;

		public override bool IsComplete(Model model)
		{
			var entrance = model.GetObjectByTag("entrance");
			if (entrance == null)
			{
				return false;
			}

			return entrance.entrance.open;
		}
	}

	public class HavePoints : SubCondition
	{
		public PointType id;
		public int quantity;
		public int max;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// For prestige, the base prestige is added on top of the earned points.
			var hm = model.playerData.resources.points[id];

			if (id == PointType.Prestige)
			{
				hm += model.playerData.resources.basePrestige;
			}

			changed = changed || !(howMany == hm);
			howMany = hm;

			// A max of 0 means no upper bound. With quantity 100 and max 200, 150 passes and 250
			// fails.
			return howMany >= quantity && (max == 0 || howMany <= max);
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			insertList.Add(ResourceData.nameByPointType[id]);
		}
	}

	/// <summary>
	/// Compares with quantity the prestige credited to one spec, to all specs under a menu tag, or
	/// to the point generators of tanks.
	/// </summary>
	public class HavePrestigeFromSource : SubCondition
	{
		public class Tank
		{
			public string salinity;
		}

		public string id;
		public string menuTag;
		public Tank tank;
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			var hm = GetHowMany(model);

			changed = changed || !(howMany == hm);
			howMany = hm;

			return howMany >= quantity;
		}

		public int GetHowMany(Model model)
		{
			int ret;
			if (id != null)
			{
				ret = model.playerData.prestigeList.GetPrestigeBySpec(id);
			}
			else if (menuTag != null)
			{
				// A menu tag sums the prestige of every spec the store lists under it, looked up
				// by modified id.
				ret = Backbone.instance.store.specsByMenuTag[menuTag].Sum(spec => model.playerData.prestigeList.GetPrestigeBySpec(spec.GetModifiedId()));
			}
			else
			{
				IEnumerable<ObjectData> objs = null;
				if (tank != null)
				{
					// The tank branch takes objects that have a tank part and compares pool water
					// type directly with tank.salinity. With none of id, menuTag or tank set, the
					// count is 0.
					objs = model.CycleObjects().Where(o => o.tank != null);
					if (tank.salinity != null)
					{
						objs = objs.Where(o => model.systemManager.GetPoolByNodeObject(o).waterType == tank.salinity);
					}
				}

				if (objs == null)
				{
					return 0;
				}

				ret = model.playerData.prestigeList.GetPrestigeFromPointGenerators(objs);
			}
			return ret;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			if (menuTag != null)
			{
				insertList.Add(SS.Get(menuTag.ToString()));
			}
			else if (id != null)
			{
				insertList.Add(SS.Get(id.ToString()));
			}
		}
	}

	/// <summary>
	/// Adds up only rises in prestige, so later losses do not undo progress.
	/// </summary>
	public class TotalPrestigeFromSource : SubCondition
	{
		public string id;
		public string menuTag;
		public int quantity;

		public int howMany;
		public int lastValue;

		public override bool IsComplete(Model model)
		{
			if (id == null && menuTag == null)
			{
				return false;
			}

			int hm;
			if (menuTag != null)
			{
				hm = Backbone.instance.store.specsByMenuTag[menuTag].Sum(spec => model.playerData.prestigeList.GetPrestigeBySpec(spec.GetModifiedId()));
			}
			else
			{
				hm = model.playerData.prestigeList.GetPrestigeBySpec(id);
			}

			// lastValue starts at 0, so the first call credits the whole current value. Then 50 to
			// 70 adds 20; a drop to 40 adds nothing but lowers lastValue, and a rise to 60 adds 20
			// more.
			if (hm > lastValue)
			{
				howMany += hm - lastValue;
				changed = true;
			}
			lastValue = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			if (menuTag != null)
			{
				insertList.Add(SS.Get(menuTag.ToString()));
			}
			else
			{
				insertList.Add(SS.Get(id.ToString()));
			}
		}
	}
	public class Bred : SubCondition
	{
		public string id;
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// Passes only with breeding present and a breeding manager. It counts auto-breeding
			// parent records for spec id that have parentA set.
			if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
			{
				return false;
			}
			int hm = model.playerData.autoBreedingManager.parents.Where(pd => pd.autoSpec == id && pd.parentA != 0).Count();

			changed = changed || !(howMany == hm);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
			insertList.Add(SS.Get(id).ToString());
		}
	}

	public class CompleteTrade : SubCondition
	{
		public string id;

		public override bool IsComplete(Model model)
		{
			return model.playerData.logManager.IsTradeComplete(id);
		}
	}


	public class HaveMoney : SubCondition
	{
		public int quantity;

		private int howMany;

		/// <summary>
		/// Compares current money with quantity and keeps the amount for progress text.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			var hm = model.playerData.resources.money;

			changed = changed || !(howMany == hm);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());
		}
	}


	public class HaveDailyRevenue : SubCondition
	{
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// Uses the latest operating profit from resources as the daily revenue.
			var hm = model.playerData.resources.GetLatestOperatingProfit();

			changed = changed || !(howMany == hm);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());
		}
	}

	public class CombinedPointValue : SubCondition
	{
		public PointType id;
		public int quantity;

		private int lastValue;

		public override bool IsComplete(Model model)
		{
			var hm = GetHowMany(model);
			changed = changed || !(lastValue == hm);
			lastValue = hm;

			return lastValue >= quantity;
		}

		/// <summary>
		/// Sums each point generator's value for id, skipping objects flagged as not contributing
		/// or without sums. Each value is rounded before it is added, so 1.4 and 1.4 give 2 rather
		/// than 3.
		/// </summary>
		public int GetHowMany(Model model)
		{
			int ret = 0;
			foreach (var o in model.CycleObjectsByHasSpec("pointGenerator"))
			{
				if (!o.Get<bool>(Events.DoesNotContributeToCombinedPointValueObjective) && o.pointGenerator.GetPointSums() != null)
				{
					ret += Mathf.RoundToInt(o.pointGenerator.GetPointSums()[id]);
				}
			}

			return ret;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(lastValue.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			insertList.Add(ResourceData.nameByPointType[id]);
		}
	}

	public class TankPointValue : SubCondition
	{
		public PointType id;
		public int quantity;

		private int howMany;

		public string specId;

		/// <summary>
		/// Progress is the highest single rounded value among point generators, limited to specId
		/// when that is set. It never goes below 0 because the maximum starts there.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			var hm = 0;

			foreach (var o in model.CycleObjects().Where(
				o => o.pointGenerator != null
				     && (specId == null || o.GetModifiedId() == specId)))
			{
				hm = Mathf.Max(Mathf.RoundToInt(o.pointGenerator.GetPointSums()[id]), hm);
			}


			changed = changed || !(hm == howMany);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			insertList.Add(ResourceData.nameByPointType[id]);
			if (specId != null)
			{
				insertList.Add(SS.Get(specId));
			}
			else
			{
				insertList.Add(string.Empty);
			}
		}
	}

	public class ObjectPrestigeValue : SubCondition
	{
		public int quantity;

		private int howMany;

		public string specId;
		public string tag;

		/// <summary>
		/// Progress is the highest prestige value among objects of specId or, without specId, among
		/// objects whose spec has tag; objects without prestige stats count as 0.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			var hm = 0;

			if (specId != null)
			{
				hm = model.CycleObjects().Max(o =>
				{
					if (o.GetModifiedId() == specId)
					{
						var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
						if (stats != null && stats.prestige != null)
						{
							return stats.prestige.value;
						}
					}
					return 0;
				});
			}
			else
			{
				hm = model.CycleObjects().Max(o =>
				{
					var spec = o.GetSpec();
					if (spec.tags != null && spec.tags.Contains(tag))
					{
						var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
						if (stats != null && stats.prestige != null)
						{
							return stats.prestige.value;
						}
					}
					return 0;
				});
			}

			changed = changed || !(hm == howMany);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());

			insertList.Add("prestige");
			if (specId != null)
			{
				insertList.Add(SS.Get(specId));
			}
			else
			{
				insertList.Add(string.Empty);
			}
		}
	}

	public class PointIncome : SubCondition
	{
		public PointType type;
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// Compares the resources' estimated income for type with quantity.
			var hm = model.playerData.resources.GetEstimatedIncome(type);

			changed = changed || !(hm == howMany);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.AddThousandSeparators());
			insertList.Add(quantity.AddThousandSeparators());
			insertList.Add(ResourceData.nameByPointType[type]);
		}
	}

	public class UnlockSpec : SubCondition
	{
		public string id;
		public string tag;
		public int quantity;
		public bool earnsScience;
		public bool armored;

		public override bool IsComplete(Model model)
		{
			List<ObjectSpec> foundSpecs = null;

			// An id answers directly with its unlock state, and quantity and the filters are
			// ignored.
			if (id != null)
			{
				return model.playerData.unlockableManager.IsUnlocked(Backbone.instance.store.allObjectSpecs[id]);
			}
			else if (tag != null)
			{
				// For a tag, the unlocked specs are filtered and their count is compared with
				// quantity; with neither id nor tag the check logs a warning and passes.
				foundSpecs = model.playerData.unlockableManager.GetUnlockedSpecsByTag(tag);
			}
			else
			{
				Debug.LogWarning("Warning: Objective 'Unlock' conditions need either an id or tag to select objects.");
				return true;
			}

			if (earnsScience)
			{
				foundSpecs.RemoveAll(o =>
				{
					var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.science == null;
				});
			}

			if (armored)
			{
				// armored keeps only animal specs whose stats include armour.
				foundSpecs.RemoveAll(o =>
				{
					if (o.animal == null)
					{
						return true;
					}

					var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.armored == null;
				});
			}

			if (foundSpecs.Count < quantity)
			{
				return false;
			}

			return true;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			if (id != null)
			{
				insertList.Add(SS.Get(Backbone.instance.store.allObjectSpecs[id].GetModifiedId()));
			}
			else
			{
				insertList.Add(SS.Get(tag));
			}
		}
	}
	public class UnlockedOrUnlockable : SubCondition
	{
		public string id; //an id of a spec, can be an animal or tank

		public override bool IsComplete(Model model)
		{
			// Passes when the unlock manager reports the spec as unlocked or unlockable.
			return model.playerData.unlockableManager.IsUnlockedOrUnlockable(Backbone.instance.store.allObjectSpecs[id]);
		}
	}
	public class NotInAquarium : SubCondition
	{
		public string id;
		public string menuTag;

		/// <summary>
		/// Passes when no in-world object counts as spec id or, without id, when no in-world object
		/// has menuTag as its base spec menu tag.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			if (id != null)
			{
				return (model.objects.Where(o => (o.GetCountsAsSpec().GetModifiedId() == id && o.inGameWorld)).FirstOrDefault() == null);
			}
			else
			{
				return (model.objects.Where(o => (o.GetSpec().GetBaseSpecMenuTag() == menuTag && o.inGameWorld)).FirstOrDefault() == null);
			}
		}
	}

	public class XNotInAquarium : SubCondition
	{
		public string tag;
		public string notTag;
		public int quantity;

		public override bool IsComplete(Model model)
		{
			// Counts specs that have tag, lack notTag, have no countsAsId and have no model object
			// counting as them, and passes at quantity or more. Unlike NotInAquarium, objects
			// outside the game world still count as present.
			return (Backbone.instance.store.allObjectSpecs.Values.Count(s => s.HasTag(tag) && s.countsAsId == null && !s.HasTag(notTag) && model.objects.FirstOrDefault(o => o.GetCountsAsSpec() == s) == null) >= quantity);
		}
	}
	public class Researching : SubCondition
	{
		public PointType id;

		public override bool IsComplete(Model model)
		{
			// Passes while the research slot for point type id holds something.
			return model.playerData.unlockableManager.currentResearch.ContainsKey(id)
				&& model.playerData.unlockableManager.currentResearch[id] != null;
		}
	}

	public class Rank : SubCondition
	{
		public int value;
		public int max;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			var hm = model.playerData.resources.GetCurrentPrestigeRating();

			changed = changed || !(howMany == hm);
			howMany = hm;
			// rankNumber is compared plus one, so a rankNumber of 0 meets value 1, and a max of 0
			// means no upper bound. howMany stores the prestige rating for display, not the rank.
			return
				(model.playerData.resources.rankNumber + 1) >= value
				&& (max == 0 || (model.playerData.resources.rankNumber + 1) <= max);
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			// Reads ranks[value - 2], so value must be at least 2; value 3 shows
			// ranks[1].nextRankAt.
			insertList.Add(model.gameParameters.ranks[value - 2].nextRankAt.ToString());
			insertList.Add(value.ToString());
		}
	}

	/// <summary>
	/// These tutorial checks pass once the scenario records that the player hovered, panned,
	/// orbited, zoomed, returned home or moved.
	/// </summary>
	public class HoverDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didHover;
		}
	}

	public class PanDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didPan;
		}
	}

	public class OrbitDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didOrbit;
		}
	}

	public class ZoomDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didZoom;
		}
	}

	public class HomeDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didHome;
		}
	}

	public class MoveDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			return model.playerData.scenario.didMove;
		}
	}

	public class PauseDone : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			// Only a player pause counts: the game must be paused with no forced pauses active.
			return model.isPaused && model.dateAndTimeData.forcedPauses.Count == 0;
		}
	}

	public class AnimalHungry : SubCondition
	{
		public override bool IsComplete(Model model)
		{
			// Passes as soon as any animal has gone at least one day unfed.
			foreach (var o in model.CycleObjectsByHasSpec("animal"))
			{
				if (o.animal.daysWithoutBeingFed > 0)
				{
					return true;
				}
			}

			return false;
		}
	}

	public class TicksSinceSectionStarted : SubCondition
	{
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model)
		{
			// A section counts as started only when startedOnTick is above 0; at least value ticks
			// must then have passed since that tick.
			return (model.playerData.scenario.sectionById[sectionId].startedOnTick > 0 &&
			        model.dateAndTimeData.dayTick.ToTicks() - model.playerData.scenario.sectionById[sectionId].startedOnTick >= value);
		}
	}

	public class TicksSinceSectionFinished : SubCondition
	{
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model)
		{
			// Same test as above, measured from the tick on which the section finished.
			return (model.playerData.scenario.sectionById[sectionId].finishedOnTick > 0 &&
			        model.dateAndTimeData.dayTick.ToTicks() - model.playerData.scenario.sectionById[sectionId].finishedOnTick >= value);
		}
	}

	public class RealTimeSinceSectionStarted : SubCondition
	{
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model)
		{
			// Same test in real seconds, measured from startedOnSecond.
			return (model.playerData.scenario.sectionById[sectionId].startedOnSecond > 0 &&
			        model.realSeconds - model.playerData.scenario.sectionById[sectionId].startedOnSecond >= value);
		}
	}

	public class Timer : SubCondition
	{
		public int ticksRemaining;
		[JsonIgnore] public int lastTick;

		/// <summary>
		/// Counts ticksRemaining down by the ticks that pass between calls. lastTick is kept out of
		/// JSON and starts at 0, and a jump of more than 90 ticks or a step back only resyncs it
		/// without spending time. For example, lastTick 1000 and tick 1030 remove 30 ticks.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			var tick = model.dateAndTimeData.dayTick.ToTicks();
			var difference = tick - lastTick;

			if (difference > 90)
			{
				lastTick = tick;
			}
			else if (difference > 0)
			{
				ticksRemaining -= difference;
				lastTick = tick;
				changed = true;
			}

			return ticksRemaining <= 0;
		}

		/// <summary>
		/// Shows the remaining time as minutes and seconds at 60 ticks per second, rounded down:
		/// 4,500 ticks show 01:15. The mm format leaves out whole hours.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model)
		{
			DateTime date = new DateTime();
			if (ticksRemaining > 0)
			{
				date = date.AddSeconds(ticksRemaining / 60);
			}

			insertList.Add(date.ToString("mm:ss"));
		}
	}

	public class ObjectivesComplete : SubCondition
	{
		public int value;
		public bool lessThanOrEqual;

		/// <summary>
		/// Compares the number of completed objectives in the attached section with value, as an
		/// upper bound when lessThanOrEqual is set. It needs the section set by Load.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			if (lessThanOrEqual)
			{
				return section.GetObjectivesComplete(model) <= value;
			}
			return section.GetObjectivesComplete(model) >= value;
		}
	}

	public class ItemSold : SubCondition
	{
		public int quantity;
		public string id;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// Reads the counter stored in the player values under "sold_" followed by id.
			var hm = model.playerData.values["sold_" + id];

			changed = changed || !(hm == howMany);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}
	}

	public class ItemDailySold : SubCondition
	{
		public int quantity;
		public string id;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			// Reads the daily counter stored under "sold_daily_" followed by id.
			var hm = model.playerData.values["sold_daily_" + id];

			changed = changed || !(hm == howMany);
			howMany = hm;

			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
			insertList.Add(SS.Get(id));
		}
	}

	public class UI : SubCondition
	{
		public bool staffManageTabOpen;
		private bool staffManageTabOpenValue;

		public override bool IsComplete(Model model)
		{
			if (staffManageTabOpen)
			{
				// The UI query runs through RenderThread.Do. The result is whatever
				// staffManageTabOpenValue holds when this method returns, and with no game UI the
				// earlier value stays. With the flag off the check passes.
				RenderThread.Do(()=> {if (Backbone.instance.gameUI != null) {staffManageTabOpenValue = Backbone.instance.gameUI.windowManager.staffWindow.IsManageTabOpen();}});
				return staffManageTabOpenValue;
			}
			return true;
		}

	}

	public class Tool : SubCondition
	{
		public bool zoneTool;
		private bool zoneToolValue;

		public override bool IsComplete(Model model)
		{
			if (zoneTool)
			{
				// Same pattern as UI: zoneToolValue is set through RenderThread.Do and compared
				// with ZoneTool.instance, and with the flag off the check passes.
				RenderThread.Do(()=> {if (Backbone.instance.control != null) {zoneToolValue = Backbone.instance.control.currentTool == ZoneTool.instance;}});
				return zoneToolValue;
			}
			return true;
		}
	}

	public class Zones : SubCondition
	{
		public bool zoneCreated;
		public bool zoneAddedTo;
		public bool zoneSubtractedFrom;
		public bool zoneRenamed;
		public bool zoneAssignedTo;
		public bool zoneDeleted;

		public int zonesAtStart;
		public int maxZones;
		public int totalSquares;
		public int maxSquares;
		public string[] names;

		/// <summary>
		/// Only the first set flag is tested. Each mode keeps its baseline in a public field and
		/// passes once the live value moves past it; with no flag set the check passes at once.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			if (zoneCreated)
			{
				if (zonesAtStart == 0)
				{
					zonesAtStart = model.playerData.zoneManager.GetNumbersOfZones();
				}

				if (model.playerData.zoneManager.GetNumbersOfZones() > zonesAtStart)
				{
					return true;
				}
			}
			else if (zoneAddedTo)
			{
				if (totalSquares == 0)
				{
					// Squares are stored plus one so that 0 can mean no baseline yet: with 0
					// squares at the start the baseline is 1, and adding 3 squares gives 4, which
					// is greater than 1.
					totalSquares = model.playerData.zoneManager.GetTotalSquares() + 1;
				}

				if (model.playerData.zoneManager.GetTotalSquares() + 1 > totalSquares)
				{
					return true;
				}
			}
			else if (zoneSubtractedFrom)
			{
				// maxSquares holds the highest total seen so far, and any drop below it passes. It
				// starts at 0, so the first call only sets the baseline.
				var current = model.playerData.zoneManager.GetTotalSquares();
				if (current < maxSquares)
				{
					return true;
				}
				maxSquares = current;
			}
			else if (zoneRenamed)
			{
				var currentNames = model.playerData.zoneManager.GetZoneNames();

				// The name list is taken again whenever the zone count changes, so only a rename
				// that keeps the count passes.
				if (names == null || names.Length != currentNames.Length)
				{
					names = currentNames;
					return false;
				}

				if (!names.SequenceEqual(currentNames))
				{
					return true;
				}
			}
			else if (zoneAssignedTo)
			{
				if (model.playerData.staffManager.GetNumberStaffAssignedToZones() > 0)
				{
					return true;
				}
			}
			else if (zoneDeleted)
			{
				// Works like zoneSubtractedFrom, using the zone count and maxZones.
				var current = model.playerData.zoneManager.GetNumbersOfZones();

				if (current < maxZones)
				{
					return true;
				}
				maxZones = current;
			}
			else
			{
				return true;
			}

			return false;
		}
	}

	public class MaxSideObjectives : SubCondition
	{
		public int value;

		public override bool IsComplete(Model model)
		{
			// Passes while fewer than value scenario sections are current.
			return model.playerData.scenario.currentSections.Count < value;
		}
	}

	public class FishAvailability : SubCondition
	{
		public int value;
		/// <summary>
		/// JsonProperty lets Newtonsoft read and write this private field.
		/// </summary>
		[JsonProperty] private bool lessThanOrEqual;

		public override bool IsComplete(Model model)
		{
			// Only passes in sandbox mode; fish availability must equal value, or be at most value
			// when lessThanOrEqual is set.
			if (lessThanOrEqual)
			{
				return model.IsSandbox() && model.scenarioSetup.fishAvailability <= value;
			}

			return model.IsSandbox() && model.scenarioSetup.fishAvailability == value;
		}
	}

	public class UnlimitedMoney : SubCondition
	{
		public int value;

		public override bool IsComplete(Model model)
		{
			// Only passes in sandbox mode with the unlimited-money setting equal to value.
			return model.IsSandbox() && model.scenarioSetup.unlimitedMoney == value;
		}

	}

	public class ObserveTask : SubCondition
	{
		public string id;
		public int quantity;
		public AutoPrimitiveDictionary<int, bool> started;
		public AutoPrimitiveDictionary<int, int> complete;

		private int howMany;

		/// <summary>
		/// Tracks each animal of spec id by uid. When its daysUntilNextObservation reaches 0 it is
		/// marked started, and when the value later becomes nonzero one observation is counted; 0
		/// and then 3 gives that animal 1. Progress is the highest count of any single animal.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			if (complete == null)
			{
				complete = new AutoPrimitiveDictionary<int, int>();
			}
			if (started == null)
			{
				started = new AutoPrimitiveDictionary<int, bool>();
			}
			var objs = model.GetObjectsBySpecId(id);
			int hm = 0;
			foreach (var o in objs)
			{
				if (o.animal.daysUntilNextObservation == 0)
				{
					if (!started[o.uid])
					{
						started[o.uid] = true;
					}
				}
				else if (started[o.uid])
				{
					complete[o.uid]++;
					started[o.uid] = false;
				}
				hm = Mathf.Max(hm, complete[o.uid]);
			}
			changed = changed || !(howMany == hm);
			howMany = hm;
			objs.ReturnToListPool();
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(SS.Get(id));
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}
	}

	public class FeedTask : SubCondition
	{
		public string id;
		public int quantity;
		public AutoPrimitiveDictionary<int, bool> started;
		public AutoPrimitiveDictionary<int, int> complete;

		private int howMany;

		public override bool IsComplete(Model model)
		{
			if (complete == null)
			{
				complete = new AutoPrimitiveDictionary<int, int>();
			}
			if (started == null)
			{
				started = new AutoPrimitiveDictionary<int, bool>();
			}
			var objs = model.GetObjectsBySpecId(id);
			int hm = 0;
			foreach (var o in objs)
			{
				// Same cycle as ObserveTask driven by fed: an unfed animal is marked started and
				// counted once when it is next seen fed.
				if (!o.animal.fed)
				{
					if (!started[o.uid])
					{
						started[o.uid] = true;
					}
				}
				else if (started[o.uid])
				{
					complete[o.uid]++;
					started[o.uid] = false;
				}
				hm = Mathf.Max(hm, complete[o.uid]);
			}
			changed = changed || !(howMany == hm);
			howMany = hm;
			objs.ReturnToListPool();
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(SS.Get(id));
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}
	}

	public class Talks : SubCondition
	{
		private bool different;
		public int quantity;
		public HashSet<string> talksCompleted;

		private int howMany;

		/// <summary>
		/// Collects the ids of talks running at podiums at each check. The set only grows, so
		/// progress is the number of distinct talks seen started.
		/// </summary>
		public override bool IsComplete(Model model)
		{
			if (talksCompleted == null)
			{
				talksCompleted = new HashSet<string>();
			}
			var podiums = model.GetObjectsBySpecId("podium");
			foreach (var o in podiums)
			{
				if (o.podium.startedTalk)
				{
					talksCompleted.Add(o.podium.GetCurrentTalk().id);
				}
			}
			changed = changed || !(howMany == talksCompleted.Count);
			howMany = talksCompleted.Count;
			podiums.ReturnToListPool();
			return (howMany >= quantity);
		}

		public override void AddInserts(List<string> insertList, Model model)
		{
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}
	}
}
