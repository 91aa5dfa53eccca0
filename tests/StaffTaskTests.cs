using System;
using Xunit;

// Staff work on the sandbox map: a tank with a hungry fish and a stocked food dispenser, ticked
// with Model.Update until the staff have done their part.
[Collection("Engine")]
public class StaffTaskTests {
	readonly GameFixture game;

	public StaffTaskTests(GameFixture game) {
		this.game = game;
	}

	void TickUntil(Model model, Func<bool> done) {
		for (int i = 0; i < 500 && !done(); i++) {
			game.Do(() => {
				for (int tick = 0; tick < 10; tick++) {
					model.Update();
				}
			});
		}
		Assert.True(done());
	}

	// The unfed fish puts a feeding task for its food on the tank; a hired aquarist comes in, takes
	// it, fetches the food and feeds the fish, and the task is gone.
	[Fact]
	public void AquaristTakesTheFeedingTaskAndFeedsTheFish() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData tank = null, fish = null, aquarist = null;
		game.Do(() => {
			tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			model.CreateFree("food_dispenser", new Coord(10, 5), 0);
			fish = model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
		});
		Tasking.Task task = model.tasking.GetTask(tank, fish.animal.GetFoodTask());
		Assert.NotNull(task);
		Assert.Equal(Tasking.Feeding, task.taskfinderTag);
		Assert.Equal("food_flakes", task.item);
		Assert.Null(task.currentTaskfinder);

		game.Do(() => {
			aquarist = model.CreateObjectDataOnly("aquarist");
			aquarist.staff.ManualCreate("staff1");
			model.staffManager.HireStaff(aquarist);
		});
		TickUntil(model, () => task.currentTaskfinder != null);
		Assert.Same(aquarist, task.currentTaskfinder);

		TickUntil(model, () => fish.animal.fed);
		Assert.Null(model.tasking.GetTask(tank, fish.animal.GetFoodTask()));
	}
}
