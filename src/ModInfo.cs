using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One loaded mod folder, and the list of them. An add-on (DLC) is a folder under
/// GAME_DATA_PATH/dlc/ named by its tag; it counts as installed only while its folder has been
/// loaded and listed here as official content. Nothing in a data file can mark content official:
/// the loader sets folderName and officialContent from where it found the folder.
/// </summary>
public class ModInfo {
	public const string DLCTagFreshwaterFrenzy = "freshwaterFrenzy";
	public const string DLCTagDeepFreeze = "deepFreeze";
	public const string DLCTagArchitectsCollection = "architectsCollection";
	public const string DLCTagAlkaline = "alkaline";

	/// <summary>
	/// Every loaded mod and add-on, in load order.
	/// </summary>
	public static List<ModInfo> StaticModList = new List<ModInfo>();

	[JsonIgnore] public string folderName;
	[JsonIgnore] public bool officialContent;
	[JsonIgnore] public bool unoptimised;
	/// <summary>
	/// Paths of the map files in the folder.
	/// </summary>
	[JsonIgnore] public List<string> maps = new List<string>();

	/// <summary>
	/// The folder, ending in '/': GAME_DATA_PATH/dlc/&lt;tag&gt;/ for an add-on, and
	/// USER_DATA_PATH/Mods/&lt;folder&gt;/ for a player's mod.
	/// </summary>
	public string GetPath() {
		return officialContent ? Backbone.GAME_DATA_PATH + "dlc/" + folderName + "/" : Backbone.USER_DATA_PATH + "Mods/" + folderName + "/";
	}

	public void AddLoadWarning(string warning) {
		Debug.LogWarning("Mod {0}: {1}".Insert(folderName, warning));
	}

	public static bool IsAnyModsEnabled() {
		return StaticModList.Exists(m => !m.officialContent);
	}

	/// <summary>
	/// Drops the player's mods from the list; add-ons stay.
	/// </summary>
	public static void DisableAllMods() {
		StaticModList.RemoveAll(m => !m.officialContent);
	}

	/// <summary>
	/// The loaded add-on with that tag, or null.
	/// </summary>
	public static ModInfo GetDLCMod(string dlcTag) {
		return StaticModList.Find(m => m.officialContent && m.folderName == dlcTag);
	}

	/// <summary>
	/// A null tag means base content, which is always there.
	/// </summary>
	public static bool IsDLCInstalled(string dlcTag) {
		return dlcTag == null || GetDLCMod(dlcTag) != null;
	}

	/// <summary>
	/// True when every tag is installed; null or empty needs nothing.
	/// </summary>
	public static bool AreDLCInstalled(HashSet<string> dlcTags) {
		if (dlcTags == null) return true;
		foreach (string tag in dlcTags) {
			if (!IsDLCInstalled(tag)) return false;
		}
		return true;
	}

	public static HashSet<string> GetAllCurrentlyInstalledDLCTags() {
		HashSet<string> tags = new HashSet<string>();
		foreach (ModInfo m in StaticModList) {
			if (m.officialContent) tags.Add(m.folderName);
		}
		return tags;
	}

	// The features each add-on brings, as the model's Is...Present checks pair them with tags.
	public static bool IsFreshwaterDLCInstalled() {
		return IsDLCInstalled(DLCTagFreshwaterFrenzy) || IsDLCInstalled(DLCTagAlkaline);
	}

	public static bool IsLandDLCInstalled() {
		return IsDLCInstalled(DLCTagFreshwaterFrenzy) || IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsBreederDLCInstalled() {
		return IsDLCInstalled(DLCTagFreshwaterFrenzy) || IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsPerchDLCInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsFlyDLCInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsAirConditioningInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsAirVolumeInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsObservationInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsSuperchilledDLCInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsAbyssalInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}

	public static bool IsMultiHeightDLCInstalled() {
		return IsDLCInstalled(DLCTagDeepFreeze);
	}
}
