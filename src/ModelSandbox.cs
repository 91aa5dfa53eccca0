using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Vectrosity;
using System.Linq;

public partial class Model {
    //! Static because initializing the Model merely to create a new model is heavyweight.
    internal static Model CreateSandBoxWithSettingsAndDifficulty (ScenarioSetup setup, DifficultyPreset difficultySetting, int seed, Dictionary<string, ScenarioSetupRow> dlcToggles) {
		// Loaded as game data, so OnCreate and the shared upgrade code run.
		var m = Load("Special/sandbox", true, false);
		
        //Set the dlc tags of this custom model from the toggles.

        foreach(var kv in dlcToggles) {
            // A toggle whose raw value is 0 adds its key as a DLC tag. The tag set is created on
            // first use.
            if(kv.Value.GetRawValue() == 0) {
                if(m.dlcTags == null) m.dlcTags = new HashSet<string>();
                m.dlcTags.Add(kv.Key);
            }
        }

		// Seeded before gameParameters.Init so parameters draw from it. Init later keeps it
		// because it is not null.
		m.random = new System.Random(seed);//Setup new random to allow us to use a set value.
        m.SetDifficulty(difficultySetting);
		m.gameParameters.Init(m);//Init again using that random.
		m.mapName = setup.id;
		// rankNumber is one below startRank, so startRank 1 gives 0.
		m.playerData.resources.rankNumber = setup.startRank - 1;
        if(setup.unlimitedMoney == 1) { 
            m.playerData.resources.money = (int)1E7;
        } else {
            m.playerData.resources.money = GetMoneyForRank(m.playerData.resources.rankNumber);
        }

        m.playerData.unlockableManager.SetForSandbox(setup);
        m.playerData.scenario.SetForSandbox(setup, m);
        //Add random staff stuff.
        m.staffManager.SetRandomisedStaff();
		m.scenarioSetup = new ScenarioSetup(setup) { id = setup.id };


		return m;
	}

    //! The starting money for a sandbox game at the given rank.
    private static int GetMoneyForRank(int rankNumber) {
        // For example, rank 0 gives 4,000 and rank 3 gives 10,000.
        return (rankNumber + 2) * 2000;
    }

	internal bool IsSandbox() {
		// True for any model with a scenarioSetup, which includes custom maps.
		return scenarioSetup != null;
	}
}
