using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game clock and the forced pauses; saved with the model. A day runs from 09:00 to 18:00,
/// ten ticks to a game minute (a day is 5400 ticks, 90 seconds at normal speed). At the end of a
/// day, in this order: home time (wages, restocks), the pre-day summary (hunger, deaths), then the
/// new day with its tasks.
/// </summary>
public class DateAndTimeData {
	public const int TicksInGameMinute = 10;
	public const int TicksInHour = 60 * TicksInGameMinute;
	public const int DayStartTimeInMinutes = 9 * 60;
	public const int TicksInDay = 9 * TicksInHour;
	public const int MinutesInClockIncrement = 10;

	public DayTick dayTick = new DayTick();
	public List<ForcedPause> forcedPauses = new List<ForcedPause>();

	public event Action OnNewDay;
	public event Action OnPreDaySummary;
	public event Action OnOpenDoors;
	public event Action OnHomeTime;

	[JsonIgnore] Model model;

	public void Init(Model model) {
		this.model = model;
	}

	/// <summary>
	/// Thoughts and views are filed by game hour and expire when their hour comes round again a
	/// day later.
	/// </summary>
	public static int GetTotalTickBuckets() {
		return TicksInDay / TicksInHour;
	}

	public int GetTickBucket() {
		return dayTick.ToTicks() / TicksInHour % GetTotalTickBuckets();
	}

	/// <summary>
	/// One tick of game time.
	/// </summary>
	public void UpdateDateAndTime() {
		dayTick.timeTickNumber++;
		if (dayTick.timeTickNumber >= TicksInDay) {
			EndDay();
		}
		if (dayTick.timeTickNumber % (TicksInGameMinute * MinutesInClockIncrement) == 0 && model.assignedToGameUI && !IsForcedPaused()) {
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.UpdateValuesModelThread();
		}
	}

	private void EndDay() {
		if (OnHomeTime != null) OnHomeTime();
		DoToAllObjects(Events.HomeTime);
		DoToAllObjects(Events.PostHomeTime);

		if (OnPreDaySummary != null) OnPreDaySummary();
		DoToAllObjects(Events.PreDaySummary);
		DoToAllObjects(Events.PreDaySummary2);

		dayTick.dayNumber++;
		dayTick.timeTickNumber = 0;

		if (OnNewDay != null) OnNewDay();
		DoToAllObjects(Events.NewDay);
		model.tasking.GenerateNewDayTasks();
		if (OnOpenDoors != null) OnOpenDoors();

		if (model.assignedToGameUI) {
			int day = dayTick.dayNumber + 1;
			int newMessages = model.playerData.logManager.messages.FindAll(m => m.isNew).Count;
			RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.dayAnnouncer.SetDay(day, newMessages));
		}
	}

	/// <summary>
	/// Objects may be removed or added by the handlers, so a copy is walked and removed ones are
	/// skipped. One object's failure is logged and the rest still get the event.
	/// </summary>
	private void DoToAllObjects(string eventName) {
		List<ObjectData> objects = ListPool<ObjectData>.GetList();
		objects.AddRange(model.objects);
		foreach (ObjectData o in objects) {
			if (!model.objects.Contains(o)) continue;
			try {
				o.Do(eventName);
			} catch (Exception e) {
				Debug.LogException(new Exception("Error doing {0} for object: {1}".Insert(eventName, o.name), e));
			}
		}
		objects.ReturnToListPool();
	}

	/// <summary>
	/// Pauses the game. The first pause in line is shown on the clock button.
	/// </summary>
	public void AddForcedPausedState(ForcedPause forcedPause) {
		forcedPauses.Add(forcedPause);
		model.isPaused = true;
		if (forcedPauses.Count == 1 && model.assignedToGameUI) {
			RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.UpdateForcedPauseState(forcedPause));
		}
	}

	/// <summary>
	/// Drops the first forced pause and shows the next. Once none is left the game runs again.
	/// Without a forced pause this does nothing, so a manual pause stays.
	/// </summary>
	public void ClearForcedPause() {
		if (forcedPauses.Count == 0) return;
		forcedPauses.RemoveAt(0);
		if (forcedPauses.Count > 0) {
			if (model.assignedToGameUI) {
				ForcedPause next = forcedPauses[0];
				RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.UpdateForcedPauseState(next));
			}
		} else {
			model.isPaused = false;
			if (model.assignedToGameUI) {
				SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ClearForcedPauseModelThread();
			}
		}
	}

	public bool IsForcedPaused() {
		return forcedPauses.Count > 0;
	}

	public bool IsAlreadyRankUpForcePause() {
		return IsResearchForcePausedAlready(PointType.Prestige);
	}

	public bool IsResearchForcePausedAlready(PointType type) {
		return forcedPauses.Exists(f => f.researchWindow == type);
	}
}
