/*
 * Editor helpers that rewrite a map file from the running game and reload scenario data without
 * restarting. OverwriteLevel deep-copies the current model, takes selected state from the map file
 * on disk, attaches the scenario from the matching .scenario file and writes the result back over
 * the map. ReloadScenarioData builds the same kind of copy and swaps in the scenario file while
 * keeping section progress and trigger inactive flags. It then exits the game, reloads strings
 * from the game data and each mod, and loads the copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public static class LevelEditor
{
    public static void OverwriteLevel(string mapPath)
    {
        // A serialize and deserialize round trip with Model.SETTINGS gives a separate copy, so the
        // edits below do not touch the live ModelThread.model.
        var oldModel =
            JsonConvert.DeserializeObject<Model>(JsonConvert.SerializeObject(ModelThread.model, Formatting.Indented,
                Model.SETTINGS));

        var newModel = JsonConvert.DeserializeObject<Model>(File.ReadAllText(mapPath));

        oldModel.saveName = newModel.saveName;
        oldModel.mapName = newModel.mapName;
        oldModel.dlcTags = newModel.dlcTags;
        oldModel.realSeconds = 0;
        oldModel.isPaused = newModel.isPaused;

        oldModel.dateAndTimeData = newModel.dateAndTimeData;

        // take the level's resources but keep the current prestige
        var oldprestige = oldModel.playerData.resources.points[PointType.Prestige];
        // The prestige value must be read before this assignment, because the old resources object
        // is dropped here.
        oldModel.playerData.resources = newModel.playerData.resources;
        oldModel.playerData.resources.points[PointType.Prestige] = oldprestige;

        // unlocks
        oldModel.playerData.unlockableManager = newModel.playerData.unlockableManager;

        // log
        oldModel.playerData.logManager = newModel.playerData.logManager;

        // day/night
        oldModel.dateAndTimeData = newModel.dateAndTimeData;

        // game
        oldModel.gameParameters = newModel.gameParameters;

        // reset setup section
        oldModel.scenarioSetup = null;

        // reset bonus
        oldModel.playerData.values.Remove("scienceEarned");
        oldModel.playerData.values.Remove("ecologyEarned");


        newModel = null;

        // The scenario comes from the .scenario file beside the map, not from the map's own player
        // data.
        var newScenario = JsonConvert.DeserializeObject<ScenarioData>(File.ReadAllText(mapPath.TrimEnd(".sav".Length) + ".scenario"));
        oldModel.playerData.scenario = newScenario;

        // Overwrites the map file in place with the merged copy.
        File.WriteAllText(mapPath, JsonConvert.SerializeObject(oldModel, Formatting.Indented, Model.SETTINGS));

        SingletonPrefab<Backbone>.instance.mainMenu.JumpToCampaignMenu(oldModel.playerData.scenario.campaign);
    }

    public static void ReloadScenarioData()
    {
        // First() throws on an empty dlcTags, so this overload needs a model with at least one
        // tag.
        ReloadScenarioData(Backbone.GAME_DATA_PATH + "dlc/" + ModelThread.model.dlcTags.First() + "/maps/" +
                           ModelThread.model.mapName + ".sav");
    }

    public static void ReloadScenarioData(string mapPath)
    {
        var final = JsonConvert.DeserializeObject<Model>(JsonConvert.SerializeObject(ModelThread.model,
            Formatting.Indented, Model.SETTINGS));
        final.fullPath = mapPath;

        var tempOldScenario = final.playerData.scenario;
        tempOldScenario.Init(null);

        var newScenario = JsonConvert.DeserializeObject<ScenarioData>(File.ReadAllText(final.fullPath.TrimEnd(".sav".Length) + ".scenario"));
        newScenario.Init(null);

        final.playerData.scenario = newScenario;

        // Live progress through the sections carries over, so reloading does not restart the
        // scenario.
        final.playerData.scenario.currentSections = tempOldScenario.currentSections;
        final.playerData.scenario.startSection = tempOldScenario.startSection;

        // copy old trigger inactive
        foreach (var section in tempOldScenario.sections)
        {
            // Each old trigger's flag goes to the first trigger with equal conditions in the
            // section with the same id. The goto ends the search after that match, and a missing
            // section or triggers list leaves the trigger unmatched.
            if (section.triggers != null)
                foreach (var trigger in section.triggers)
                {
                    foreach (var finalSection in final.playerData.scenario.sections)
                    {
                        if (finalSection.sectionId == section.sectionId)
                        {
                            if (finalSection.triggers == null)
                                break;
                            foreach (var finalTrigger in finalSection.triggers)
                            {
                                if (finalTrigger.IsSameConditions(trigger))
                                {
                                    finalTrigger.inactive = trigger.inactive;
                                    goto continueOuterLoop;
                                }
                            }

                            break;
                        }
                    }

                    continueOuterLoop: ;
                }
        }

        if (tempOldScenario.globalTriggers != null && final.playerData.scenario.globalTriggers != null)
            foreach (var trigger in tempOldScenario.globalTriggers)
            {
                // Unlike section triggers, every matching global trigger takes the flag, and a
                // null list on either side skips this step.
                foreach (var finalTrigger in final.playerData.scenario.globalTriggers)
                {
                    if (finalTrigger.IsSameConditions(trigger))
                    {
                        finalTrigger.inactive = trigger.inactive;
                    }
                }
            }

        // The string reload and the load run in the callback after the current game exits. Read
        // errors are logged and do not stop the load.
        SingletonPrefab<Backbone>.instance.ExitGameAnd(() =>
        {
            var ignoreList = new List<Store.StringFileLanguageCode>();
        
            SingletonPrefab<Backbone>.instance.store.StoreStrings(
                SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(Backbone.GAME_DATA_PATH,
                    e => Debug.LogException(e)));
        
            foreach (var modInfo in ModInfo.StaticModList)
            {
                SingletonPrefab<Backbone>.instance.store.StoreStrings(
                    SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(modInfo.GetPath(),
                        e => Debug.LogException(e)));
            }

            SingletonPrefab<Backbone>.instance.Load(final);
        });
    }
}
