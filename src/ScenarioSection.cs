/*
 * Runs one scenario section: Init loads its objectives and triggers, Start runs the start actions
 * and records when the section began, and the game then calls Update repeatedly. Each Update
 * checks at most one objective and one trigger, stepping round-robin through both lists, and
 * queues UI updates on the render thread. When a sweep of the objectives finds every one complete,
 * the UI is told the section is done, and PostAnimationSectionComplete then runs the completion
 * actions. Update does nothing until SetHasTab is called, and UIRecreated clears that flag so the
 * objective tab is added again.
 */
using System.Linq;

public class ScenarioSection {

	public bool mainSection;
	public string sectionId;
	public string titleId;
	public int startedOnTick;
	public int finishedOnTick;
	public int startedOnSecond;
	public Reward reward;
	public System.Collections.Generic.List<string> inserts;
	public ScenarioAction[] doOnStart;
	public System.Collections.Generic.List<Objective> objectives;
	public System.Collections.Generic.List<Trigger> triggers;
	public ScenarioAction[] doOnComplete;
	public bool openLock;

	Model model;
	ScenarioData scenarioData;
	int counter;
	int objectiveCheckIndex;
	int completed;
	int triggerCheckIndex;
	int CheckPeriod = 1;
	bool initialised;
	bool hasTab;

	/// <summary>
	/// Binds each objective and trigger to this section; it must run before Update or Start, which
	/// read model and scenarioData.
	/// </summary>
	public void Init(Model model, ScenarioData sd) {
		this.model = model;
		this.scenarioData = sd;
		if (objectives != null) {
			foreach (Objective o in objectives) {
				o.Load(this);
			}
		}
		if (triggers != null) {
			foreach (Trigger t in triggers) {
				t.Load(this);
			}
		}
	}

	// returns isLastObjective
	internal bool Update() {
		bool isLastObjective = false;
		if (!initialised) InitialiseObjectiveToggle ();
		// Checks pause while the camera is in mouse-look mode or before the UI reports the
		// objective tab exists.
		if (!SingletonPrefab<Backbone>.instance.worldCamera.mouseLook && hasTab) {
			counter++;
			if (counter >= CheckPeriod) {
				counter = 0;
				if (objectives != null && objectives.Count > 0) {
					try {
						// The modulo keeps the index in range if the objective list has shrunk
						// since the last pass.
						objectiveCheckIndex %= objectives.Count;
						Objective o = objectives[objectiveCheckIndex];
						if (o.IsComplete(model)) {
							completed++;
							// Each lambda captures its own o, so the queued UI call marks the
							// objective that was checked on this pass.
							RenderThread.Do(() => {
								SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, o, true);
							});
						} else {
							RenderThread.Do(() => {
								SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, o, false);
							});
						}
					} catch(System.Exception exception) {
						// A failing objective is logged and skipped; the index still advances, so
						// one bad objective cannot stall the sweep.
						UnityEngine.Debug.LogException(new System.Exception("Error trying to do objective, ignoring this objective.", exception));
					}
					objectiveCheckIndex++;
					if ((objectiveCheckIndex == objectives.Count)) {
						if (completed == objectives.Count) { 
							RenderThread.Do(() => {
								SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SectionComplete(this);
							});
						} else {
							completed = 0;
							objectiveCheckIndex = 0;
						}
						isLastObjective = true;
					}
				}
				if (triggers != null && triggers.Count > 0) {
					try {
						triggerCheckIndex %= triggers.Count;
						Trigger trigger = triggers[triggerCheckIndex];
						// A trigger fires at most once: it is marked inactive after its actions
						// run, until ActivateTrigger enables it again.
						if(!trigger.inactive && trigger.IsComplete(model)) {
							scenarioData.Do(trigger.doOnTrigger, this);
							trigger.inactive = true;
						}
					} catch (System.Exception exception) {
						UnityEngine.Debug.LogException(new System.Exception("Error trying to do triggers, ignoring this trigger.", exception));
					}
					triggerCheckIndex++;
				}
				RenderThread.Do(() => {
					SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.UpdateObjectiveText(this);
				});
			}
		}
		return isLastObjective;
	}

	/// <summary>
	/// Sets inactive to the opposite of value on the first trigger with a matching id; if no id
	/// matches, only an error is logged.
	/// </summary>
	internal void ActivateTrigger(string triggerId, bool value) {
		foreach (Trigger trigger in this.triggers) {
			if (trigger.id == triggerId) {
				trigger.inactive = !value;
				return;
			}
		}
		UnityEngine.Debug.LogError("Error: trigger with id {0} not found".Insert(triggerId));
	}

	internal void Start() {
		UnityEngine.Debug.Log("Starting section: " + sectionId);
		// The id is added only once, so restarting a section leaves no duplicates in
		// currentSections.
		if(!scenarioData.currentSections.Contains(sectionId)) scenarioData.currentSections.Add(sectionId);
		scenarioData.Do(doOnStart, this);
		InitialiseObjectiveToggle ();
		startedOnTick = model.dateAndTimeData.dayTick.ToTicks();
		startedOnSecond = UnityEngine.Mathf.RoundToInt(model.realSeconds);
	}

	/// <summary>
	/// Queues the tab creation for the render thread with a half-second delay; initialised is set
	/// at once, even when there are no objectives.
	/// </summary>
	void InitialiseObjectiveToggle () {
		if (objectives != null) {
			RenderThread.Do(() => {
				SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay (0.5f, () => {
					SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.AddObjectiveTab(this);
				}));
			});
		}
		initialised = true;
	}

	public void PostAnimationSectionComplete() {
		scenarioData.Do(doOnComplete, this);
		scenarioData.currentSections.Remove(sectionId);
		// Clamped to at least 1, so a section finished at tick 0 still records a nonzero value.
		finishedOnTick = UnityEngine.Mathf.Max(1, model.dateAndTimeData.dayTick.ToTicks());
		if (!mainSection) RenderThread.Do(() => {
			GlobalSave.instance.AddValue("side_objectives", true);
		});
	}

	/// <summary>
	/// Builds a new message for this section whose single button starts the section as a side
	/// objective through sideObjectiveStart.
	/// </summary>
	internal MessageData GenerateMessage() {
		return new MessageData() {
			id = sectionId,
			inserts = inserts,
			buttons = new System.Collections.Generic.List<MessageButton> {
				new MessageButton() {
					doOnClick = new ScenarioAction[] {
						new ScenarioAction() { sideObjectiveStart = sectionId }
					}
				}
			},
			isNew = true
		};
	}

	internal void SetHasTab() {
		hasTab = true;
	}

	/// <summary>
	/// Counts the complete objectives in a single pass, apart from the round-robin state that
	/// Update uses.
	/// </summary>
	internal int GetObjectivesComplete(Model model) {
		if (objectives == null) return 0;
		int sum = 0;
		foreach(Objective o in objectives) {
			if (o.IsComplete(model)) sum++;
		}
		return sum;
	}

	public void UIRecreated() {
		initialised = false;
		hasTab = false;
	}
}
