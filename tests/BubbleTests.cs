using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The bubbles over a tank as the game joins them: a campaign map with a tank is loaded through
// Backbone and frames run while the model thread evaluates the tank's bubble components.
[Collection("Engine")]
public class BubbleTests {
	static void StepUntil(Func<bool> done) {
		for (int i = 0; i < 3000 && !done(); i++) {
			Player.Step();
		}
		Assert.True(done());
	}

	// A tank gets its own component and the reachability check, not the plain point generator
	// (it shows points itself). Its capacity bubble is up while size bubbles are on, and goes
	// when they are turned off again.
	[Fact]
	public void TankShowsCapacityBubbleWhileSizeBubblesAreOn() {
		string root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "data", "Data"))) {
			root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
		}
		string user = Path.Combine(Path.GetTempPath(), "bubbles-" + Guid.NewGuid().ToString("N")) + "/";
		Player.Reset();
		Backbone.GAME_DATA_PATH = Path.Combine(root, "data") + "/";
		Backbone.USER_DATA_PATH = user;
		try {
			Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
			StepUntil(() => backbone.reachedMainMenu);
			Model model = Model.Load(backbone.store.vanillaMaps.First(m => m.Contains("growing")), true, true);
			backbone.Load(model);
			StepUntil(() => backbone.gameUI != null && ModelThread.model == model);
			ObjectData tank = model.CycleObjectsByHasSpec("tank").First();

			Assert.Equal(new[] { typeof(InfoBubbleComponents.Tank), typeof(InfoBubbleComponents.Accessible) },
				new ObjectInfoBubbleManager(tank, null).components.Select(c => c.GetType()));

			Func<bool> capacityShown = () => backbone.worldUI.bubblePositioner.GetComponentsInChildren<InfoBubble>()
				.Any(b => b.name == InfoBubbleComponents.Type.Capacity && b.GetObjectData() == tank);
			Player.Step(30);
			Assert.False(capacityShown());
			backbone.worldUI.infoBubbleManager.sizeBubblesAlwaysOn = true;
			StepUntil(capacityShown);
			backbone.worldUI.infoBubbleManager.sizeBubblesAlwaysOn = false;
			StepUntil(() => !capacityShown());
		} finally {
			Player.Reset();
			if (Directory.Exists(user)) {
				Directory.Delete(user, true);
			}
		}
	}
}
