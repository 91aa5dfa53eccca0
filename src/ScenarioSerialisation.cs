/*
 * Defines the data shapes that scenario files describe: actions run at section start, completion
 * or trigger, plus rewards, merchant offers, cutscenes and triggers. A trigger holds conditions
 * that must all hold and the actions to run when they do. Most types are plain public fields; the
 * methods give text for debugging or the UI, copy actions and merchant data, and test merchant
 * specs.
 */
using Newtonsoft.Json;

public class ScenarioAction {
	public string needsConfirmationId;
	public string popupMessage;
	public MessageData message;
	public string moveOnToSection;
	public int money;
	public int ecology;
	public int science;
	public ResetOpenLock setOpenLock;
	public bool removeEntranceLock;
	public string activateTrigger;
	public string deactivateTrigger;
	public string sideObjectiveAvailable;
	public string sideObjectiveStart;
	public int maxRank;
	public bool returnToCampaignScreen;
	public bool unpause;
	public string unlock;
	public string[] unlockMany;
	public int basePrestige;
	public int grantChange;
	public bool completeLevel;
	public MerchantData merchant;
	public string[] newStaff;
	public string available;
	public string makeAGuest;
	public EnableMoodletAtRank enableMoodletAtRank;
	public bool whaleSharkCutscene;
	public Cutscene cutscene;
	public bool breedingEnabled;
	public int deleteMessageUIDWithConfirmation;
	public string deleteSection;
	public int[] addToCurrentStaffUIDs;

	/// <summary>
	/// Joins name=value for every public field that IsDefault does not report as default, with no
	/// separator; a money of 50 adds "money=50".
	/// </summary>
	public override string ToString() {
		string str = string.Empty;
		foreach (System.Reflection.FieldInfo field in GetType().GetFields()) {
			object value = field.GetValue(this);
			if (!value.IsDefault()) {
				str += field.Name + "=" + value.ToString();
			}
		}
		return str;
	}

	/// <summary>
	/// Copies only the fields listed here; message, merchant and unlockMany get new copies, and
	/// every other field keeps its default in the copy.
	/// </summary>
	internal ScenarioAction Clone () {
		return new ScenarioAction() {
			needsConfirmationId = needsConfirmationId,
			popupMessage = popupMessage,
			message = message != null ? message.Clone() : null,
			moveOnToSection = moveOnToSection,
			money = money,
			ecology = ecology,
			science = science,
			sideObjectiveAvailable = sideObjectiveAvailable,			
			sideObjectiveStart = sideObjectiveStart,
			unlock = unlock,
			unlockMany = unlockMany != null ? unlockMany.CloneArray() : null,
			basePrestige = basePrestige,
			grantChange = grantChange,
			merchant = merchant != null? merchant.Clone() : null,
			available = available,
			deleteMessageUIDWithConfirmation = deleteMessageUIDWithConfirmation,
			deleteSection = deleteSection
		};
	}
}

public class ResetOpenLock {
	public bool value;
}

public class Reward {
	public int money;
	public bool youWin;
	public string text;
	public string unlock;
	public int basePrestige;
	public int ecology;
	public int science;
	public int grantChange;
	public Objects objects;

	/// <summary>
	/// Returns text for the first set field in a fixed order: money, youWin, text, objects, unlock,
	/// basePrestige, grantChange, ecology, science. A reward with money 100 and unlock set shows
	/// only the money; with nothing set it gives the "nothing" string.
	/// </summary>
	internal string GetString(string[] inserts) {
		if (money != 0) {
			return Utility.GetMoneyString(money);
		}
		if (youWin) return SS.Get("youWin");
		if (text != null) {
			return inserts != null ? SS.Get(text, inserts) : SS.Get(text);
		}
		if (objects != null) return objects.GetString();
		if (unlock != null) {
			// The indexer lookup is not guarded, so unlock must name a spec held in
			// allObjectSpecs.
			ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[unlock];
			return SS.Get("rewardUnlocksThing", SS.Get(spec.GetModifiedId()));
		}
		if (this.basePrestige != 0) {
			return SS.Get("basePrestige", this.basePrestige.AddThousandSeparators());
		}
		if (this.grantChange != 0) {
			return SS.Get("grantIncrease", this.grantChange.AddThousandSeparators());
		}
		if(this.ecology != 0) {
			return SS.Get("pointReward", this.ecology.AddThousandSeparators(), "ecology");
		}
		if (this.science != 0) {
			return SS.Get("pointReward", this.science.AddThousandSeparators(), "science");
		}
		return SS.Get("nothing");
	}

	public class Objects {
		public string spec;
		public int number;

		internal string GetString() {
			return SS.Get("animal_reward", "", number, SS.Get(spec));
		}
	}
}

public class MerchantData {
	public string messageId;
	public string id;
	public string[] ids;
	public int quantity;

	/// <summary>
	/// A single id takes precedence over ids; otherwise the result is true if func holds for any
	/// listed spec. Any exception, such as an unknown id or ids being null, gives false.
	/// </summary>
	internal bool Contains(System.Func<ObjectSpec, bool> func) {
		try {
			if (id != null) return func(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id]);
			foreach (string s in ids) {
				bool result = func(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[s]);
				if (result) return result;
			}
			return false;
		} catch (System.Exception) {
			return false;
		}
	}

	internal MerchantData Clone () {
		return new MerchantData() {
			messageId = messageId,
			id = id,
			ids = ids != null? ids.CloneArray() : null,
			quantity = quantity
		};
	}
}

public class Cutscene {
	public string animal;
	public string musicName;
}

public class Trigger {
	public string id;
	public Condition[] conditions;
	public ScenarioAction[] doOnTrigger;
	public bool inactive;

	/// <summary>
	/// True only if every condition holds; an empty conditions array gives true, and a null array
	/// throws.
	/// </summary>
	public bool IsComplete(Model model) {
		for(int i = 0; i < conditions.Length; i++) {
			if (!conditions[i].IsComplete(model)) return false;
		}
		return true;
	}

	public void Load(ScenarioSection section) {
		for (int i = 0; i < conditions.Length; i++) {
			conditions[i].Load(section);
		}
	}

	/// <summary>
	/// Always logs a warning and returns false without comparing the conditions.
	/// </summary>
	internal bool IsSameConditions(Trigger t) {
		UnityEngine.Debug.LogWarning("Warning: Not allowed to use IsSameConditions() outside of the editor. Too slow.");
		return false;
	}
}

public class EnableMoodletAtRank {
	public string moodlet;
	public int rank;
}
