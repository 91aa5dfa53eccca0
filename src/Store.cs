/*
 * Loads and indexes game data read from disk: strings, object, staff, sound and side-objective
 * specs, merged parameters, map save paths and map images. The Read methods return parsed results
 * and report per-file failures through a callback, while the matching Store methods write those
 * results into the public lookup collections. LoadVanillaData runs both halves for the game data
 * folder, with strings first so the language is set before anything else. PostProcessData must
 * then run after all files, including any passed to StoreDataFiles, are stored: it loads every
 * spec, fills the tag and menu indexes, and numbers the menu tags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using System.Globalization;

public class Store {
	public Parameters parameters;
	/// <summary>
	/// Set in LoadVanillaData; GetCulture returns null before that call.
	/// </summary>
	private CultureInfo culture;

	public void LoadVanillaData() {
		Debug.Log("Loading vanilla game data.");

		LoadStringsFromPath(Backbone.GAME_DATA_PATH);
		GlobalSave.instance.DetectLanguage();
		SS.SetLanguage(GlobalSave.instance.language, false);

		// CurrencyNegativePattern 1 formats negative currency with a leading minus sign instead of
		// the en-US default of parentheses.
		culture = new CultureInfo("en-US");
		culture.NumberFormat.CurrencyNegativePattern = 1;

		parameters = new Parameters();
		LoadDataFromPath(Backbone.GAME_DATA_PATH);
		LoadMapsFromPath(Backbone.GAME_DATA_PATH);
		LoadMapImagesFromPath(Backbone.GAME_DATA_PATH);
	}

	public void ClearStore() {
		Debug.Log("Clearing all game data.");

		// Resets every string and lookup collection, but leaves parameters and culture as they
		// are.
		SS.Clear();

		allObjectSpecs.Clear();
		specsByTag.Clear();
		specsByHasSpec.Clear();
		specsByMenuButton.Clear();
		specsByMenuTag.Clear();
		menuTagOrder.Clear();
		extraMenuTags.Clear();

		staffById.Clear();
		staffList.Clear();

		vanillaMaps.Clear();
		customMaps.Clear();
		mapImages.Clear();

		objectives.Clear();
		objectivesById.Clear();
		paintGroupByTheme.Clear();
		paintNameByTheme.Clear();

		soundList.Clear();
		soundById.Clear();
	}

	public IEnumerator PostProcessData() {
		// The coroutine yields for two frames after queueing the loading text, so the heavy work
		// below starts on a later frame.
		SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("postProcessingData"));
		yield return null;
		yield return null;

		// The order matters: PostProcess fills extraMenuTags, which GenerateMenuOrder numbers
		// after the configured tags.
		PostProcess();
		UpdateSearchTags();
		GenerateMenuOrder();
	}

	#region Data Gathering
	private void LoadDataFromPath(string basePath) {
		List<DataFile> dataFiles = ReadDataFromPath(basePath, PostError);
		StoreDataFiles(dataFiles, null);
	}

	/// <summary>
	/// Files are applied in list order, so a later file with the same id replaces the dictionary
	/// entry, while the staff, sound and objective lists keep both entries. A null modInfo marks
	/// the specs as vanilla.
	/// </summary>
	public void StoreDataFiles(List<DataFile> dataFiles, ModInfo modInfo) {
		foreach (DataFile df in dataFiles) {
			LoadSpecs<ObjectSpec>(df.objects, allObjectSpecs, modInfo);
			LoadSpecs<StaffDesign>(df.staff, staffById, modInfo, staffList);
			LoadSpecs<AudioClipData>(df.sounds, soundById, modInfo, soundList);
			LoadSpecs<SideObjective>(df.sideObjectives, objectivesById, modInfo, objectives);
			LoadParameters(df.parameters);
		}
	}

	public List<DataFile> ReadDataFromPath(string basePath, Action<Exception> onException) {
		// lastFile tracks the path currently being read so PostError can name it in its message.
		lastFile = basePath;
		Debug.Log("Load data from path: " + basePath);
		string localPath = basePath + "Data";
		List<DataFile> dataFiles = new List<DataFile>();

		try {
			if (!Directory.Exists(localPath)) {
				// Falls back to the lowercase folder name when the capitalised one is missing.
				localPath = basePath + "data"; //Case insensitive systems
			}
			if (Directory.Exists(localPath)) {
				string[] files = Directory.GetFiles(localPath);
				foreach (string f in files) {
					lastFile = f;
					if (f.Substring(f.Length - 5) == ".data") {
						// A file that fails to read or parse is reported through onException and
						// skipped, and the loop goes on with the next file.
						try {
							DataFile dataFile = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(f));
							dataFile.fileName = f.TrimBeforeFinalSlash();
							dataFiles.Add(dataFile);
						} catch (Exception e) {
							onException(new Exception("Error encountered reading file: " + f.TrimBeforeFinalSlash() + "\n" + e.Message));
						}
					}
				}
			}
		} catch (Exception e) {
			onException(new Exception("Error encountered reading data files. \n" + e.Message));
		}

		return dataFiles;
	}

	private void LoadStringsFromPath(string basePath) {
		List<StringFileLanguageCode> dataFiles = ReadStringsFromPath(basePath, PostError);
		StoreStrings(dataFiles);
	}

	public class StringFileLanguageCode {
		public StringFile stringFile;
		public string twoLetterCode;
	}

	public void StoreStrings(List<StringFileLanguageCode> strings) {
		foreach (StringFileLanguageCode dl in strings) {
			SS.AddStrings(dl.stringFile, dl.twoLetterCode);
		}
	}

	public List<StringFileLanguageCode> ReadStringsFromPath(string basePath, Action<Exception> onException) {
		lastFile = basePath;
		Debug.Log("Load strings from path: " + basePath);
		string localPath = basePath + "Strings";
		List<StringFileLanguageCode> stringFiles = new List<StringFileLanguageCode>();

		try {
			if (!Directory.Exists(localPath)) {
				localPath = basePath + "strings"; //Case insensitive systems
			}
			if (Directory.Exists(localPath)) {
				string[] langDirs = Directory.GetDirectories(localPath);
				// Each subfolder of Strings is one language, and its two-letter code is taken from
				// the end of the folder path.
				foreach (string langDir in langDirs) {
					string twoLetterCode = langDir.End(2);
					string[] files = Directory.GetFiles(langDir);
					foreach (string f in files) {
						lastFile = f;
						if (f.Substring(f.Length - 5) == ".json") {
							try {
								StringFile stringFile = JsonConvert.DeserializeObject<StringFile>(File.ReadAllText(f));
								stringFile.fileName = f.TrimBeforeFinalSlash();
								stringFiles.Add(new StringFileLanguageCode() { stringFile = stringFile, twoLetterCode = twoLetterCode });
							} catch (Exception e) {
								onException(new Exception("Error encountered reading string file: " + f.TrimBeforeFinalSlash() + "\n" + e.Message));
							}
						}
					}
				}
			}
		} catch (Exception e) {
			onException(new Exception("Error encountered reading string files. \n" + e.Message));
		}

		return stringFiles;
	}

	/// <summary>
	/// Shows a short notice on the loading screen when one exists and logs the full exception
	/// wrapped with the last file path.
	/// </summary>
	private void PostError(Exception e) {
		if (SingletonPrefab<Backbone>.instance.loadingScreen != null) {
			SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe("Error loading file: {0}. See log for error message.".Insert(lastFile));
		}
		Debug.LogException(new Exception("Error loading file: {0}.".Insert(lastFile), e));
	}

	/// <summary>
	/// Specs are keyed by GetId, so a duplicate id overwrites the earlier spec; the optional list
	/// receives every spec in the array, duplicates included. A null array changes nothing.
	/// </summary>
	private void LoadSpecs<T>(List<T> array, Dictionary<string, T> dict, ModInfo modInfo, List<T> list = null) where T : ISpec {
		if (array != null) {
			foreach (T spec in array) {
				dict[spec.GetId()] = spec;
				spec.SetModInfo(modInfo);
			}
			if (list != null) {
				list.AddRange(array);
			}
		}
	}

	/// <summary>
	/// The steps run in a fixed order: every object spec is loaded and indexed first, then staff
	/// designs, then each object spec gets the AfterAllLoad event once all specs exist, and finally
	/// side objectives load.
	/// </summary>
	private void PostProcess() {
		try {
			// The dictionary values are copied into a list before looping, so a Load call that
			// adds a spec does not break the enumeration. A spec added that way skips
			// PostProcessSingle but is in the second snapshot and still gets AfterAllLoad.
			List<ObjectSpec> specs = new List<ObjectSpec>(allObjectSpecs.Values);
			foreach (ObjectSpec spec in specs) {
				PostProcessSingle(spec);
			}
			foreach (StaffDesign staff in staffList) {
				staff.Load();
			}
			specs = new List<ObjectSpec>(allObjectSpecs.Values);
			foreach (ObjectSpec spec in specs) {
				DoAfterAllLoad(spec);
			}
			foreach (SideObjective so in objectives) {
				so.Load();
			}
		} catch (Exception e) {
			if (SingletonPrefab<Backbone>.instance.loadingScreen != null) {
				SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe("Error post-processing data. See log for error message.");
				// With mods enabled, the dialog's button disables all mods and reloads the game;
				// without mods, its only button quits.
				if (ModInfo.IsAnyModsEnabled()) {
					ConfirmationDialog dialog;
					// The three styles opened here are matched by the three CloseStyle calls after
					// the dialog is built.
					UIKit.OpenStyle(StyleSheet.Global);
					UIKit.OpenStyle(StyleSheet.MainMenu);
					UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
					SingletonPrefab<Backbone>.instance.loadingScreen.Add<ConfirmationDialog>(out dialog)
						.Title(SS.Get("loadFailedDueToModsTitle"))
						.Text(SS.Get("loadFailedDueToModsText"))
						.FlatTextButton(SS.Get("loadFailedDueToModsButton"), () => {
							SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.1f, () => {
								ModInfo.DisableAllMods();
								SingletonPrefab<Backbone>.instance.loadingScreen.disableModsAndTryAgain = true;
								SingletonPrefab<Backbone>.instance.ReloadEntireGameWithDelay(0.25f);
							}));
						})
						.WidthAndHeight(500, 310)
						.Finish();
					UITransitions.FadeIn(dialog.gameObject);
					UIKit.CloseStyle();
					UIKit.CloseStyle();
					UIKit.CloseStyle();
				} else {
					ConfirmationDialog dialog;
					UIKit.OpenStyle(StyleSheet.Global);
					UIKit.OpenStyle(StyleSheet.MainMenu);
					UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
					SingletonPrefab<Backbone>.instance.loadingScreen.Add<ConfirmationDialog>(out dialog)
						.Title(SS.Get("loadFailedTitle"))
						.Text(SS.Get("loadFailedText"))
						.FlatTextButton(SS.Get("quit"), () => {
							SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.1f, () => {
								Debug.Log("Quit");
								Application.Quit();
							}));
						})
						.WidthAndHeight(500, 290)
						.Finish();
					UITransitions.FadeIn(dialog.gameObject);
					UIKit.CloseStyle();
					UIKit.CloseStyle();
					UIKit.CloseStyle();
				}
			}
			throw new Exception("Error post-processing data.", e);
		}
	}

	public void PostProcessSingle(ObjectSpec os) {
		try {
			os.Load();
		} catch (Exception e) {
			// The exception is wrapped with the spec id, so the log names which spec failed.
			throw new Exception("Error: encountered an exception while trying to load the following spec: {0}".Insert(os.id), e);
		}

		if (os.tags != null) {
			for (int i = 0; i < os.tags.Count; i++) {
 				specsByTag[os.tags[i]].Add(os);
			}
		}

		if (os.menuButton != null) {
			specsByMenuButton[os.menuButton].Add(os);
			if (os.menuTag != null) {
				specsByMenuTag[os.menuTag].Add(os);
			}
			// A menu tag missing from the configured tag list of its menu button is recorded as an
			// extra tag so it still gets an order number. If the button has no entry in
			// tagCategories at all, nothing is recorded.
			if (os.menuTag != null && parameters.tagCategories.ContainsKey(os.menuButton) && !parameters.tagCategories[os.menuButton].Contains(os.menuTag)) {
				extraMenuTags.Add(os.menuTag);
			}
		}
	}

	private void DoAfterAllLoad(ObjectSpec os) {
		os.Do(EventsSpec.AfterAllLoad);
	}

	/// <summary>
	/// Numbers tags in the order they are listed. For example, tagCategories {a: [x, y], b: [z]}
	/// and extra tags [w] give x=0, y=1, z=2 and w=3. A tag that appears twice keeps the later
	/// number.
	/// </summary>
	private void GenerateMenuOrder() {
		int count = 0;
		foreach (KeyValuePair<string, string[]> kvp in parameters.tagCategories) {
			foreach (string tag in kvp.Value) {
				menuTagOrder[tag] = count;
				++count;
			}
		}
		foreach (string tag in extraMenuTags) {
			menuTagOrder[tag] = count;
			++count;
		}
	}

	private void LoadMapsFromPath(string basePath) {
		List<string> mapPaths = ReadMapsFromPath(basePath, PostError);
		StoreMaps(mapPaths, true, false);
	}

	/// <summary>
	/// vanilla takes precedence over custom, and when both flags are false the paths are dropped.
	/// </summary>
	public void StoreMaps(List<string> mapPaths, bool vanilla, bool custom) {
		foreach (string mapPath in mapPaths) {
			if (vanilla) {
				vanillaMaps.Add(mapPath);
			} else if (custom) {
				customMaps.Add(mapPath);
			}
		}
	}

	public List<string> ReadMapsFromPath(string basePath, Action<Exception> onException) {
		lastFile = basePath;
		Debug.Log("Load maps from path: " + basePath);
		string localPath = basePath + "Maps";
		List<string> mapPaths = new List<string>();

		try {
			if (!Directory.Exists(localPath)) {
				localPath = basePath + "maps"; //Case insensitive systems
			}
			if (Directory.Exists(localPath)) {
				string[] files = Directory.GetFiles(localPath);
				foreach (string f in files) {
					lastFile = f;
					if (f.End(".sav".Length) == ".sav") {
						try {
							// The map is parsed only to check that it is valid JSON for DataFile;
							// the result is discarded and only the path is kept.
							JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(f));
							mapPaths.Add(f);
						} catch (Exception e) {
							onException(new Exception("Error encountered reading map file: " + f.TrimBeforeFinalSlash() + "\n" + e.Message));
						}
					}
				}
			}
		} catch (Exception e) {
			onException(new Exception("Error encountered reading map files. \n" + e.Message));
		}

		return mapPaths;
	}

	private void LoadMapImagesFromPath(string basePath) {
		List<KeyValuePair<string, string>> images = ReadMapImagesFromPath(basePath, PostError);
		StoreMapImages(images);
	}

	public void StoreMapImages(List<KeyValuePair<string, string>> mapImages) {
		foreach (KeyValuePair<string, string> p in mapImages) {
			this.mapImages[p.Key] = p.Value;
		}
	}

	public List<KeyValuePair<string, string>> ReadMapImagesFromPath(string basePath, Action<Exception> onException) {
		lastFile = basePath;
		Debug.Log("Load map imags from path: " + basePath);
		string localPath = basePath + "Maps";
		List<KeyValuePair<string, string>> images = new List<KeyValuePair<string, string>>();

		try {
			if (!Directory.Exists(localPath)) {
				localPath = basePath + "maps"; //Case insensitive systems
			}
			if (Directory.Exists(localPath)) {
				string[] files = Directory.GetFiles(localPath);
				foreach (string f in files) {
					lastFile = f;
					if (f.End(".png".Length) == ".png") {
						try {
							// Images are keyed by file name without the .png extension, so map.png
							// in the Maps folder is keyed as map.
							images.Add(new KeyValuePair<string, string>(f.TrimBeforeFinalSlash().TrimEnd(".png".Length), f));
						} catch (Exception e) {
							onException(new Exception("Error encountered reading map image file: " + f.TrimBeforeFinalSlash() + "\n" + e.Message));
						}
					}
				}
			}
		} catch (Exception e) {
			onException(new Exception("Error encountered reading map image files. \n" + e.Message));
		}

		return images;
	}

	internal IEnumerable<ObjectSpec> GetSpecsWithTag(string tag) {
		return specsByTag[tag];
	}
	
	internal HashSet<ObjectSpec> GetSpecsWithMenuButton(string menuButton) {
		return specsByMenuButton[menuButton];
	}

	internal int GetMenuTagOrder(string menuTag) {
		if (menuTag == null) {
			// A null tag gets a very large number, so it sorts after every numbered tag.
			return 9999999;
		}
		return menuTagOrder[menuTag];
	}

	internal StaffDesign GetStaffById(string id) {
		return staffById[id];
	}

	/// <summary>
	/// Merges one file's parameters into the shared parameters by reflection over public fields.
	/// Fields holding a default value are skipped. Dictionaries are merged key by key with incoming
	/// values winning: existing {a: 1} plus incoming {a: 2, b: 3} gives {a: 2, b: 3}. If the shared
	/// dictionary is null, the incoming dictionary object itself is stored. Any other non-default
	/// field replaces the shared value outright.
	/// </summary>
	private void LoadParameters(Parameters thisParameters) {
		if (thisParameters != null) {
			foreach (FieldInfo fi in thisParameters.GetType().GetFields()) {
				if (!fi.GetValue(thisParameters).IsDefault()) {
					object val = fi.GetValue(thisParameters);
					if (val is IDictionary) {
						IDictionary toAdd = val as IDictionary;
						IDictionary existing = (IDictionary)fi.GetValue(parameters);
						if (existing == null) {
							fi.SetValue(parameters, val);
						} else {
							foreach (object key in toAdd.Keys) {
								existing[key] = toAdd[key];
							}
						}
					} else {
						fi.SetValue(parameters, fi.GetValue(thisParameters));
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds only the sound specs from the game data folder. Parameters from every data file are
	/// merged in again, and mod info is set to null.
	/// </summary>
	public void ReloadSoundData() {
		soundList.Clear();
		soundById.Clear();

		string localPath = Backbone.GAME_DATA_PATH + "Data";
		string[] files = Directory.GetFiles(localPath);
		foreach (string f in files) {
			if (f.Substring(f.Length - 5) == ".data") {
				DataFile dataFile = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(f));
				LoadSpecs<AudioClipData>(dataFile.sounds, soundById, null, soundList);
				LoadParameters(dataFile.parameters);
			}
		}
	}
	#endregion

	#region Public Variables
	public Dictionary<string, ObjectSpec> allObjectSpecs = new Dictionary<string, ObjectSpec>();
	/// <summary>
	/// Filled by PostProcessSingle with one set of specs per tag, and read through GetSpecsWithTag.
	/// </summary>
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByTag = new AutoDictionary<string, HashSet<ObjectSpec>>();
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByHasSpec = new AutoDictionary<string, HashSet<ObjectSpec>>();
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByMenuButton = new AutoDictionary<string, HashSet<ObjectSpec>>();
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByMenuTag = new AutoDictionary<string, HashSet<ObjectSpec>>();
	/// <summary>
	/// Filled by GenerateMenuOrder and read through GetMenuTagOrder.
	/// </summary>
	private AutoPrimitiveDictionary<string, int> menuTagOrder = new AutoPrimitiveDictionary<string, int>();
	/// <summary>
	/// Filled during PostProcessSingle, then numbered after the configured tags.
	/// </summary>
	private List<string> extraMenuTags = new List<string>();

	public Dictionary<string, StaffDesign> staffById = new Dictionary<string, StaffDesign>();
	public List<StaffDesign> staffList = new List<StaffDesign>();

	public List<AudioClipData> soundList = new List<AudioClipData>();
	public Dictionary<string, AudioClipData> soundById = new Dictionary<string, AudioClipData>();

	public List<string> vanillaMaps = new List<string>();
	public List<string> customMaps = new List<string>();
	public Dictionary<string, string> mapImages = new Dictionary<string, string>();

	public List<SideObjective> objectives = new List<SideObjective>();
	public Dictionary<string, SideObjective> objectivesById = new Dictionary<string, SideObjective>();

	public Dictionary<string, string> paintGroupByTheme = new Dictionary<string, string>();
	public Dictionary<string, string> paintNameByTheme = new Dictionary<string, string>();
	#endregion

	#region Utility
	private string lastFile = string.Empty;
	#endregion

	internal IFormatProvider GetCulture() {
		return culture;
	}

	internal void UpdateSearchTags() {
		// Only specs with a menu tag have their search tags updated.
		foreach (ObjectSpec spec in allObjectSpecs.Values) {
			if (spec.GetMenuTag() != null) {
				spec.UpdateSearchTags();
			}
		}
	}
}
