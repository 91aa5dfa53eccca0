// Stands in for the store SDK's engine glue (GalaxyManager and its StatsAndAchievements) for a
// store where nothing was bought: it starts, and achievements reach no store. They are only kept
// in memory, where a test can read them with GetAchievement.
using System.Collections.Generic;
using UnityEngine;

public class GalaxyManager : MonoBehaviour {
	public static GalaxyManager Instance { get; private set; }
	public StatsAndAchievements StatsAndAchievements { get; private set; }

	void Awake() {
		Instance = this;
		StatsAndAchievements = new StatsAndAchievements();
	}
}

public class StatsAndAchievements {
	HashSet<string> achieved = new HashSet<string>();

	public void SetAchievement(string achievementID) {
		achieved.Add(achievementID);
	}

	public void ClearAchievement(string achievementID) {
		achieved.Remove(achievementID);
	}

	public bool GetAchievement(string achievementID) {
		return achieved.Contains(achievementID);
	}

	public void ResetStatsAndAchievements() {
		achieved.Clear();
	}
}
