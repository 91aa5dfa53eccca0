/*
 * Holds one in-game message that may carry reply buttons, a trade and enclosed objects, and works
 * out from that state its icon, its category and whether it can be tidied away. GetEnclosed turns
 * the spec ids in enclosedCreateOne into created objects whose uids join enclosed. It and
 * UpdateEnclosed then drop uids whose objects are gone or placed in the game world. Init must run
 * on each message to give it a uid and register its level-up. Clone, MessageButton.Clone and
 * TradeData.Clone copy nested lists and arrays element by element, so a copy shares no collections
 * with its source.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class MessageData	{
	public string id;
	public string objectiveId;
	public bool isNew;
	public List<string> inserts;
	public int uid;
	public List<MessageButton> buttons;
	/// <summary>
	/// One-based index of the chosen button, because the code reads buttons[yourReply - 1]; 0 means
	/// no reply has been given yet.
	/// </summary>
	public int yourReply;
	public bool forcePause;
	public List<string> enclosedCreateOne;
	public List<int> enclosed;
	public TradeData trade;
	public bool dontListObjectives;
	public bool animateGrowth;
	/// <summary>
	/// Nonzero marks a promotion message; Init adds this value to the caller's levelUpMessages set.
	/// </summary>
	public int levelUp;
    public bool isQuestItems;

	/// <summary>
	/// Not serialized, so it is false again after every load.
	/// </summary>
	[JsonIgnore] public bool consumedLevelUp;

	public MessageData () {
	}

	/// <summary>
	/// Returns null while a trade is incomplete, or while buttons exist and none has been chosen,
	/// so items are only handed over after the trade or the reply. Otherwise it returns null only
	/// if nothing was ever enclosed, and an empty list when every enclosed object is filtered out.
	/// </summary>
	internal List<ObjectData> GetEnclosed (Model m) {
        if (trade != null) {
            if (!trade.complete) {
                return null;
            }
        } else if (buttons != null && yourReply == 0) {
            return null;
        }
		List <ObjectData> result = null;
		// Objects are created once: the list is nulled after its uids move into enclosed, so a
		// second call creates no duplicates.
		if (enclosedCreateOne != null) {
			foreach (string specId in enclosedCreateOne) {
                ObjectData o = m.CreateObjectDataOnly (specId);
				o.isFromMessage = true;
				o.isGift = true;
                o.questItem = isQuestItems;
				if (enclosed == null) {
					enclosed = new List <int>();
				}
				enclosed.Add (o.uid);
			}
			enclosedCreateOne = null;
		}
		if (enclosed != null) {
            result = new List<ObjectData>();
			// Loops over a copy because enclosed.Remove changes the list being read.
			foreach (int i in new List<int>(enclosed)) {
				ObjectData o = m.GetObjectByUID(i);
                // Missing or world-placed objects leave enclosed for good, while objects already
                // in the hand stay enclosed and are only left out of this result.
                if (o == null || o.inGameWorld) {
                    enclosed.Remove(i);
				}
                else if (!m.playerData.handData.IsInHand(o)) {
                    result.Add(o);
                }
			}
		}
		return result;
	}

	/// <summary>
	/// Same pruning as GetEnclosed, through the global ModelThread.model, without creating objects
	/// or filtering by hand.
	/// </summary>
	void UpdateEnclosed () {
		if (enclosed != null) {
			foreach (int i in new List<int>(enclosed)) {
                ObjectData o = ModelThread.model.GetObjectByUID(i);
				if (o == null || o.inGameWorld) {
					enclosed.Remove(i);
				}
			}
		}
	}

    internal bool IsHighlighted ()
    {
        return isNew;
    }

	/// <summary>
	/// A uid of 0 means none has been assigned, so a uid already present, such as one restored from
	/// a save, is kept.
	/// </summary>
	internal void Init (Model m, HashSet <int> levelUpMessages) {
		if (uid == 0) {
            uid = m.GetNextUID ();
		}
		if (levelUp != 0) {
			levelUpMessages.Add (levelUp);
		}
		if (buttons != null) {
			foreach (MessageButton b in buttons) {
				if (b.req != null) {
                    b.req.Load(null);
				}
			}
		}
	}

	/// <summary>
	/// Checks run in priority order: promotion, open trade, finished trade with items, unanswered
	/// merchant, items ready to take, side objective, else null. For a reply of 2, only
	/// buttons[1].doOnClick is checked, and it yields side_objective only while that section is in
	/// currentSections.
	/// </summary>
	internal string GetIcon () {
		UpdateEnclosed ();

		if (levelUp != 0) {
			return "promotion";
		}

		if (trade != null) {
			if (!trade.complete) {
				return "trade";
			}
			if (enclosed != null && enclosed.Count > 0) {
				return "enclosed";
			}
		}

		if (id.Contains ("merchant")) {
			if (yourReply == 0) {
				return "money";
			}
		}

		// Pending enclosedCreateOne ids count as enclosed here even before GetEnclosed has created
		// them.
		if (buttons == null || yourReply > 0) {
			if ((enclosed != null && enclosed.Count > 0) || (enclosedCreateOne != null && enclosedCreateOne.Count > 0)) {
				return "enclosed";
			}
		}

		if (buttons != null) {
			if (yourReply == 0) {
				foreach (MessageButton b in buttons) {
					if (b.doOnClick != null) {
						foreach (ScenarioAction a in b.doOnClick) {
							if (a.sideObjectiveStart != null) {
								return "side_objective";
							}
						}
					}
				}
			}
            else {
				ScenarioAction [] arr = buttons [yourReply - 1].doOnClick;
                if (arr != null) {
					foreach (ScenarioAction a in arr) {
						if (a.sideObjectiveStart != null) {
                            if (ModelThread.model.playerData.scenario.currentSections.Contains (a.sideObjectiveStart)) {
								return "side_objective";
							}
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// True for routine event ids, a finished trade with nothing enclosed, an answered merchant
	/// message with nothing enclosed, a finished side objective, or a spent sandbox message; in
	/// every case the message must also not be new unless ignoreNew is set.
	/// </summary>
	internal bool IsTidyable (bool ignoreNew) {
		return (id == "deathEvent" ||
		        id == "arg_recover_animal" ||
            id == "intervention_report" ||
            id == "destructionEvent" ||
		        id == "growthEvent" ||
			    id == "spawnEvent" ||
			    id == "eggHatchEvent" ||
			    id == "fryGrowthEvent" ||
			    id == "animalCannotGrowEvent" ||
			    id == "babyCannotGrowEvent" ||
			    id == "pregnancyEvent" ||
                id == "pregnancyLossEvent" ||
		        (trade != null && trade.complete &&
		            (enclosed == null || enclosed.Count == 0) &&
		            (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) ||
		        (id.Contains("merchant") && yourReply > 0 &&
		            (enclosed == null || enclosed.Count == 0) &&
		            (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) ||
                (IsCompleteSideObjective() || IsNoLongerNeededSandBoxMessage())) &&
                (ignoreNew || !isNew);
    }

	/// <summary>
	/// Only the first action with a sideObjectiveStart in the chosen button decides the result:
	/// true once its section is no longer current.
	/// </summary>
	bool IsCompleteSideObjective () {
		if (buttons == null || yourReply == 0) {
			return false;
		}
		ScenarioAction [] arr = buttons [yourReply - 1].doOnClick;
		if (arr != null) {
			foreach (ScenarioAction a in arr) {
				if (a.sideObjectiveStart != null) {
                    if (ModelThread.model.playerData.scenario.currentSections.Contains (a.sideObjectiveStart)) {
						return false;
					}
					return true;
				}
			}
		}
		return false;
	}

    bool IsNoLongerNeededSandBoxMessage ()
    {
        // Any buttons, enclosed uids or pending creations keep the message, as does the
        // levelUpStaff id.
        if (ModelThread.model.IsSandbox() && id != "levelUpStaff" && !(buttons != null) && !(enclosed != null && enclosed.Count != 0) && !(enclosedCreateOne != null && enclosedCreateOne.Count != 0)) {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Maps event ids to category keys; any other id gives null.
	/// </summary>
	internal string GetMessageType () {
		if (id == "deathEvent") {
			return "messageTypeDeath";
		}
		if (id == "growthEvent" || id == "animalCannotGrowEvent") {
			return "messageTypeGrowth";
		}
		if (id == "spawnEvent" || id == "fryGrowthEvent" || id == "eggHatchEvent" || id == "babyCannotGrowEvent" || id == "pregnancyEvent" || id == "pregnancyLossEvent") {
			return "messageTypeSpawn";
		}
		if (id == "destructionEvent") {
			return "messageTypeDestruction";
		}
		return null;
	}

	/// <summary>
	/// The copy gets a fresh uid; yourReply, isNew, levelUp and animateGrowth are not copied and
	/// keep their defaults.
	/// </summary>
	internal MessageData Clone () {
		MessageData clone = new MessageData ();
		clone.id = id;
		clone.objectiveId = objectiveId;
		clone.inserts = inserts == null ? null : new List <string> (inserts);
        clone.uid = ModelThread.model.GetNextUID ();
		if (buttons != null) {
			clone.buttons = new List<MessageButton> ();
			foreach (MessageButton button in buttons) {
				clone.buttons.Add (button.Clone ());
			}
		}
		clone.forcePause = forcePause;
		clone.enclosedCreateOne = enclosedCreateOne == null ? null : new List <string> (enclosedCreateOne);
		clone.enclosed = enclosed == null ? null : new List <int> (enclosed);
		clone.trade = trade == null ? null : trade.Clone ();
		clone.dontListObjectives = dontListObjectives;
		clone.isQuestItems = isQuestItems;
		return clone;
	}
}

public class MessageButton {
	public Objective req;
	public ScenarioAction [] doOnClick;

	internal MessageButton Clone () {
		MessageButton clone = new MessageButton ();
		if (doOnClick != null) {
			clone.doOnClick = new ScenarioAction [doOnClick.Length];
			for (int i = 0; i < doOnClick.Length; i ++) {
				clone.doOnClick [i] = doOnClick [i].Clone ();
			}
		}
		clone.req = req == null ? null : req.Clone ();
		return clone;
	}
}

public class TradeData {
	public List <TradeWant> want;
	public ScenarioAction [] doOnComplete;
	public bool complete;

	internal TradeData Clone () {
		TradeData clone = new TradeData ();
		if (doOnComplete != null) {
			clone.doOnComplete = new ScenarioAction [doOnComplete.Length];
			for (int i = 0; i < doOnComplete.Length; i ++) {
				clone.doOnComplete [i] = doOnComplete [i].Clone ();
			}
		}
		if (want != null) {
			clone.want = new List <TradeWant> ();
			foreach (TradeWant w in want) {
				clone.want.Add (w.Clone ());
			}
		}
		return clone;
	}
}
	
public class TradeWant {
	public string id;
	public bool fullyGrown;
	public bool notFullyGrown;
	public bool captiveBred;
	public bool filled;
	public int template;

	/// <summary>
	/// filled is not copied, so a cloned want starts unfilled.
	/// </summary>
	internal TradeWant Clone () {
		return new TradeWant () {
			id = id,
			fullyGrown = fullyGrown,
			notFullyGrown = notFullyGrown,
			captiveBred = captiveBred,
			template = template
		};
	}
}
