/*
 * Gathers the per-player managers, passes the game's lifecycle calls on to them and hands out
 * numbered names. PreInit runs before Init and creates the breeding manager only when the model
 * reports breeding. Init then sets up the other managers in a fixed order. Update and
 * UpdateWhilePaused tick them each frame, and nameNumbers keeps one counter per name key.
 */
using UnityEngine;
using Newtonsoft.Json;

public class PlayerData {
    
	public ScenarioData scenario = new ScenarioData ();
	public ResourceData resources = new ResourceData ();
	public UnlockableManager unlockableManager = new UnlockableManager ();
	public LogManager logManager = new LogManager ();
	public HandData handData = new HandData ();
	public AutoPrimitiveDictionary <string, int> nameNumbers = new AutoPrimitiveDictionary <string, int> ();
	public StaffManager staffManager = new StaffManager ();
	public BreedingManager breedingManager;
	public ZoneManager zoneManager = new ZoneManager ();
	public PrestigeList prestigeList = new PrestigeList ();
	public ViewRateManager viewRateManager = new ViewRateManager ();

	/// <summary>
	/// Created on first use with an empty parents list; JsonIgnore keeps it out of saves, which
	/// store breedingManager directly.
	/// </summary>
	[JsonIgnore] public BreedingManager autoBreedingManager {
		get {
			if (breedingManager == null) {
				breedingManager = new BreedingManager ();
				breedingManager.parents = new System.Collections.Generic.List<Breeding.ParentData> ();
			}
			return breedingManager;
		}
	}

	public AutoPrimitiveDictionary <string, int> values = new AutoPrimitiveDictionary <string, int> ();

	public void PreInit (Model model) {
		if (model.IsBreedingPresent ()) {
			autoBreedingManager.PreInit(model);
		}
	}

	public void Init (Model model) {
		staffManager.Init (model);
		resources.Init (model);
		logManager.Init (model);
		scenario.Init (model);
		unlockableManager.Init (model);
		handData.Init (model);
		zoneManager.Init (model);
		prestigeList.Init (model);
		viewRateManager.Init (model);
	}

	/// <summary>
	/// While paused, only the scenario and resources advance.
	/// </summary>
	public void UpdateWhilePaused () {
		scenario.Update ();
		resources.UpdateWhilePaused ();
	}

	public void Update () {
		scenario.Update ();
		prestigeList.Update ();
		viewRateManager.Update ();
		resources.Update ();
    }

	/// <summary>
	/// The counter is incremented before use, so the first name gets 1. Guest counters wrap: the
	/// call that reaches 100 still returns 100 but stores 0, so the next guest gets 1. A key
	/// subtypeName, if it exists, is formatted with the number; otherwise the number is appended to
	/// the key, as in guestName5.
	/// </summary>
	internal string GetNewName (string subtype) {
		int nameNumber = ++ nameNumbers [subtype];
		if (subtype == "guest" && nameNumber >= 100) {
			nameNumbers [subtype] = 0;
		}
		if (SS.Exists (subtype + "Name")) {
			return SS.Get (subtype + "Name", nameNumber);
		}
		return SS.Get (subtype + "Name" + nameNumber);
	}

	/// <summary>
	/// Spec ids share the nameNumbers dictionary with subtypes; without a perSpecNameFormat string
	/// a name comes out as, for example, Lion 3.
	/// </summary>
	internal string GetPerSpecName (string spec, string displayName = null) {
		int nameNumber = ++ nameNumbers [spec];
		if (displayName == null) {
			displayName = SS.Get (spec);
		}
		if (SS.Exists ("perSpecNameFormat")) {
			return SS.Get ("perSpecNameFormat", displayName, nameNumber);
		}
		return displayName + " " + nameNumber;
	}

	public int GetLastNameNumber (string subtype) {
		return nameNumbers [subtype];
	}

	/// <summary>
	/// Lowers the counter so the next name for this key reuses the number just given out.
	/// </summary>
	internal void DecrementNameCount (string nameId) {
		-- nameNumbers [nameId];
	}
}
