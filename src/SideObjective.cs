/*
 * Defines a data-driven sandbox side objective. IsConditionsMet decides whether the definition may
 * be offered now and records a frequency weight. Generate turns it into a fresh message and, when
 * objectives are defined, a scenario section. Generation runs in a fixed order: each Replace picks
 * a concrete spec, menu tag, paint group or text; those picks are substituted into cloned
 * objectives, inserts and actions; the reward is chosen and written in; overrides adjust
 * quantities and costs; and the picks are recorded on the SideObjectiveManager. Replace keeps its
 * last pick in a cache that later steps read back through placeholders of the form <name> or
 * *<name>, so the template's Replace objects carry state from one Generate call to the next.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Equality, hashing and ToString all use id alone, so two definitions with the same id count as
/// the same objective in sets and comparisons.
/// </summary>
public class SideObjective : ISpec, IEquatable<SideObjective>
{
	/// <summary>
	/// Separates the running side objective number from id in generated section ids;
	/// IsConditionsMet splits on it to recover the id.
	/// </summary>
	private const char UIDSeparater = '.';

	public string id;

	/// <summary>
	/// Base weight; IsConditionsMet multiplies it by the matching scenario setting plus one to get
	/// adjustedFrequency.
	/// </summary>
	public int frequency = 10;

	/// <summary>
	/// Scales the rank-based reward value in Generate; 1.5 turns a table value of 1000 into 1500
	/// before randomising.
	/// </summary>
	public float rewardMultiplier = 1f;

	/// <summary>
	/// Title for the generated section; when null, id is used instead. When allowedToShareTitle is
	/// false, it is also compared against existing sections.
	/// </summary>
	public string titleId;

	/// <summary>
	/// Placeholder definitions, generated in array order; a later entry may read an earlier entry's
	/// result, so their order matters.
	/// </summary>
	public Replace[] replace;

	public RewardGen reward;

	public Objective[] objectives;

	public Condition[] conditions;

	/// <summary>
	/// Optional key added to the objective tracker on every Generate; once it is present,
	/// IsConditionsMet refuses this definition.
	/// </summary>
	public string manualObjectiveTracker;

	/// <summary>
	/// Applied after the reward has been generated, in array order.
	/// </summary>
	public Override[] overrides;

	public MessageData message;

	public float rewardRandomiser; //if 0 then not random at all, if 1 then by 100%, if 0.1 then by 10%, etc.

	/// <summary>
	/// When false, a live section or a pending message from the same id stops this definition from
	/// being offered again.
	/// </summary>
	public bool duplicatesAllowed;

	public bool allowedToShareTitle;

	public bool allowedToShareMessageId;

	/// <summary>
	/// Written by IsConditionsMet as a side effect and read back through GetAdjustedFrequency, so
	/// it reflects the last check, including checks that later returned false.
	/// </summary>
	private int adjustedFrequency;


	public string GetId()
	{
		return id;
	}

	public int GetAdjustedFrequency()
	{
		return adjustedFrequency;
	}

	/// <summary>
	/// Must run before IsConditionsMet, which calls IsComplete on the same conditions. Conditions
	/// are loaded with no mod info. A missing message is only logged; IsConditionsMet then reports
	/// the definition as unavailable.
	/// </summary>
	internal void Load()
	{
		if (conditions != null)
		{
			for (int i = 0; i < conditions.Length; ++i)
			{
				conditions[i].Load(null);
			}
		}

		if (message == null)
			Debug.LogError("Side Objective definition {0}: No message object found.".Insert(id));
	}

	public void SetModInfo(ModInfo modInfo)
	{
	}

	/// <summary>
	/// Checks, in order, that the scenario setting for this kind of objective is not -1, that the
	/// manual tracker key is unused, that every condition is complete, and that no duplicate is
	/// already live. objectiveTracker is consulted only for manualObjectiveTracker.
	/// </summary>
	public bool IsConditionsMet(Model model, HashSet<string> objectiveTracker)
	{
		// Any exception while checking, including a null message, makes the definition count as
		// not available. It is not reported.
		try
		{
			// A message with no id of its own is sent under id, as Generate does.
			if ((message.id != null ? message.id : id).Contains("merchant"))
			{
				// Merchant messages, detected by "merchant" in the effective message id, are
				// weighted by the merchants setting, and -1 disables them. Example: frequency 10
				// and merchants 2 give adjustedFrequency 30.
				if (model.scenarioSetup.merchants == -1)
					return false;

				adjustedFrequency = frequency * (model.scenarioSetup.merchants + 1);
			}
			else if (message.trade != null)
			{
				// Trade messages fall under the trades setting only when their id has not already
				// marked them as merchant messages.
				if (model.scenarioSetup.trades == -1)
					return false;

				adjustedFrequency = frequency * (model.scenarioSetup.trades + 1);
			}
			else
			{
				// Everything else uses sideObjectives; a setting of 0 still leaves the base weight
				// (10 × 1 = 10).
				if (model.scenarioSetup.sideObjectives == -1)
					return false;

				adjustedFrequency = frequency * (model.scenarioSetup.sideObjectives + 1);
			}

			// Once the manual key is in the tracker, this definition is no longer offered.
			if (manualObjectiveTracker != null && objectiveTracker.Contains(manualObjectiveTracker))
				return false;

			// A single incomplete condition rejects the definition; null conditions pass.
			if (conditions != null)
			{
				for (int i = 0; i < conditions.Length; ++i)
				{
					if (!conditions[i].IsComplete(model))
						return false;
				}
			}

			if (objectives != null)
			{
				// Section-based objectives are checked against live sections only when duplicates
				// or shared titles are forbidden.
				if (!duplicatesAllowed || !allowedToShareTitle)
				{
					foreach (var existingSection in model.playerData.scenario.sections)
					{
						try
						{
							// Section ids look like "7.fishHunt", so element 1 is the definition
							// id. A section id without the separator throws here; the inner catch
							// skips that section instead of failing the whole check.
							var sectionObjectiveId = existingSection.sectionId.Split(UIDSeparater)[1];
							// A section with the same id, or, when titles may not be shared, any
							// section with the same titleId, blocks the offer.
							if ((!duplicatesAllowed && sectionObjectiveId == id) || (!allowedToShareTitle && titleId == existingSection.titleId))
								return false;
						}
						catch (Exception)
						{
						}
					}
				}
			}
			else if (!duplicatesAllowed || !allowedToShareMessageId)
			{
				// Message-only objectives are compared with logged messages instead: by
				// objectiveId for duplicates and by the effective message id for shared ids.
				foreach (var existingMessage in model.playerData.logManager.messages)
				{
					var isDuplicate = !duplicatesAllowed && existingMessage.objectiveId == id;
					var sharesMessageId = !allowedToShareMessageId && existingMessage.id == (message.id != null ? message.id : id);

					// Messages that match neither rule are ignored.
					if (!isDuplicate && !sharesMessageId)
						continue;

					// A matching trade blocks the offer until that trade is complete.
					if (existingMessage.trade != null)
					{
						if (existingMessage.trade.complete)
							continue;

						return false;
					}

					// A matching non-trade message blocks the offer while its yourReply is still
					// 0.
					if (existingMessage.yourReply == 0)
						return false;
				}
			}
		}
		catch (Exception)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Produces a new message from a clone of the template and, if objectives exist, a new section;
	/// otherwise section comes back null. The step order matters: placeholders are resolved before
	/// anything reads them, numeric inserts are formatted before rewards fill &lt;rewardNumber&gt;,
	/// and overrides see the reward already applied. Throws when a replace or reward cannot be
	/// produced.
	/// </summary>
	public void Generate(Model model, ScenarioData scenario, SideObjectiveManager sideObjectiveManager, bool ignoreRewardTracker, out ScenarioSection section, out MessageData newMessage)
	{
		// Cloning leaves the template message untouched, so the definition can be generated again.
		newMessage = message.Clone();
		if (newMessage.id == null)
			newMessage.id = id;

		// Stored on the message so IsConditionsMet can later recognise it as a duplicate.
		newMessage.objectiveId = id;

		if (replace != null)
		{
			// One pooled set is shared by all replaces in this call, so two placeholders never
			// resolve to the same spec. It is returned to the pool once every replace has been
			// generated.
			var generatedReplaceSpecsSoFar = HashSetPool<string>.GetHashSet();
			foreach (var objectiveReplace in replace)
			{
				objectiveReplace.Generate(model, replace, sideObjectiveManager, ignoreRewardTracker, generatedReplaceSpecsSoFar);
			}
			ExtensionMethods.ReturnToHashSetPool(generatedReplaceSpecsSoFar);
		}

		List<ScenarioAction> doOnComplete;

		if (objectives != null)
		{
			section = new ScenarioSection();
			// The template places the number, then the separator, then id. Number 7 and id
			// "fishHunt" give "7.fishHunt", the shape IsConditionsMet splits.
			section.sectionId = "{0}{2}{1}".Insert(sideObjectiveManager.GetNextSideObjectiveNumber().ToString(), id, UIDSeparater);
			section.titleId = titleId != null ? titleId : id;

			// Replaces any buttons on the template with two. Accept starts the section but is
			// gated by the max sandbox side objectives condition. Decline asks for confirmation,
			// deletes this message and deletes the section.
			newMessage.buttons = new List<MessageButton>
			{
				new MessageButton()
				{
					doOnClick = new ScenarioAction[]
					{
						new ScenarioAction()
						{
							sideObjectiveStart = section.sectionId
						}
					},
					req = new Objective()
					{
						id = "sandboxBaxObjectivesNotification",
						conditions = new Condition[]
						{
							new Condition()
							{
								maxSideObjectives = new Condition.MaxSideObjectives()
								{
									value = Parameters.values.maxSandboxObjectives
								}
							}
						}
					}
				},
				new MessageButton()
				{
					doOnClick = new ScenarioAction[]
					{
						new ScenarioAction()
						{
							// Uses newMessage.uid as it stands at this point.
							needsConfirmationId = "DeclineObjective",
							deleteMessageUIDWithConfirmation = newMessage.uid
						},
						new ScenarioAction()
						{
							deleteSection = section.sectionId
						}
					}
				}
			};

			// Objectives are cloned before substitution because ReplaceInObjectives writes into
			// them in place.
			section.objectives = new List<Objective>();
			foreach (var objective in objectives)
			{
				section.objectives.Add(objective.Clone());
			}
			ReplaceInObjectives(section, replace);

			// Section inserts come from the template message's inserts, not newMessage's, with the
			// same placeholder and thousand-separator handling.
			AddInsertsToSection(section, message.inserts, replace);

			// Completing the section deletes it first; reward.Generate appends the reward actions
			// after this one.
			doOnComplete = new List<ScenarioAction>();
			doOnComplete.Add(new ScenarioAction()
			{
				deleteSection = section.sectionId
			});
		}
		else
		{
			// Message-only objectives such as trades and offers get no section and no completion
			// list, so rewards attach to the trade or the message instead.
			section = null;
			doOnComplete = null;

			if (newMessage.buttons == null)
				newMessage.buttons = new List<MessageButton>();

			// Unlike the section path, the template's own buttons are kept and a decline button is
			// appended.
			newMessage.buttons.Add(new MessageButton()
			{
				doOnClick = new ScenarioAction[]
				{
					new ScenarioAction()
					{
						needsConfirmationId = "DeclineOpportunity",
						deleteMessageUIDWithConfirmation = newMessage.uid
					}
				}
			});
		}

		// Runs after the buttons are built, so their actions are substituted too.
		ReplaceInMessage(newMessage, replace);

		// With rewardRandomiser 0.2 the factor is 1 plus a draw between -0.2 and 0.2; a value of 0
		// skips the random draw entirely.
		var randomiser = rewardRandomiser == 0f ? 1f : 1f + model.RandomRange(-rewardRandomiser, rewardRandomiser);
		// The reward table is indexed by rankNumber + 1. Example: a table value of 1000,
		// rewardMultiplier 1.5 and a factor of 0.9 give RoundToInt(1350) = 1350.
		var rewardValue = Mathf.RoundToInt(Parameters.values.sandboxRewardByRank[model.playerData.resources.rankNumber + 1] * rewardMultiplier * randomiser);

		// reward must be set; RewardGen.Generate throws if none of its options applies.
		reward.Generate(model, section, newMessage, replace, rewardValue, doOnComplete);

		if (overrides != null)
		{
			foreach (var objectiveOverride in overrides)
			{
				objectiveOverride.Do(model, section, newMessage, replace, rewardValue);
			}
		}

		// doOnComplete already holds the deleteSection action whenever section exists, so every
		// generated section receives a completion list.
		if (section != null && doOnComplete.Count > 0)
			section.doOnComplete = doOnComplete.ToArray();

		// Tracking runs last, after every cache holds its final value for this call.
		TrackRewardsToUseNext(sideObjectiveManager, replace);
		TrackObjectives(sideObjectiveManager, replace);
	}

	/// <summary>
	/// Only spec-based replaces affect the queue. Those flagged addToRewardsToUseNext push their
	/// pick, so a later spec replace tries it first. Other replaces whose name contains "reward"
	/// remove their pick from the queue.
	/// </summary>
	private void TrackRewardsToUseNext(SideObjectiveManager sideObjectiveManager, Replace[] replace)
	{
		if (replace == null)
			return;

		foreach (var objectiveReplace in replace)
		{
			if (objectiveReplace.withSpec == null)
				continue;

			if (objectiveReplace.addToRewardsToUseNext)
				sideObjectiveManager.rewardsToUseNext.Add(objectiveReplace.GetReplaceString());
			else if (objectiveReplace.replace.Contains("reward"))
				sideObjectiveManager.rewardsToUseNext.Remove(objectiveReplace.GetReplaceString());
		}
	}

	/// <summary>
	/// Records the spec, menu tag or paint group picks of objective and trade placeholders so later
	/// generations skip them. Also records the manual key, which then blocks this definition in
	/// IsConditionsMet.
	/// </summary>
	private void TrackObjectives(SideObjectiveManager sideObjectiveManager, Replace[] replace)
	{
		if (replace != null)
		{
			foreach (var objectiveReplace in replace)
			{
				if (objectiveReplace.withSpec != null || objectiveReplace.withMenuTag != null || objectiveReplace.withPaintGroup != null)
				{
					if (objectiveReplace.replace.Contains("objective") || objectiveReplace.replace.Contains("trade"))
						sideObjectiveManager.AddToObjectivesTracker(objectiveReplace.GetReplaceString());
				}
			}
		}

		if (manualObjectiveTracker != null)
			sideObjectiveManager.AddToObjectivesTracker(manualObjectiveTracker);
	}

	/// <summary>
	/// Substitutes a whole-string placeholder. The first Replace whose "&lt;name&gt;" or
	/// "*&lt;name&gt;" equals original supplies its cached value. Otherwise, or when replace is
	/// null, original comes back unchanged. Placeholders inside longer strings are not touched.
	/// </summary>
	private static string ReplaceInsertIfNecessary(Replace[] replace, string original)
	{
		if (replace != null)
		{
			for (int i = 0; i < replace.Length; ++i)
			{
				if (replace[i].TryGetReplaceStringIfMatches(original, out string replacement))
					return replacement;
			}
		}

		return original;
	}

	/// <summary>
	/// Walks every condition of the cloned objectives. Each condition is handled by the first of
	/// its kinds that is set (tank, exist, prestige totals, bred, observeTask), so only that kind's
	/// fields are substituted.
	/// </summary>
	private void ReplaceInObjectives(ScenarioSection section, Replace[] replace)
	{
		if (section.objectives == null || replace == null)
			return;

		foreach (var obj in section.objectives)
		{
			if (obj.conditions == null)
				continue;

			foreach (var condition in obj.conditions)
			{
				if (condition.tank != null)
				{
					if (condition.tank.hostsMany != null)
					{
						foreach (var host in condition.tank.hostsMany)
						{
							host.id = ReplaceInsertIfNecessary(replace, host.id);
						}
					}

					if (condition.tank.isSpec != null)
						condition.tank.isSpec = ReplaceInsertIfNecessary(replace, condition.tank.isSpec);
				}
				else if (condition.exist != null)
				{
					if (condition.exist.id != null)
						condition.exist.id = ReplaceInsertIfNecessary(replace, condition.exist.id);

					if (condition.exist.menuTag != null)
						condition.exist.menuTag = ReplaceInsertIfNecessary(replace, condition.exist.menuTag);

					if (condition.exist.paintGroup != null)
						condition.exist.paintGroup = ReplaceInsertIfNecessary(replace, condition.exist.paintGroup);
				}
				else if (condition.totalPrestigeFromSource != null)
				{
					if (condition.totalPrestigeFromSource.id != null)
						condition.totalPrestigeFromSource.id = ReplaceInsertIfNecessary(replace, condition.totalPrestigeFromSource.id);

					if (condition.totalPrestigeFromSource.menuTag != null)
						condition.totalPrestigeFromSource.menuTag = ReplaceInsertIfNecessary(replace, condition.totalPrestigeFromSource.menuTag);
				}
				else if (condition.havePrestigeFromSource != null)
				{
					if (condition.havePrestigeFromSource.id != null)
						condition.havePrestigeFromSource.id = ReplaceInsertIfNecessary(replace, condition.havePrestigeFromSource.id);

					if (condition.havePrestigeFromSource.menuTag != null)
						condition.havePrestigeFromSource.menuTag = ReplaceInsertIfNecessary(replace, condition.havePrestigeFromSource.menuTag);
				}
				else if (condition.bred != null)
				{
					if (condition.bred.id != null)
						condition.bred.id = ReplaceInsertIfNecessary(replace, condition.bred.id);
				}
				else if (condition.observeTask != null && condition.observeTask.id != null)
				{
					condition.observeTask.id = ReplaceInsertIfNecessary(replace, condition.observeTask.id);
				}
			}
		}
	}

	/// <summary>
	/// Substitutes placeholders in place in the message's inserts, button actions, enclosed objects
	/// and trade.
	/// </summary>
	private static void ReplaceInMessage(MessageData message, Replace[] replace)
	{
		if (message.inserts != null)
		{
			for (int i = 0; i < message.inserts.Count; ++i)
			{
				var insert = ReplaceInsertIfNecessary(replace, message.inserts[i]);
				// Numeric inserts get thousand separators whether they came from a placeholder or
				// were literal. "<rewardNumber>" is left for the reward step.
				if (int.TryParse(insert, out int insertNumber))
					insert = insertNumber.AddThousandSeparators();

				message.inserts[i] = insert;
			}
		}

		// Button actions are skipped when replace is null; the other parts accept a null replace
		// through ReplaceInsertIfNecessary.
		if (message.buttons != null && replace != null)
		{
			foreach (var button in message.buttons)
			{
				if (button.doOnClick != null)
					ReplaceActions(button.doOnClick, replace);
			}
		}

		if (message.enclosedCreateOne != null)
		{
			for (int i = 0; i < message.enclosedCreateOne.Count; ++i)
			{
				message.enclosedCreateOne[i] = ReplaceInsertIfNecessary(replace, message.enclosedCreateOne[i]);
			}
		}

		if (message.trade != null)
		{
			if (message.trade.want != null)
			{
				foreach (var want in message.trade.want)
				{
					want.id = ReplaceInsertIfNecessary(replace, want.id);
				}
			}

			if (message.trade.doOnComplete != null)
				ReplaceActions(message.trade.doOnComplete, replace);
		}
	}

	/// <summary>
	/// Copies the template inserts into the section with placeholders resolved; section.inserts
	/// stays as it was when there are no inserts.
	/// </summary>
	private static void AddInsertsToSection(ScenarioSection section, List<string> inserts, Replace[] replace)
	{
		if (inserts == null)
			return;

		section.inserts = new List<string>(inserts.Count);
		for (int i = 0; i < inserts.Count; ++i)
		{
			var insert = ReplaceInsertIfNecessary(replace, inserts[i]);
			if (int.TryParse(insert, out int insertNumber))
				insert = insertNumber.AddThousandSeparators();

			section.inserts.Add(insert);
		}
	}

	/// <summary>
	/// For each action, only the first of unlock, unlockMany and merchant that is set is
	/// substituted. For merchant, a single id takes precedence over the ids array.
	/// </summary>
	private static void ReplaceActions(ScenarioAction[] actions, Replace[] replace)
	{
		foreach (var action in actions)
		{
			if (action.unlock != null)
			{
				action.unlock = ReplaceInsertIfNecessary(replace, action.unlock);
			}
			else if (action.unlockMany != null)
			{
				for (int i = 0; i < action.unlockMany.Length; ++i)
				{
					action.unlockMany[i] = ReplaceInsertIfNecessary(replace, action.unlockMany[i]);
				}
			}
			else if (action.merchant != null)
			{
				if (action.merchant.id != null)
				{
					action.merchant.id = ReplaceInsertIfNecessary(replace, action.merchant.id);
				}
				else if (action.merchant.ids != null)
				{
					for (int i = 0; i < action.merchant.ids.Length; ++i)
					{
						action.merchant.ids[i] = ReplaceInsertIfNecessary(replace, action.merchant.ids[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Compares ids only; every other field is ignored.
	/// </summary>
	public bool Equals(SideObjective other)
	{
		if ((object)other == null)
			return false;

		return id == other.id;
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as SideObjective);
	}

	public static bool operator ==(SideObjective one, SideObjective two)
	{
		// Casting to object avoids recursing into this operator. When either side is null, the
		// result is true only if both are null.
		if ((object)one == null || (object)two == null)
			return object.Equals(one, two);

		return one.Equals(two);
	}

	public static bool operator !=(SideObjective one, SideObjective two)
	{
		return !(one == two);
	}

	public override string ToString()
	{
		return id;
	}


	/***** Structs ****/

	public class Replace
	{
		/// <summary>
		/// Placeholder name. Inserts refer to it as "&lt;name&gt;" or "*&lt;name&gt;", and the
		/// words objective, trade and reward inside it steer tracking.
		/// </summary>
		public string replace;

		public SpecReplace[] withSpec;

		public WithStringPlusNumber withStringPlusNumber;

		public WithMenuTag withMenuTag;

		public WithPaintGroup withPaintGroup;

		public bool addToRewardsToUseNext;

		/// <summary>
		/// Result of the last Generate call; null until Generate first runs, and kept between
		/// calls.
		/// </summary>
		private string replaceStringCache;


		private bool Matches(string match)
		{
			return match == "<{0}>".Insert(replace);
		}

		/// <summary>
		/// Example: replace "fish" with cached "clownfish" turns "&lt;fish&gt;" into "clownfish"
		/// and "*&lt;fish&gt;" into "*clownfish", keeping the star. Any other string yields false
		/// and a null replacement.
		/// </summary>
		public bool TryGetReplaceStringIfMatches(string original, out string replacement)
		{
			string prefix;
			if (original == "<{0}>".Insert(replace))
				prefix = "";
			else if (original == "*<{0}>".Insert(replace))
				prefix = "*";
			else
			{
				replacement = null;
				return false;
			}

			replacement = prefix + replaceStringCache;
			return true;
		}

		/// <summary>
		/// If GenerateReplaceString throws, the assignment never happens and the previous cache
		/// stays in place.
		/// </summary>
		internal void Generate(Model model, Replace[] replaces, SideObjectiveManager sideObjectiveManager, bool ignoreRewardTracker, HashSet<string> generatedReplaceSpecsSoFar)
		{
			replaceStringCache = GenerateReplaceString(model, replaces, sideObjectiveManager, ignoreRewardTracker, generatedReplaceSpecsSoFar);
		}

		/// <summary>
		/// Chooses by the first configured source: spec filters, text plus number, menu tag or
		/// paint group. Falling out of a branch without a result throws.
		/// </summary>
		private string GenerateReplaceString(Model model, Replace[] replaces, SideObjectiveManager sideObjectiveManager, bool ignoreRewardTracker, HashSet<string> generatedReplaceSpecsSoFar)
		{
			if (withSpec != null)
			{
				// Queued reward specs are tried first, in queue order; they only have to pass the
				// filters, not the trackers.
				foreach (var specName in sideObjectiveManager.rewardsToUseNext)
				{
					var spec = Backbone.instance.store.allObjectSpecs[specName];

					if (SpecReplace.IsValid(model, withSpec, spec, generatedReplaceSpecsSoFar))
					{
						generatedReplaceSpecsSoFar.Add(spec.GetCountsAsSpec().GetModifiedId());
						return spec.GetCountsAsSpec().GetModifiedId();
					}
				}

				var randomisedObjSpecs = ListPool<ObjectSpec>.GetList();

				// Candidates come from the hasSpec index of the first filter when that index has
				// an entry, otherwise from all specs.
				if (withSpec != null && withSpec.Length > 0 && withSpec[0].hasSpec != null && Backbone.instance.store.specsByHasSpec.ContainsKey(withSpec[0].hasSpec))
					randomisedObjSpecs.AddRange(Backbone.instance.store.specsByHasSpec[withSpec[0].hasSpec]);
				else
					randomisedObjSpecs.AddRange(Backbone.instance.store.allObjectSpecs.Values);

				// Shuffling with the model's random source makes the first valid candidate a
				// random pick.
				randomisedObjSpecs.Shuffle(model.RandomRange);
				foreach (var spec in randomisedObjSpecs)
				{
					if (!ignoreRewardTracker && replace.Contains("reward") && sideObjectiveManager.rewardTracker.Contains(spec.GetModifiedId()))
						continue;// skip if already tracked, and this is a reward replace.
					if ((replace.Contains("objective") || replace.Contains("trade")) && sideObjectiveManager.objectiveTracker.Contains(spec.GetModifiedId()))
						continue;// skip if already tracked, and this is an objective replace.

					if (Replace.SpecReplace.IsValid(model, withSpec, spec, generatedReplaceSpecsSoFar))
					{
						randomisedObjSpecs.ReturnToListPool();

						// The counts-as id is recorded, so equivalent specs are excluded for later
						// placeholders in the same call.
						generatedReplaceSpecsSoFar.Add(spec.GetCountsAsSpec().GetModifiedId());
						return spec.GetCountsAsSpec().GetModifiedId();
					}
				}

				randomisedObjSpecs.ReturnToListPool();
			}
			else if (withStringPlusNumber != null)
			{
				return withStringPlusNumber.GetReplaceString(model);
			}
			else if (withMenuTag != null)
			{
				var specName = withMenuTag.GetReplaceString(model, sideObjectiveManager, replace);
				if (specName != null)
					return specName;
			}
			else if (withPaintGroup != null)
			{
				var specName = withPaintGroup.GetReplaceString(model, replaces, replace, sideObjectiveManager);
				if (specName != null)
					return specName;
			}

			throw new Exception("Could not find a valid replacement for insert: " + replace);
		}

		internal string GetReplaceString()
		{
			return replaceStringCache;
		}

		public class SpecReplace
		{
			public string hasSpec; //has spec.

			public string notHasSpec; //doesn't have spec.

			public string tag; //has tag.

			public int rankLEqualToCurrentRankPlus;

			public int rankGEqualToCurrentRankPlus;

			public bool rankLEqualToCurrentRank;

			public bool rankGEqualToCurrentRank;

			public int minRarity;

			public int maxRarity;

			public bool notUnlockedOrUnlockable;

			public bool notInAquarium;

			public bool notInAquariumAtPeakNumber;

			public bool inAquarium;

			public bool inAquariumOrMessage;

			public bool unlockedOrUnlockable;

			public bool unlockedOrUnlockableOrInAquarium;

			public bool unlockedOrUnlockableOrInAquariumOrInMessage;

			public bool unlockableNotUnlocked;

			public bool notExcludedNotUnlocked;

			public bool excludedCanBeUnlocked;

			public bool excludedNotUnlocked;

			public bool notExcluded;

			public bool notDislikesConspecificsCongeners;

			public bool notAnimalEater;

			public bool notKreisel;

			public bool notAbyssal;

			public bool notCongenersOnly;

			public bool baby;

			public bool notBaby;

			public bool grower;

			public bool growerNotGrown;

			public bool notGrower;

			public bool breeder;

			public bool hybrid;

			public bool breedingAquascapingAvailable;

			public bool breedLightsAvailable;

			public bool haveQuantityToBreed;

			public bool notBredInAquarium;

			public int minFootprint;

			public int minVolume;

			public int maxVolume;

			public string hostedOn;

			public bool nothingPaintedWithPaintGroup;

			public bool notMultisize;

			public int notColdwaterPreRank;

			public string sandboxObjectiveTag;

			public bool reqObservation;

			public bool notEcologyAnimal;

			public bool notScienceAnimal;


			/// <summary>
			/// A spec passes when it was not picked earlier in this Generate call and every filter
			/// entry accepts it. Specs whose unlockable carries a sandboxObjectiveTag are reserved:
			/// they pass only when some entry names a sandboxObjectiveTag.
			/// </summary>
			public static bool IsValid(Model model, SpecReplace[] withSpec, ObjectSpec spec, HashSet<string> generatedReplaceSpecsSoFar)
			{
				var isValid = true;
				var hasSandboxObjectiveTag = false;
				if (generatedReplaceSpecsSoFar.Contains(spec.GetCountsAsSpec().GetModifiedId()))
					isValid = false;



				for (int i = 0; i < withSpec.Length; ++i)
				{
					if (withSpec[i].sandboxObjectiveTag != null)
						hasSandboxObjectiveTag = true;

					if (!withSpec[i].IsValid(model, spec))
					{
						isValid = false;
						break;
					}
				}

				if (isValid && !hasSandboxObjectiveTag)
				{
					if (spec.unlockable != null && spec.unlockable.sandboxObjectiveTag != null)
						return false;
				}

				return isValid;
			}

			/// <summary>
			/// Only the first criterion set on this entry is checked, in the order below, so
			/// combining criteria takes separate array entries. An entry with nothing set accepts
			/// any spec; zero or false means unset.
			/// </summary>
			public bool IsValid(Model model, ObjectSpec spec)
			{
				if (hasSpec != null)
				{
					return spec.HasSpec(hasSpec);
				}
				else if (minRarity != 0)
				{
					var animal = spec.animal;
					if (animal == null)
						return false;

					return animal.rarity >= minRarity;
				}
				else if (maxRarity != 0)
				{
					var animal = spec.animal;
					if (animal == null)
						return false;

					return animal.rarity <= maxRarity;
				}
				else if (notHasSpec != null)
				{
					return !spec.HasSpec(notHasSpec);
				}
				else if (tag != null)
				{
					return spec.HasTag(tag);
				}
				else if (rankLEqualToCurrentRankPlus != 0)
				{
					// Rank checks compare an unlockable's available level with rankNumber + 1 plus
					// the offset. Example: rankNumber 3 with rankLEqualToCurrentRankPlus 1 accepts
					// levels up to 5. Specs without an unlockable fail.
					return spec.unlockable != null ? spec.unlockable.GetAvailableLevel(model) <= model.playerData.resources.rankNumber + rankLEqualToCurrentRankPlus + 1 : false;
				}
				else if (rankGEqualToCurrentRankPlus != 0)
				{
					return spec.unlockable != null ? spec.unlockable.GetAvailableLevel(model) >= model.playerData.resources.rankNumber + rankGEqualToCurrentRankPlus + 1 : false;
				}
				else if (rankLEqualToCurrentRank)
				{
					return spec.unlockable != null ? spec.unlockable.GetAvailableLevel(model) <= model.playerData.resources.rankNumber + 1 : false;
				}
				else if (rankGEqualToCurrentRank)
				{
					return spec.unlockable != null ? spec.unlockable.GetAvailableLevel(model) >= model.playerData.resources.rankNumber + 1 : false;
				}
				else if (notUnlockedOrUnlockable)
				{
					return model.playerData.unlockableManager.IsNotUnlockedOrUnlockable(spec);
				}
				else if (notInAquarium)
				{
					// Counts use the counts-as id, so a spec that counts as another is judged by
					// the other's presence.
					model.objectsInGameWorldCounts.TryGetValue(spec.GetCountsAsSpec().GetModifiedId(), out int ownedWorld);

					return ownedWorld == 0;
				}
				else if (notInAquariumAtPeakNumber)
				{
					var animal = spec.animal;
					if (animal == null)
						return false;

					var pss = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (pss == null)
						return false;

					// The peak number is the shoal minimum (plusPrestige.min, else req) or the
					// breeding group minimum, whichever is larger; the spec passes while fewer are
					// held. Example: req 6 passes with 5 or fewer held.
					int quantity = 1;
					if (pss.shoaler != null)
					{
						if (pss.shoaler.plusPrestige != null)
							quantity = pss.shoaler.plusPrestige.min;
						else
							quantity = pss.shoaler.req;
					}
					if (pss.breeder != null && pss.breeder.group != null)
						quantity = Mathf.Max(quantity, pss.breeder.group.min);

					return model.CountObjectsBySpecId(spec.GetCountsAsSpec().GetModifiedId()) < quantity;
				}
				else if (inAquarium)
				{
					model.objectsInGameWorldCounts.TryGetValue(spec.GetCountsAsSpec().GetModifiedId(), out int ownedWorld);

					return ownedWorld > 0;
				}
				else if (inAquariumOrMessage)
				{
					return model.CountObjectsBySpecId(spec.GetCountsAsSpec().GetModifiedId()) > 0;
				}
				else if (unlockedOrUnlockable)
				{
					return model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec);
				}
				else if (unlockedOrUnlockableOrInAquarium)
				{
					model.objectsInGameWorldCounts.TryGetValue(spec.GetCountsAsSpec().GetModifiedId(), out int ownedWorld);

					return ownedWorld > 0 || model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec);
				}
				else if (unlockedOrUnlockableOrInAquariumOrInMessage)
				{
					if (model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec))
						return true;

					return model.CountObjectsBySpecId(spec.GetCountsAsSpec().GetModifiedId()) > 0;
				}
				else if (unlockableNotUnlocked) //has to be purchaseable today but have not yet been purchased today.
				{
					return model.playerData.unlockableManager.IsUnlockableNotUnlocked(spec);
				}
				else if (notExcludedNotUnlocked) //has to not be excluded in current difficulty, but not yet unlocked
				{
					return model.playerData.unlockableManager.IsNotExcluded(spec) && !model.playerData.unlockableManager.IsUnlocked(spec);
				}
				else if (excludedNotUnlocked) //has to have nothing to do with evolution, but not yet unlocked
					return model.playerData.unlockableManager.IsExcludedAndNotUnlocked(spec);
				else if (excludedCanBeUnlocked)
					return model.playerData.unlockableManager.IsExcludedCanBeUnlocked(spec);
				else if (notExcluded) //has nothing to do with evolution.
					return model.playerData.unlockableManager.IsNotExcluded(spec);
				else if (notDislikesConspecificsCongeners)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.dislikesCongeners == null && animalStatsEvent.dislikesConspecifics == null;
				}
				else if (notAnimalEater)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.eater == null || animalStatsEvent.eater.fishEater == null;
				}
				else if (notKreisel)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.needsKreisel == null;
				}
				else if (notAbyssal)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.needsAbyssal == null;
				}
				else if (notCongenersOnly)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.congenersOnly == null;
				}
				else if (baby)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.baby != null;
				}
				else if (reqObservation)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.reqObservation != null;
				}
				else if (notEcologyAnimal)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.ecology == null;
				}
				else if (notScienceAnimal)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.science == null;
				}
				else if (notBaby)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.baby == null;
				}
				else if (breeder)
				{
					// Every breeding criterion fails outright when breeding is not present.
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.breeder != null;
				}
				else if (hybrid)
				{
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					return animalStatsEvent.hybridiser != null;
				}
				else if (breedingAquascapingAvailable)
				{
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent != null && animalStatsEvent.breeder != null)
					{
						// Breeders without a find location need nothing more. Otherwise some
						// aquascaping spec must provide that location type and be unlocked or
						// already placed.
						if (animalStatsEvent.breeder.findLocation == null)
							return true;

						var aquascapingType = animalStatsEvent.breeder.findLocation.type;
						var typeData = InfoBubbleComponents.Type.aquascapingDataSets.Where(d => d.type == aquascapingType).FirstOrDefault();

						var theFindLocation = Backbone.instance.store.allObjectSpecs.Values.Where(otherSpec =>
						{
							var otherSpecAquascaping = otherSpec.aquascaping;
							if (otherSpecAquascaping == null)
								return false;

							var otherAnimalStats = otherSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
							if (otherAnimalStats == null)
								return false;

							return typeData.GetHowMany(otherAnimalStats, null, true) > 0 && (model.playerData.unlockableManager.IsUnlocked(otherSpec) || model.objects.Where(obj => obj.specId == otherSpec.id).FirstOrDefault() != null);
						}).FirstOrDefault();

						return theFindLocation != null;
					}

					return true;
				}
				else if (breedLightsAvailable)
				{
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent != null && animalStatsEvent.breeder != null)
					{
						// Likewise for light: some unlocked-or-unlockable spec must offer at least
						// the required light.
						if (animalStatsEvent.breeder.light == null)
							return true;

						var requiredLight = animalStatsEvent.breeder.light.value;
						var theLight = Backbone.instance.store.allObjectSpecs.Values.Where(otherSpec =>
						{
							var otherSpecChemistry = otherSpec.chemistry;
							return otherSpecChemistry != null && otherSpecChemistry.light >= requiredLight && model.playerData.unlockableManager.IsUnlockedOrUnlockable(otherSpec);
						}).FirstOrDefault();

						return theLight != null;
					}

					return true;
				}
				else if (haveQuantityToBreed)
				{
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					// Specs the player can buy pass. Others need enough held to breed: at least 2,
					// raised by the group minimum or the group spawner requirement.
					if (model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec))
						return true;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent != null && animalStatsEvent.breeder != null)
					{
						var quantity = 2;

						var group = animalStatsEvent.breeder.group;
						if (group != null)
							quantity = Mathf.Max(quantity, group.min);

						var groupSpawner = animalStatsEvent.breeder.groupSpawner;
						if (groupSpawner != null)
							quantity = Mathf.Max(quantity, groupSpawner.req);

						return model.CountObjectsBySpecId(spec.GetCountsAsSpec().GetModifiedId()) >= quantity;
					}

					return true;
				}
				else if (notBredInAquarium)
				{
					if (!model.IsBreedingPresent() || model.playerData.breedingManager == null)
						return false;

					// Fails when an auto-breeding parent entry for this spec has a nonzero
					// parentA.
					return model.playerData.autoBreedingManager.parents.Where(pd => pd.autoSpec == spec.id && pd.parentA != 0).FirstOrDefault() == null;
				}
				else if (grower)
				{
					if (spec.animal == null)
						return false;

					// Growers have more than one stage; notGrower below needs exactly one.
					if (spec.animal.stages == null || spec.animal.stages.Count <= 1)
						return false;

					return true;
				}
				else if (growerNotGrown)
				{
					if (spec.animal == null)
						return false;

					if (spec.animal.stages == null || spec.animal.stages.Count <= 1)
						return false;

					// Passes while no placed object of this spec is fully grown.
					return model.objects.Where(o => o.specId == spec.id && o.animal.IsFullyGrown()).FirstOrDefault() == null;
				}
				else if (notGrower)
				{
					if (spec.animal == null)
						return false;

					if (spec.animal.stages == null || spec.animal.stages.Count != 1)
						return false;

					return true;
				}
				else if (minFootprint != 0)
				{
					// Footprint counts the 'x' and '.' cells in the immobile map.
					return spec.immobile != null ? spec.map.Count('x') + spec.map.Count('.') >= minFootprint : false;
				}
				else if (minVolume != 0)
				{
					return spec.tank != null ? spec.Get<int>(EventsSpec.GetMaxVolume) >= minVolume : false;
				}
				else if (maxVolume != 0)
				{
					return spec.tank != null ? spec.Get<int>(EventsSpec.GetMaxVolume) <= maxVolume : false;
				}
				else if (hostedOn != null)
				{
					return spec.hosting != null && spec.hosting.hostedOn.Contains(hostedOn);
				}
				else if (nothingPaintedWithPaintGroup)
				{
					if (spec.paint == null)
						return false;

					var paintGroup = spec.paint.paintGroup;
					// Passes when no placed paintable object uses a theme from this spec's paint
					// group.
					return model.objects.Where(obj => obj.paintable != null && obj.paintable.theme != null && Backbone.instance.store.paintGroupByTheme[obj.paintable.theme] == paintGroup).FirstOrDefault() == null;
				}
				else if (notMultisize)
				{
					return spec.multisize == null;
				}
				else if (notColdwaterPreRank != 0)
				{
					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent == null)
						return false;

					// Coldwater animals are allowed from rankNumber notColdwaterPreRank - 1, so a
					// value of 5 allows them from rankNumber 4.
					return animalStatsEvent.isColdwater == null || model.playerData.resources.rankNumber >= notColdwaterPreRank - 1;
				}
				else if (sandboxObjectiveTag != null)
				{
					// Matches the reserved tag that the static IsValid checks.
					return spec.unlockable != null && spec.unlockable.sandboxObjectiveTag == sandboxObjectiveTag;
				}

				return true;
			}
		}


		public class WithStringPlusNumber
		{
			public string text;

			public int addNumberMin;

			public int addNumberMax;


			/// <summary>
			/// Appends the number from model.RandomRange(addNumberMin, addNumberMax + 1) to text;
			/// "tank" with a draw of 3 gives "tank3".
			/// </summary>
			internal string GetReplaceString(Model model)
			{
				return text + model.RandomRange(addNumberMin, addNumberMax + 1);
			}
		}


		public class WithMenuTag
		{
			public string withMenuButton;

			public int specsWithMenuTagAtLeast;

			public int specsWithMenuTagUnlockedOrUnlockableAtLeast;

			public int specsWithMenuTagCurrentlyInAquariumLEqualTo;

			public int specsWithMenuTagUnlockedOrUnlockableAtLeastMoreThanCurrent;

			/// <summary>
			/// Static scratch collections shared by all WithMenuTag instances, reused and cleared
			/// on every call.
			/// </summary>
			private static AutoPrimitiveDictionary<string, int> totalSpecsWithTag;

			private static List<string> randomisedList;


			/// <summary>
			/// Counts the specs per menu tag under withMenuButton, then tries the tags in random
			/// order. Returns the first tag that passes every enabled threshold, or null. Objective
			/// and trade placeholders skip tags already in the objective tracker.
			/// </summary>
			internal string GetReplaceString(Model model, SideObjectiveManager sideObjectiveManager, string replace)
			{
				if (totalSpecsWithTag == null)
				{
					totalSpecsWithTag = new AutoPrimitiveDictionary<string, int>();
					randomisedList = new List<string>();
				}
				else
				{
					totalSpecsWithTag.Clear();
					randomisedList.Clear();
				}

				foreach (var spec in Backbone.instance.store.specsByMenuButton[this.withMenuButton])
				{
					totalSpecsWithTag[spec.menuTag]++;
				}

				randomisedList.AddRange(totalSpecsWithTag.Keys);
				randomisedList.Shuffle(model.RandomRange);

				foreach (var specMenuTag in randomisedList)
				{
					if ((replace.Contains("objective") || replace.Contains("trade")) && sideObjectiveManager.objectiveTracker.Contains(specMenuTag))
						continue;

					var specTotalOfTags = totalSpecsWithTag[specMenuTag];
					// A threshold of 0 leaves that check disabled.
					if (specTotalOfTags >= specsWithMenuTagAtLeast)
					{
						if (specsWithMenuTagCurrentlyInAquariumLEqualTo > 0)
						{
							var specTotalCurrentlyInAquariumOfTags = 0;
							foreach (var spec in Backbone.instance.store.specsByMenuTag[specMenuTag].Where(spec => model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] > 0))
							{
								specTotalCurrentlyInAquariumOfTags++;
							}

							// Rejects the tag when more of its specs are already in the aquarium
							// than allowed.
							if (specTotalCurrentlyInAquariumOfTags > specsWithMenuTagCurrentlyInAquariumLEqualTo)
								continue;
						}

						if (specsWithMenuTagUnlockedOrUnlockableAtLeast > 0)
						{
							var specTotalUnlockedOrUnlockableOfTags = 0;
							foreach (var spec in Backbone.instance.store.specsByMenuTag[specMenuTag].Where(spec => model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec)))
							{
								specTotalUnlockedOrUnlockableOfTags++;
							}

							if (specTotalUnlockedOrUnlockableOfTags < specsWithMenuTagUnlockedOrUnlockableAtLeast)
								continue;
						}

						if (specsWithMenuTagUnlockedOrUnlockableAtLeastMoreThanCurrent > 0)
						{
							var specTotalCurrentlyInAquariumOfTags = 0;
							foreach (var spec in Backbone.instance.store.specsByMenuTag[specMenuTag].Where(spec => model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] > 0))
							{
								specTotalCurrentlyInAquariumOfTags++;
							}

							var specTotalUnlockedOrUnlockableOfTags = 0;
							foreach (var spec in Backbone.instance.store.specsByMenuTag[specMenuTag].Where(spec => model.playerData.unlockableManager.IsUnlockedOrUnlockable(spec)))
							{
								specTotalUnlockedOrUnlockableOfTags++;
							}

							// Needs enough unlocked-or-unlockable specs beyond those present. With
							// 3 in the aquarium and a setting of 2, at least 5 are required.
							if (specTotalUnlockedOrUnlockableOfTags < specsWithMenuTagUnlockedOrUnlockableAtLeastMoreThanCurrent + specTotalCurrentlyInAquariumOfTags)
								continue;
						}

						return specMenuTag;
					}
				}

				return null;
			}
		}


		public class WithPaintGroup
		{
			public string spec;


			/// <summary>
			/// Resolves spec through the first matching placeholder and returns that spec's paint
			/// group. Caches fill in array order, so a placeholder used here should be listed
			/// before this one. Throws for objective placeholders whose paint group is already
			/// tracked.
			/// </summary>
			internal string GetReplaceString(Model model, Replace[] replace, string thisReplace, SideObjectiveManager sideObjectiveManager)
			{
				var adjustedSpec = this.spec;
				if (replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];

				if (thisReplace.Contains("objective") && sideObjectiveManager.objectiveTracker.Contains(objSpec.paint.paintGroup))
					throw new Exception(objSpec.paint.paintGroup + " paint group has already been offered as an objective before.");

				return objSpec.paint.paintGroup;
			}
		}
	}


	/// <summary>
	/// Picks one reward kind and writes it into the section, the message inserts, and either the
	/// completion list or the trade.
	/// </summary>
	public class RewardGen
	{
		public Money money;

		public BasePrestige basePrestige;

		public Points points;

		public Objects objects;

		public Unlock unlock;


		/// <summary>
		/// Options are numbered 0 for money, 1 for base prestige, then the points, objects and
		/// unlock chain. When money cannot be offered (absent or unlimited money), the counter
		/// starts at 1, which skips money. Example: with money, basePrestige and points all set, a
		/// draw of 0 pays money, 1 base prestige, and 2 falls to points. Objects and unlock are
		/// reached only when points are absent or disabled.
		/// </summary>
		internal void Generate(Model model, ScenarioSection section, MessageData message, Replace[] replace, int reward, List<ScenarioAction> doOnComplete)
		{
			var moneyBasePrestigeOrPointsOption = 0;

			var possibleAltOptionNumber = 0;

			if (money != null && model.scenarioSetup.unlimitedMoney == 0) //don't offer money if unlimited money + let's use base prestige as an alternative since it can round nicely
				++possibleAltOptionNumber;
			else
				++moneyBasePrestigeOrPointsOption;

			if (basePrestige != null)
				++possibleAltOptionNumber;

			if (points != null && points.IsNotDisabled(model))
				++possibleAltOptionNumber;

			moneyBasePrestigeOrPointsOption += model.RandomRange(0, possibleAltOptionNumber);

			if (money != null && model.scenarioSetup.unlimitedMoney == 0 && moneyBasePrestigeOrPointsOption == 0)
			{
				money.Generate(section, message, reward, doOnComplete);
			}
			else if (basePrestige != null && moneyBasePrestigeOrPointsOption == 1)
			{
				basePrestige.Generate(section, message, reward, doOnComplete);
			}
			else if (points != null && points.IsNotDisabled(model))
			{
				points.Generate(model, section, message, reward, doOnComplete);
			}
			else if (objects != null)
			{
				objects.Generate(model, section, message, replace, reward, doOnComplete);
			}
			else if (unlock != null)
			{
				unlock.Generate(model, section, message, replace, doOnComplete);
			}
			else
				throw new Exception("No valid reward for objective.");

		}

		public class Money
		{
			internal void Generate(ScenarioSection section, MessageData message, int reward, List<ScenarioAction> doOnComplete)
			{
				// Money rewards are scaled by the money modifier and rounded to a step of 100.
				var updatedReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyRewardModifier, 100);

				if (section != null)
				{
					section.reward = new Reward()
					{
						money = updatedReward
					};
				}

				// Only inserts exactly equal to "<rewardNumber>" are filled, with thousand
				// separators.
				if (message.inserts != null)
				{
					for (int i = 0; i < message.inserts.Count; ++i)
					{
						if (message.inserts[i] == "<rewardNumber>")
						{
							message.inserts[i] = updatedReward.AddThousandSeparators();
						}
					}
				}

				// Section rewards pay on completion; message-only rewards pay when the trade
				// completes. A message with neither gets only the insert text.
				if (doOnComplete != null)
				{
					doOnComplete.Add(new ScenarioAction()
					{
						money = updatedReward
					});
				}
				else if (message.trade != null)
				{
					if (message.trade.doOnComplete == null)
					{
						message.trade.doOnComplete = new ScenarioAction[]
						{
							new ScenarioAction()
							{
								money = updatedReward
							}
						};
					}
					else
						message.trade.doOnComplete = message.trade.doOnComplete.AddToArray(new ScenarioAction()
						{
							money = updatedReward
						});
				}
			}
		}


		public class BasePrestige
		{
			internal void Generate(ScenarioSection section, MessageData message, int reward, List<ScenarioAction> doOnComplete)
			{
				// Base prestige uses its own modifier and a step of 5, and is written without
				// separators.
				var updatedReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, 5);

				if (section != null)
				{
					section.reward = new Reward()
					{
						basePrestige = updatedReward
					};
				}

				if (message.inserts != null)
				{
					for (int i = 0; i < message.inserts.Count; ++i)
					{
						if (message.inserts[i] == "<rewardNumber>")
						{
							message.inserts[i] = updatedReward.ToString();
						}
					}
				}

				if (doOnComplete != null)
				{
					doOnComplete.Add(new ScenarioAction()
					{
						basePrestige = updatedReward
					});
				}
				else if (message.trade != null)
				{
					if (message.trade.doOnComplete == null)
					{
						message.trade.doOnComplete = new ScenarioAction[]
						{
							new ScenarioAction()
							{
								basePrestige = updatedReward
							}
						};
					}
					else
						message.trade.doOnComplete = message.trade.doOnComplete.AddToArray(new ScenarioAction()
						{
							basePrestige = updatedReward
						});
				}
			}
		}


		public class Points
		{
			public bool ecology;

			public bool science;


			/// <summary>
			/// Uses ecology when it is the only enabled type, or on a coin flip when both are;
			/// otherwise uses science.
			/// </summary>
			internal void Generate(Model model, ScenarioSection section, MessageData message, int reward, List<ScenarioAction> doOnComplete)
			{
				ScenarioAction scenarioAction;
				int updatedReward;

				if ((IsEcology(model) && !IsScience(model)) || //must be ecology.
					(IsEcology(model) && model.RandomRange(0, 2) == 0)) //ecology after science.	
				{
					// The amount is the unlock cost at level max(2, rankNumber + 1), scaled by the
					// points modifier and rounded to a step of 100, so rankNumber 0 still prices
					// at level 2.
					var rewardValue = model.gameParameters.GetUnlockCost(Mathf.Max(2, model.playerData.resources.rankNumber + 1), PointType.Ecology);
					var updatedRewardValue = Utility.RoundToNearest(rewardValue * Parameters.values.sandboxSideObjectivePointsRewardModifier, 100);

					if (section != null)
					{
						section.reward = new Reward()
						{
							ecology = updatedRewardValue
						};
					}

					updatedReward = updatedRewardValue;
					scenarioAction = new ScenarioAction()
					{
						ecology = updatedRewardValue
					};
				}
				else
				{
					var rewardValue = model.gameParameters.GetUnlockCost(Mathf.Max(2, model.playerData.resources.rankNumber + 1), PointType.Science);
					var updatedRewardValue = Utility.RoundToNearest(rewardValue * Parameters.values.sandboxSideObjectivePointsRewardModifier, 100);

					if (section != null)
					{
						section.reward = new Reward()
						{
							science = updatedRewardValue
						};
					}

					updatedReward = updatedRewardValue;
					scenarioAction = new ScenarioAction()
					{
						science = updatedRewardValue
					};
				}

				if (message.inserts != null)
				{
					for (int i = 0; i < message.inserts.Count; ++i)
					{
						if (message.inserts[i] == "<rewardNumber>")
						{
							message.inserts[i] = updatedReward.ToString();
						}
					}
				}

				if (doOnComplete != null)
					doOnComplete.Add(scenarioAction);
				else if (message.trade != null)
				{
					if (message.trade.doOnComplete == null)
					{
						message.trade.doOnComplete = new ScenarioAction[]
						{
							scenarioAction
						};
					}
					else
						message.trade.doOnComplete = message.trade.doOnComplete.AddToArray(scenarioAction);
				}
			}

			/// <summary>
			/// Points count as available when at least one of the two types is.
			/// </summary>
			internal bool IsNotDisabled(Model m)
			{
				return IsEcology(m) || IsScience(m);
			}

			private bool IsEcology(Model m)
			{
				// Ecology needs fishAvailability below 2 and the ecology flag.
				return m.scenarioSetup.fishAvailability < 2 && ecology;
			}

			private bool IsScience(Model m)
			{
				// Science needs equipmentAvailability below 1, the science flag and a rankNumber
				// of at least 2.
				return m.scenarioSetup.equipmentAvailability < 1 && science && m.playerData.resources.rankNumber >= 2;
			}
		}

		public class Objects
		{
			public string spec;

			public string rewardMessageId = "standard_objects_reward_message";

			public Number number;


			/// <summary>
			/// Resolves spec through the first matching placeholder and throws if no object spec
			/// has that id. The reward is scaled by the money modifier before Number turns it into
			/// a count.
			/// </summary>
			internal void Generate(Model model, ScenarioSection section, MessageData message, Replace[] replace, int reward, List<ScenarioAction> doOnComplete)
			{
				var adjustedSpec = this.spec;
				if (replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				if (!Backbone.instance.store.allObjectSpecs.TryGetValue(adjustedSpec, out ObjectSpec rewardSpec))
					throw new Exception("adjustedSpec {0} not recognised.".Insert(adjustedSpec));

				var sSpec = SS.Get(rewardSpec.GetModifiedId());

				reward = (int)(reward * Parameters.values.sandboxSideObjectiveMoneyRewardModifier);

				int number;
				if (this.number != null)
					number = this.number.GetNumber(model, rewardSpec, reward);
				else
					number = 1;


				if (message.inserts != null)
				{
					for (int i = 0; i < message.inserts.Count; ++i)
					{
						if (message.inserts[i] == "<rewardNumber>")
						{
							message.inserts[i] = number.ToString();
						}
					}
				}

				if (section != null)
				{
					section.reward = new Reward()
					{
						objects = new Reward.Objects()
						{
							spec = rewardSpec.GetModifiedId(),
							number = number
						}
					};
				}

				// One entry per object, using the raw spec id rather than the modified id.
				var createEnclosedObjects = new List<string>();
				for (int i = 0; i < number; ++i)
				{
					createEnclosedObjects.Add(rewardSpec.id);
				}

				// With a section, completion sends a separate reward message carrying the objects,
				// with the SS.Get lookups of the title and modified id, the count and a starred
				// modified id as inserts. Without a section, the objects ride on the offer message
				// itself. section is non-null here because doOnComplete exists only alongside a
				// section.
				if (doOnComplete != null)
				{
					doOnComplete.Add(new ScenarioAction()
					{
						message = new MessageData()
						{
							id = rewardMessageId,
							enclosedCreateOne = createEnclosedObjects,
							inserts = new List<string> { SS.Get(section.titleId), number.ToString(), sSpec, "*" + rewardSpec.GetModifiedId() },
							forcePause = true
						}
					});
				}
				else
					message.enclosedCreateOne = createEnclosedObjects;
			}

			public class Number
			{
				public int sqrtSizeEquivalentValue;

				public bool random;

				public int min = 1;
				public int max = 10;


				/// <summary>
				/// The base count comes from size (sqrtSizeEquivalentValue over the square root of
				/// the max size or food amount), a random draw between min and max, or reward
				/// divided by the spec's cost. Example: value 20 and size 16 give 20 / 4 = 5;
				/// reward 3000 at cost 400 gives 7 by integer division. Animal traits then adjust
				/// the bounds before clamping.
				/// </summary>
				public int GetNumber(Model m, ObjectSpec spec, int reward)
				{
					int number;

					if (sqrtSizeEquivalentValue != 0 && spec.animal != null)
					{
						number = Mathf.RoundToInt(sqrtSizeEquivalentValue / Mathf.Pow(spec.animal.GetMaxSizeOrFoodAmount(), 0.5f));
					}
					else if (random)
					{
						number = m.RandomRange(min, max);
					}
					else
					{
						number = reward / m.costData.GetCost(spec, null);
					}

					var updatedMin = this.min;
					var updatedMax = this.max;

					AnimalStats animalStatsEvent = spec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent != null)
					{
						// Animals that dislike their own kind or congeners get half the count and
						// half the max, with max never below 1.
						if (animalStatsEvent.dislikesConspecifics != null || animalStatsEvent.dislikesCongeners != null)
						{
							updatedMax = Mathf.Max(updatedMax / 2, 1);
							number /= 2;
						}

						if (animalStatsEvent.shoaler != null)
						{
							// Shoalers allowed singly or in pairs keep 1 or 2 as is and skip the
							// clamp. Otherwise min becomes the shoal requirement and max grows to
							// at least that. Example: req 6, count 3, max 10 give 6.
							if (animalStatsEvent.shoaler.or1 && number == 1)
								return number;

							if (animalStatsEvent.shoaler.or2 && number == 2)
								return number;

							updatedMin = animalStatsEvent.shoaler.req;
							updatedMax = Mathf.Max(updatedMax, updatedMin);
						}

						// Breeders raise min to what breeding needs: 2 for mate finders, otherwise
						// the group spawner requirement or the group minimum.
						if (animalStatsEvent.breeder != null)
						{
							if (animalStatsEvent.breeder.findMate != null)
								updatedMin = Mathf.Max(2, updatedMin);
							else if (animalStatsEvent.breeder.groupSpawner != null)
								updatedMin = Mathf.Max(animalStatsEvent.breeder.groupSpawner.req, updatedMin);
							else if (animalStatsEvent.breeder.group != null)
								updatedMin = Mathf.Max(animalStatsEvent.breeder.group.min, updatedMin);
						}
					}

					// A count of 0 from integer division is lifted to min here.
					return Mathf.Clamp(number, updatedMin, updatedMax);
				}
			}
		}

		public class Unlock
		{
			public string spec;

			public string rewardMessageId = "standard_unlock_reward_message";


			/// <summary>
			/// Works like Objects but grants an unlock of the modified id. With a section,
			/// completion first shows the reward message, then unlocks; for a trade, only the
			/// unlock action is appended.
			/// </summary>
			internal void Generate(Model model, ScenarioSection section, MessageData message, Replace[] replace, List<ScenarioAction> doOnComplete)
			{
				var adjustedSpec = this.spec;
				if (replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var rewardSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];
				var sSpec = SS.Get(rewardSpec.GetModifiedId());

				if (section != null)
				{
					section.reward = new Reward()
					{
						unlock = rewardSpec.GetModifiedId()
					};
				}

				var scenarioAction = new ScenarioAction()
				{
					unlock = rewardSpec.GetModifiedId()
				};

				if (doOnComplete != null)
				{
					doOnComplete.Add(new ScenarioAction()
					{
						message = new MessageData()
						{
							id = rewardMessageId,
							inserts = new List<string> { SS.Get(section.titleId), sSpec, "*" + rewardSpec.GetModifiedId() },
							forcePause = true
						}
					});

					doOnComplete.Add(scenarioAction);
				}
				else if (message.trade != null)
				{
					if (message.trade.doOnComplete == null)
					{
						message.trade.doOnComplete = new ScenarioAction[]
						{
							scenarioAction
						};
					}
					else
						message.trade.doOnComplete = message.trade.doOnComplete.AddToArray(scenarioAction);
				}
			}
		}
	}


	public class Override
	{
		public ExistQuantity existQuantity;

		public ObjectiveAnimalQuantity objectiveAnimalQuantity;

		public TankWithValue tankWithValue;

		public TankPointValue tankPointValue;

		public CombinedPointValue combinedPointValue;

		public MessageButtonCost messageButtonCost;

		public TotalPrestigeFromSource totalPrestigeFromSource;

		public HavePrestigeFromSource havePrestigeFromSource;

		public AddBreedingAquascaping addBreedingAquascaping;

		public RandomiseHybrid randomiseHybrid;


		/// <summary>
		/// Only the first non-null kind on an Override runs, so several adjustments need separate
		/// Override entries. Kinds that walk generatedSection.objectives need a section to exist.
		/// </summary>
		public void Do(Model model, ScenarioSection generatedSection, MessageData message, Replace[] replace, int rewardValue)
		{
			if (existQuantity != null)
			{
				existQuantity.Do(model, generatedSection);
			}
			else if (objectiveAnimalQuantity != null)
			{
				objectiveAnimalQuantity.Do(model, generatedSection, message, replace);
			}
			else if (tankWithValue != null)
			{
				tankWithValue.Do(model, generatedSection);
			}
			else if (tankPointValue != null)
			{
				tankPointValue.Do(model, generatedSection);
			}
			else if (combinedPointValue != null)
			{
				combinedPointValue.Do(model, generatedSection);
			}
			else if (messageButtonCost != null)
			{
				messageButtonCost.Do(model, message, rewardValue, replace);
			}
			else if (totalPrestigeFromSource != null)
			{
				totalPrestigeFromSource.Do(model, generatedSection, replace);
			}
			else if (havePrestigeFromSource != null)
			{
				havePrestigeFromSource.Do(model, generatedSection, replace);
			}
			else if (addBreedingAquascaping != null)
			{
				addBreedingAquascaping.Do(model, message, replace);
			}
			else if (randomiseHybrid != null)
			{
				randomiseHybrid.Do(model, generatedSection, message, replace);
			}
		}

		public class ExistQuantity
		{
			public int currentQuantityPlus;

			public float currentQuantityMultipliedBy;

			public int roundToNearest;

			public int multiplyByRank;

			public int rankModifier;

			public int max;


			/// <summary>
			/// The current amount is read once, from the first exist condition, and reused for all
			/// of them. Each exist quantity becomes RoundToNearest(current × multiplier + plus,
			/// step), with a 0 multiplier or step counting as 1. It is then raised to the rank
			/// figure if that is larger, and is 0 when neither part is configured. Example: current
			/// 4, ×1.5, +2 gives RoundToNearest(8, 5); multiplyByRank 3 at rankNumber 2 gives a
			/// rank figure of 9 before rounding.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection)
			{
				var initialQty = -1;
				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.exist != null)
							{
								if (initialQty == -1)
								{
									initialQty = condition.exist.GetHowMany(model);
								}
								int updatedQuantity = 0;
								if (currentQuantityPlus != 0 || currentQuantityMultipliedBy != 0)
								{
									updatedQuantity = Utility.RoundToNearest(initialQty * (currentQuantityMultipliedBy == 0 ? 1 : currentQuantityMultipliedBy) + currentQuantityPlus, roundToNearest == 0 ? 1 : roundToNearest);
								}
								if (multiplyByRank != 0)
								{
									updatedQuantity = Mathf.Max(updatedQuantity, Utility.RoundToNearest(Mathf.FloorToInt((multiplyByRank * (model.playerData.resources.rankNumber + rankModifier + 1))), roundToNearest == 0 ? 1 : roundToNearest));
								}

								condition.exist.quantity = updatedQuantity;
							}
						}
					}
				}
			}
		}

		public class ObjectiveAnimalQuantity
		{
			public string spec;

			public string tag;

			public string menuTag;

			public int sqrtSizeEquivalentValue;

			public bool addToEnclosed;

			public float multiplyByRank;

			public int rankModifier;

			public int min = 1;
			public int max = 100;

			public bool notMoreThanInAquarium;


			/// <summary>
			/// Computes one quantity and writes it into every tank host entry that matches the
			/// resolved spec, the tag or the menu tag. With addToEnclosed, the message's enclosed
			/// objects are replaced by that many copies of the spec.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection, MessageData message, Replace[] replace)
			{
				var adjustedSpec = this.spec;
				if (this.spec != null && replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var updatedQuantity = GetQuantity(model, adjustedSpec);

				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.tank != null)
							{
								if (condition.tank.hostsMany != null)
								{
									foreach (var host in condition.tank.hostsMany)
									{
										if ((host.id != null && host.id == adjustedSpec) || (host.tag != null && host.tag == this.tag) || (host.menuTag != null && host.menuTag == this.menuTag))
											host.quantity = updatedQuantity;
									}
								}
							}
						}
					}
				}

				if (addToEnclosed)
				{
					message.enclosedCreateOne = new List<string>();
					for (int i = 0; i < updatedQuantity; ++i)
					{
						message.enclosedCreateOne.Add(adjustedSpec);
					}
				}
			}

			/// <summary>
			/// Starts at 1, or at the size-based figure when sqrtSizeEquivalentValue is set, then
			/// scales by rank as floor(quantity × multiplyByRank × (rankNumber + rankModifier +
			/// 1)). Only a result of 0 without rank scaling draws randomly between min and max.
			/// Example: multiplyByRank 0.5 at rankNumber 3 gives floor(2.0) = 2.
			/// </summary>
			private int GetQuantity(Model model, string adjustedSpec)
			{
				int quantity = 1;

				var updatedMin = this.min;
				var updatedMax = this.max;

				ObjectSpec objSpec = null;
				if (adjustedSpec != null)
				{
					objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];
					if (sqrtSizeEquivalentValue != 0)
					{
						quantity = Mathf.RoundToInt(sqrtSizeEquivalentValue / Mathf.Pow(objSpec.animal.GetMaxSizeOrFoodAmount(), 0.5f));
					}
				}

				if (multiplyByRank != 0f)
				{
					quantity = Mathf.FloorToInt(quantity * multiplyByRank * (model.playerData.resources.rankNumber + rankModifier + 1));
				}
				else if (quantity == 0)
				{
					quantity = model.RandomRange(this.min, this.max);
				}

				if (objSpec != null)
				{
					AnimalStats animalStatsEvent = objSpec.Get<AnimalStats>(Events.GetAnimalStats);
					if (animalStatsEvent != null)
					{
						// Antisocial or territorial animals are capped at one.
						if (animalStatsEvent.dislikesCongeners != null || animalStatsEvent.dislikesConspecifics != null || animalStatsEvent.territorial != null)
						{
							updatedMax = 1;
						}

						if (animalStatsEvent.shoaler != null)
						{
							if (animalStatsEvent.shoaler.or1 && quantity == 1)
								return quantity;

							if (animalStatsEvent.shoaler.or2 && quantity == 2)
								return quantity;

							updatedMin = animalStatsEvent.shoaler.req;
							updatedMax = Mathf.Max(updatedMax, updatedMin);
						}
					}
				}

				// When the animal can't be unlocked, max is limited to how many the player holds,
				// but never below 1.
				if (notMoreThanInAquarium && !model.playerData.unlockableManager.IsUnlockedOrUnlockable(objSpec))
				{
					var inAquariumQty = model.CountObjectsBySpecId(objSpec.GetCountsAsSpec().GetModifiedId());

					updatedMax = Mathf.Min(updatedMax, inAquariumQty);
					updatedMax = Mathf.Max(updatedMax, 1);
				}

				return Mathf.Clamp(quantity, updatedMin, updatedMax);
			}
		}

		public class TankWithValue
		{
			public int multiplyByRank;

			public int rankModifier;

			public int min;


			/// <summary>
			/// Sets every point value of tank conditions to max(min, multiplyByRank × (rankNumber +
			/// 1 + rankModifier)); 50 at rankNumber 2 gives 150. With multiplyByRank 0 nothing
			/// changes.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection)
			{
				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.tank != null && condition.tank.pointValues != null)
							{
								foreach (var pointValues in condition.tank.pointValues)
								{
									if (multiplyByRank != 0)
									{
										pointValues.value = Mathf.Max(min, multiplyByRank * (model.playerData.resources.rankNumber + 1 + rankModifier));
									}
								}
							}
						}
					}
				}
			}
		}

		public class TankPointValue
		{
			public int multiplyByRank;

			public int rankModifier;

			public int min;


			/// <summary>
			/// Same formula, applied to the quantity of tankPointValue conditions.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection)
			{
				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.tankPointValue != null)
							{
								if (multiplyByRank != 0)
								{
									condition.tankPointValue.quantity = Mathf.Max(min, multiplyByRank * (model.playerData.resources.rankNumber + 1 + rankModifier));
								}
							}
						}
					}
				}
			}
		}

		public class CombinedPointValue
		{
			public int multiplyByRank;

			public int currentQuantityPlus;

			public int rankModifier;


			/// <summary>
			/// Adds a rank part, with the rank term floored at 0, and, when currentQuantityPlus is
			/// set, the current combined value plus that amount, then rounds to a step of 100.
			/// Example: multiplyByRank 200 at rankNumber 1 plus a current 350 and 100 more gives
			/// RoundToNearest(850, 100).
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection)
			{
				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.combinedPointValue != null)
							{
								var quantity = 0;

								if (multiplyByRank != 0)
								{
									quantity += multiplyByRank * Mathf.Max(0, model.playerData.resources.rankNumber + 1 + rankModifier);
								}
								if (currentQuantityPlus != 0)
								{
									quantity += condition.combinedPointValue.GetHowMany(model) + currentQuantityPlus;
								}

								quantity = Utility.RoundToNearest(quantity, 100);
								condition.combinedPointValue.quantity = quantity;
							}
						}
					}
				}
			}
		}

		public class MessageButtonCost
		{
			public int buttonNumber;

			public string replaceTag;

			public float rewardValueMultipliedBy;

			public CostOfSpec costOfSpec;

			public CostOfReward costOfReward;

			public int cost;


			/// <summary>
			/// Writes one price into the chosen button: its haveMoney requirements, any
			/// money-deducting click actions (negative money) and inserts named
			/// "&lt;replaceTag&gt;". The button must have requirement conditions and click actions,
			/// and the message must have inserts.
			/// </summary>
			internal void Do(Model model, MessageData message, int rewardValue, Replace[] replace)
			{
				var number = GetNumber(model, rewardValue, message, replace);
				foreach (var condition in message.buttons[buttonNumber].req.conditions)
				{
					if (condition.haveMoney != null)
						condition.haveMoney.quantity = number;
				}

				foreach (var scenarioAction in message.buttons[buttonNumber].doOnClick)
				{
					if (scenarioAction.money < 0)
						scenarioAction.money = -number;
				}

				var insert = "<{0}>".Insert(replaceTag);
				for (int i = 0; i < message.inserts.Count; ++i)
				{
					if (message.inserts[i] == insert)
					{
						message.inserts[i] = number.AddThousandSeparators();
					}
				}
			}


			/// <summary>
			/// Price sources by priority: a multiple of the reward value (scaled by the money
			/// modifier, step 100), the cost of a spec, the cost of the enclosed reward, then the
			/// fixed cost.
			/// </summary>
			private int GetNumber(Model model, int rewardValue, MessageData message, Replace[] replace)
			{
				if (rewardValueMultipliedBy != 0)
					return Utility.RoundToNearest(rewardValue * Parameters.values.sandboxSideObjectiveMoneyRewardModifier * rewardValueMultipliedBy, 100);

				if (costOfSpec != null)
					return costOfSpec.GetCost(model, replace);

				if (costOfReward != null)
					return costOfReward.GetCost(model, message);

				return cost;
			}


			public class CostOfSpec
			{
				public string spec;

				public float rankOfSpecMultipliedBy;

				public float costRandomiser;


				/// <summary>
				/// The price is the spec's available level × rankOfSpecMultipliedBy × a random
				/// factor, at a step of 100, and 0 when the multiplier is 0. Example: level 5 × 400
				/// × 1.0 = 2000.
				/// </summary>
				public int GetCost(Model model, Replace[] replace)
				{
					var adjustedSpec = this.spec;
					if (replace != null)
					{
						for (int i = 0; i < replace.Length; ++i)
						{
							if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
								break;
						}
					}

					var objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];

					int cost = 0;
					var randomiser = this.costRandomiser == 0 ? 1f : 1f + model.RandomRange(-costRandomiser, costRandomiser);

					if (rankOfSpecMultipliedBy != 0)
						cost = Utility.RoundToNearest(objSpec.unlockable.GetAvailableLevel(model) * rankOfSpecMultipliedBy * randomiser, 100);

					return cost;
				}
			}


			public class CostOfReward
			{
				public float multiplier;

				public float costRandomiser;


				/// <summary>
				/// Prices the enclosed objects from the first entry's cost times their count.
				/// enclosedCreateOne must already be filled, for example by an Objects reward on a
				/// message-only objective or by an earlier ObjectiveAnimalQuantity with
				/// addToEnclosed.
				/// </summary>
				public int GetCost(Model model, MessageData message)
				{
					var spec = message.enclosedCreateOne[0];
					var num = message.enclosedCreateOne.Count;
					var randomiser = this.costRandomiser == 0 ? 1f : 1f + model.RandomRange(-costRandomiser, costRandomiser);
					var modifier = this.multiplier == 0 ? 1f : this.multiplier;

					return Utility.RoundToNearest(model.costData.GetCost(spec) * modifier * randomiser * num, 100);
				}
			}
		}

		public class TotalPrestigeFromSource
		{
			public string spec;

			public string menuTag;

			public float multiplyByRank;

			public int rankModifier;

			public int min = 1;

			public int max = 10000;

			public float multiplyByPrestigeValue;


			/// <summary>
			/// Resolves spec and menu tag through placeholders, then sets the quantity on every
			/// total prestige condition whose id matches the spec or whose menu tag matches.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection, Replace[] replace)
			{
				var adjustedSpec = this.spec;
				if (this.spec != null && replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var adjustedMenuTag = this.menuTag;
				if (this.menuTag != null && replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.menuTag, out adjustedMenuTag))
							break;
					}
				}

				var updatedQuantity = GetQuantity(model, adjustedSpec);

				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.totalPrestigeFromSource != null)
							{
								if (condition.totalPrestigeFromSource.id == adjustedSpec || condition.totalPrestigeFromSource.menuTag == adjustedMenuTag)
									condition.totalPrestigeFromSource.quantity = updatedQuantity;
							}
						}
					}
				}
			}

			/// <summary>
			/// Starts at 1, or at floor(multiplyByPrestigeValue × the animal's prestige value),
			/// then applies rank scaling, a random draw if still 0, and a clamp to min..max.
			/// Example: 2.5 × prestige 12 = 30, and multiplyByRank 1 at rankNumber 1 gives 60.
			/// </summary>
			private int GetQuantity(Model model, string adjustedSpec)
			{
				int quantity = 1;

				ObjectSpec objSpec = null;
				if (adjustedSpec != null)
				{
					objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];
					if (multiplyByPrestigeValue != 0f)
					{
						var asStats = objSpec.Get<AnimalStats>(Events.GetAnimalStats);
						if (asStats != null && asStats.prestige != null)
							quantity = Mathf.FloorToInt(multiplyByPrestigeValue * asStats.prestige.value);
					}
				}

				if (multiplyByRank != 0f)
				{
					quantity = Mathf.FloorToInt(quantity * multiplyByRank * (model.playerData.resources.rankNumber + rankModifier + 1));
				}
				else if (quantity == 0)
				{
					quantity = model.RandomRange(min, max);
				}

				return Mathf.Clamp(quantity, min, max);
			}
		}

		public class HavePrestigeFromSource
		{
			public string spec;

			public string menuTag;

			public int currentQuantityPlus;

			public float multiplyByRank;

			public int rankModifier;

			public int min = 1;

			public int max = 10000;

			public float multiplyByPrestigeValue;


			/// <summary>
			/// Same as TotalPrestigeFromSource, except that a nonzero currentQuantityPlus adds the
			/// player's current amount from GetHowMany. The addition happens after the clamp, so
			/// the result can exceed max.
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection, Replace[] replace)
			{
				var adjustedSpec = this.spec;
				if (this.spec != null && replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var adjustedMenuTag = this.menuTag;
				if (this.menuTag != null && replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.menuTag, out adjustedMenuTag))
							break;
					}
				}

				var updatedQuantity = GetQuantity(model, adjustedSpec);

				foreach (var obj in generatedSection.objectives)
				{
					if (obj.conditions != null)
					{
						foreach (var condition in obj.conditions)
						{
							if (condition.havePrestigeFromSource != null)
							{
								if (condition.havePrestigeFromSource.id == adjustedSpec || condition.havePrestigeFromSource.menuTag == adjustedMenuTag)
								{
									condition.havePrestigeFromSource.quantity = updatedQuantity;

									if (currentQuantityPlus != 0)
									{
										condition.havePrestigeFromSource.quantity += condition.havePrestigeFromSource.GetHowMany(model);
									}
								}
							}
						}
					}
				}
			}

			private int GetQuantity(Model model, string adjustedSpec)
			{
				int quantity = 1;

				ObjectSpec objSpec = null;
				if (adjustedSpec != null)
				{
					objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];
					if (multiplyByPrestigeValue != 0f)
					{
						var asStats = objSpec.Get<AnimalStats>(Events.GetAnimalStats);
						if (asStats != null && asStats.prestige != null)
							quantity = Mathf.FloorToInt(multiplyByPrestigeValue * asStats.prestige.value);
					}
				}

				if (multiplyByRank != 0f)
				{
					quantity = Mathf.FloorToInt(quantity * multiplyByRank * (model.playerData.resources.rankNumber + rankModifier + 1));
				}
				else if (quantity == 0)
				{
					quantity = model.RandomRange(min, max);
				}

				return Mathf.Clamp(quantity, min, max);
			}
		}

		public class AddBreedingAquascaping
		{
			public string spec;


			/// <summary>
			/// For breeders that need a find location, adds one random aquascaping object (not a
			/// tank) that provides the required location type to the message's enclosed objects.
			/// The random ordering key makes the pick random.
			/// </summary>
			public void Do(Model model, MessageData message, Replace[] replace)
			{
				var adjustedSpec = this.spec;
				if (replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out adjustedSpec))
							break;
					}
				}

				var objSpec = Backbone.instance.store.allObjectSpecs[adjustedSpec];
				var anmlStats = objSpec.Get<AnimalStats>(Events.GetAnimalStats);
				if (anmlStats.breeder.findLocation != null)
				{
					var aquascapingType = anmlStats.breeder.findLocation.type;
					var typeData = InfoBubbleComponents.Type.aquascapingDataSets.Where(d => d.type == aquascapingType).FirstOrDefault();

					var theFindLocation = Backbone.instance.store.allObjectSpecs.Values.Where(spec =>
					{
						var aquascaping = spec.aquascaping;
						if (aquascaping == null || spec.tank != null)
							return false;

						var animalStats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
						if (animalStats == null)
							return false;

						return typeData.GetHowMany(animalStats, null, true) > 0;
					}).OrderBy(spec => model.RandomRange(1, 100)).FirstOrDefault();

					if (theFindLocation != null)
					{
						if (message.enclosedCreateOne == null)
							message.enclosedCreateOne = new System.Collections.Generic.List<string>();

						message.enclosedCreateOne.Add(theFindLocation.id);
					}
				}
			}
		}

		public class RandomiseHybrid
		{
			public string spec;


			/// <summary>
			/// For hybridisers, each exist condition on this spec that asks for a hybrid gets a hue
			/// index from RandomRange(0, hue count) and a pattern index from RandomRange(0, pattern
			/// count).
			/// </summary>
			public void Do(Model model, ScenarioSection generatedSection, MessageData message, Replace[] replace)
			{
				var spec = this.spec;
				if (replace != null)
				{
					for (int i = 0; i < replace.Length; ++i)
					{
						if (replace[i].TryGetReplaceStringIfMatches(this.spec, out spec))
							break;
					}
				}

				var objSpec = Backbone.instance.store.allObjectSpecs[spec];
				var anmlStats = objSpec.Get<AnimalStats>(Events.GetAnimalStats);
				if (anmlStats.hybridiser != null)
				{
					var hues = anmlStats.hybridiser.hues.Length;
					var patterns = anmlStats.hybridiser.patterns.Length;

					if (generatedSection != null)
					{
						foreach (var obj in generatedSection.objectives)
						{
							if (obj.conditions != null)
							{
								foreach (var condition in obj.conditions)
								{
									if (condition.exist != null && condition.exist.id == spec && condition.exist.hybrid != null)
									{
										condition.exist.hybrid.specify[0] = model.RandomRange(0, hues);
										condition.exist.hybrid.specify[1] = model.RandomRange(0, patterns);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
