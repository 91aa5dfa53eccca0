using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AnimalStats {
	/// <summary>
	/// The sticker and tooltip colours, the same as PointValueSet's and the prestige bar's.
	/// </summary>
	static AnimalStats() {
		posColor = Utility.ColorFromHex(0x8FD67CFF);
		negColor = Utility.ColorFromHex(0xD3644EFF);
		goldColor = Utility.ColorFromHex(0xFFD800FF);
		midColor = Utility.ColorFromHex(0xEFCB6EFF);
	}

	/// <summary>
	/// True when these stats provide aquascaping of the type, such as "rock" or "bogwood".
	/// </summary>
	internal bool IsStatsContainsIsAquascaping(string type) {
		foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets) {
			if (set.type == type && set.GetHowMany(this, null, true) > 0) {
				return true;
			}
		}
		return false;
	}

	public partial class Ph : CareRequirement {
		/// <summary>
		/// Acidic, Neutral and/or Alkaline. Unset means neutral only.
		/// </summary>
		public List<string> canLiveIn;

		public override void Load(ObjectSpec spec, AnimalStats stats) {
			// Set here and not in the declaration, since JSON would add to a filled list.
			if (canLiveIn == null) {
				canLiveIn = new List<string> { Neutral };
			}
		}

		public override float GetBonus(ObjectData o) {
			if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null || !o.model.IsPhPresent()) {
				return 0;
			}
			// Any pool outside the range costs 0.2, plus 3 per volume of difference, up to the full
			// -1. Example: a difference of a tenth of the volume gives -0.2 - 0.3 = -0.5.
			float difference = o.model.systemManager.GetPhDifferencePercentage(o.hosting.hostObject, canLiveIn);
			if (difference <= 0) {
				return 0;
			}
			return Mathf.Max(-1, FixedBonus + VariableBonus * difference);
		}

		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			if (!ModelThread.model.IsPhPresent()) {
				return null;
			}
			string image = canLiveIn.Contains(Neutral) ? Neutral : canLiveIn[0];
			string tooltip = SS.Get("phSticker", string.Join(", ", canLiveIn.Select(x => SS.Get(x))));
			if (o != null && !IsFullyMet(o)) {
				return new StickerData(image, "x".ColoriseText(negColor), tooltip + "\n" + (GetBonusString(o) ?? string.Empty).ColoriseText(negColor), 12);
			}
			return new StickerData(image, null, tooltip, 12);
		}

		/// <summary>
		/// An animal that cannot live in neutral water needs the pH changed, which is harder.
		/// </summary>
		public override int GetDifficulty() => canLiveIn.Contains(Neutral) ? 0 : 2;

		public override string GetCauseOfDeath() => SS.Get("phDeath");
	}

	public partial class Light : CareRequirement {
		/// <summary>
		/// Positive: GetBonus multiplies it by the negative shortfall, so each missing level costs
		/// 0.1.
		/// </summary>
		private static float Bonus = 0.1f;

		public override string notMetCode => "lightStickerNotMet";
	}

	public class Eater : CareRequirement {
		public FishEater fishEater;
		public CrustaceanEater crustaceanEater;
		public StonyCoralEater stonyCoralEater;
		public SoftCoralEater softCoralEater;

		IEnumerable<EaterReq> GetEaters() {
			if (fishEater != null) yield return fishEater;
			if (crustaceanEater != null) yield return crustaceanEater;
			if (stonyCoralEater != null) yield return stonyCoralEater;
			if (softCoralEater != null) yield return softCoralEater;
		}

		public override void Load(ObjectSpec spec, AnimalStats stats) {
			foreach (CareRequirement cr in GetEaters()) {
				cr.Load(spec, stats);
			}
		}

		/// <summary>
		/// Only fish and crustacean eaters eat by size, so only they have something to report as
		/// the animal grows.
		/// </summary>
		public bool EatsSomething() => fishEater != null || crustaceanEater != null;

		public int GetMaxEatSize(ObjectData o) {
			float ratio = Mathf.Max(fishEater?.sizeRatio ?? 0, crustaceanEater?.sizeRatio ?? 0);
			return MaxEatSize(o, ratio);
		}

		public override void PreDaySummary(ObjectData o) {
			foreach (EaterReq e in GetEaters()) {
				e.PreDaySummary(o);
			}
		}

		/// <summary>
		/// Fish count 2, crustaceans 1 and corals 0.51 each, and soft coral nothing beside stony
		/// coral, so any coral eater rounds to 1.
		/// </summary>
		public override int GetDifficulty() => Mathf.RoundToInt(GetEaters().Sum(e => e.GetFloatDifficulty(this)));

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			bool growing = o == null ? spec.animal.stages.Count > 1 : !o.animal.IsFullyGrown();
			string tooltip = string.Empty;
			foreach (EaterReq e in GetEaters()) {
				string now = e.GetTooltip(o, spec, false);
				if (now != null) {
					tooltip += Utility.NewLineBulletPoint(now);
				}
				// A growing animal also shows what it will eat once fully grown.
				if (growing && e.ChangesWithSize()) {
					string grown = e.GetTooltip(o, spec, true);
					if (grown != now) {
						tooltip += Utility.NewLineBulletPoint(SS.Get("eaterStickerFullyGrown", grown));
					}
				}
			}
			return new StickerData("eater", null, SS.Get("eaterSticker") + tooltip, 52);
		}

		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("eaterSearch"));
	}

	public class ReqSupplement : CareRequirement {
		private static float BonusPerNotDay = 0.2f;

		public int everyXDays = 3;

		public int GetDays() => everyXDays;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			string text = everyXDays > 1 ? SS.Get("supplementEveryXDays", everyXDays) : SS.Get("supplementEveryDay");
			if (o == null) {
				return new StickerData("supplement", DayTick.ToDays(everyXDays), SS.Get("reqSupplementSticker", text), 9f);
			}
			if (IsFullyMet(o)) {
				// Met, but a counter of 0 means the supplement is due today.
				return new StickerData("supplement", o.animal.daysUntilNextSupplement == 0 ? "0/1" : "1/1".ColoriseText(posColor), SS.Get("reqSupplementSticker", text), 9f);
			}
			// A negative counter is the number of days overdue.
			return new StickerData("supplement", DayTick.ToDays(-o.animal.daysUntilNextSupplement).ColoriseText(negColor), SS.Get("reqSupplementSticker", text) + "\n" + SS.Get("reqSupplementStickerMissed").ColoriseText(negColor), 9f);
		}

		/// <summary>
		/// Like ReqObservation: 0.2 per overdue day, from -5 days on the full -1.
		/// </summary>
		public override float GetBonus(ObjectData o) => Mathf.Clamp(o.animal.daysUntilNextSupplement, -5, 0) * BonusPerNotDay;

		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0f;

		public override void PreDaySummary(ObjectData o) {
			if (!IsCareRequirementsDisabled()) {
				// A new arrival does not count down on its first day unless its counter is positive.
				if (!o.animal.newToday || o.animal.daysUntilNextSupplement > 0) {
					o.animal.daysUntilNextSupplement--;
				}
				if (o.animal.daysUntilNextSupplement < 0) {
					o.animal.UpdateHealth();
				}
			}
		}

		/// <summary>
		/// Intervals above 3 days count as 3: every day gives 3, every 3 days 1.
		/// </summary>
		public override int GetDifficulty() => 4 - Mathf.Min(everyXDays, 3);

		public override string GetCauseOfDeath() => SS.Get("lackOfSupplementDeath");

		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("reqSupplementSearch"));
	}

	public class NeedsKreisel : CareRequirement {
		private static float Bonus = -0.8f;

		public override float GetBonus(ObjectData o) {
			if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null) {
				return 0;
			}
			return o.hosting.hostObject.tank.IsKreisel() ? 0 : Bonus;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return GetStickerShowOnly(o, "needsKreisel", Show, ShowIf, "needsKreiselSticker", 13);
		}
		private string Show(ObjectData o) => "x".ColoriseText(negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => 3;
		public override string GetCauseOfDeath() => SS.Get("needsKreiselDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("kreiselTank"));
	}

	public class NeedsRounded : CareRequirement {
		private static float Bonus = -0.4f;

		public override float GetBonus(ObjectData o) {
			if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null) {
				return 0;
			}
			return o.hosting.hostObject.tank.IsRounded() ? 0 : Bonus;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return GetStickerShowOnly(o, "needsRounded", Show, ShowIf, "needsRoundedSticker", 14);
		}
		private string Show(ObjectData o) => "x".ColoriseText(negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => 2;
		public override string GetCauseOfDeath() => SS.Get("needsRoundedDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("roundedTank"));
	}

	/// <summary>
	/// Not a health need: TankData refuses the animal in a tank shallower than value.
	/// </summary>
	public class DeepTankOnly : CareRequirement {
		public int value;

		public bool IsQualifyingDepth(int depth, ObjectData existingObject, ObjectSpec childSpec) => depth >= value;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return new StickerData("midwater", value, SS.Get("deepTankOnlySticker", value), 12);
		}
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("deepTankOnlySearch"));
	}

	public class OpenSpace : CareRequirement {
		private static float Bonus = -0.3f;

		public int value = 1;

		/// <summary>
		/// Open space is the number of floor cells ('x') of a tank that no decoration or other
		/// immobile child stands on.
		/// </summary>
		public static bool IsOpenSpaceHost(ObjectData host, int value) {
			return host != null && host.tank != null && CountOpenSpace(host) >= value;
		}

		static int CountOpenSpace(ObjectData host) {
			int open = 0;
			foreach (Coord c in host.map.CycleCoords('x')) {
				if (!host.hosting.IsOccupiedLocal(c)) {
					open++;
				}
			}
			return open;
		}

		public override float GetBonus(ObjectData o) {
			if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null) {
				return 0;
			}
			return IsOpenSpaceHost(o.hosting.hostObject, value) ? 0 : Bonus;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return GetStickerShowNegOnly(o, "openSpace", Show, ShowIf, "openSpaceSticker", value.ToString(), 32);
		}
		private string Show(ObjectData o) {
			if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null) {
				return string.Empty;
			}
			int open = CountOpenSpace(o.hosting.hostObject);
			return "{0}/{1}".Insert(open, value).ColoriseText(open < value ? negColor : posColor);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => Mathf.Max(1, value / 4);
		public override string GetCauseOfDeath() => SS.Get("noOpenSpaceDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("openSpaceSearch"));
	}

	public class Explorer : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("explorer", null, SS.Get("explorerSticker"), 33);
		public override int GetDifficulty() => 0;
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("explorer"));
	}

	/// <summary>
	/// Predators see an armored animal multiplier times its size. Heavy armor also keeps biters
	/// off (see Biter).
	/// </summary>
	public class Armored : CareRequirement {
		public bool heavy;
		public float multiplier = 2;

		public int GetSizeForEating(int size) => Mathf.CeilToInt(size * multiplier);

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return new StickerData("armored", null, SS.Get(heavy ? "heavyArmoredSticker" : "armoredSticker"), 35);
		}
		public override int GetDifficulty() => 0;
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("armored"));
	}

	public class IsGorgonian : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("gorgonian", null, SS.Get("gorgonianSticker"), 25);
		public override void UpdateSearchTags(ObjectSpec spec) {
			spec.AddSearchTag(SS.Get("gorgonian"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}

	/// <summary>
	/// The reverse of DislikesCongeners: every mobile animal in the tank must share the second
	/// tag (the grouping) of this one.
	/// </summary>
	public class CongenersOnly : CareRequirement {
		private static float Bonus = -0.4f;

		public override float GetBonus(ObjectData o) => GetHowMany(o) == 0 ? 0 : Bonus;
		public int GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, (ObjectData other) => other.animal != null && other.immobile == null && (other.GetSpec().tags.Count < 2 || other.GetSpec().tags[1] != o.GetSpec().tags[1]));
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			return GetStickerShowOnly(o, "congenersOnly", Show, ShowIf, "congenersOnlySticker", SS.Get(spec.tags[1]), 29);
		}
		private string Show(ObjectData o) => GetHowMany(o).ToString().ColoriseText(negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => 2;
		public override string GetCauseOfDeath() => SS.Get("congenersOnlyDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("congenersOnly"));
	}

	/// <summary>
	/// The feeding skill a keeper needs; Eats shows it and the feed difficulty scales with it.
	/// </summary>
	public class NeedsFeedingSkill : CareRequirement {
		public int value;

		public override int GetDifficulty() => value;
	}

	/// <summary>
	/// Corals in the same tank grow value percent faster.
	/// </summary>
	public class IncreaseCoralGrowth : CareRequirement {
		public int value;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("increaseCoralGrowth", value + "%", SS.Get("increaseCoralGrowthSticker", value), 36);
		public override int GetDifficulty() => 0;
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("increaseCoralGrowthSearch"));
	}

	/// <summary>
	/// value counts towards coral needs (TankData.CountHowManyCoral).
	/// </summary>
	public class IsAnemone : CareRequirement {
		public int value = 1;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("anemone", null, SS.Get("anemoneSticker", value), 25);
		public override void UpdateSearchTags(ObjectSpec spec) {
			spec.AddSearchTag(SS.Get("anemone"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}

	public class IsFlyingBird : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
			if (!ModelThread.model.IsPerchPresent()) {
				return null;
			}
			return new StickerData("flyingBird", null, SS.Get("flyingBirdSticker"), 6.6f);
		}
		public override int GetDifficulty() => 0;
		public override void UpdateSearchTags(ObjectSpec spec) {
			if (ModInfo.IsPerchDLCInstalled()) {
				spec.AddSearchTag(SS.Get("flyingBird"));
			}
		}
	}

	public class IsClam : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("clam", null, SS.Get("clamSticker"), 25);
		public override int GetDifficulty() => 2;
		public override void UpdateSearchTags(ObjectSpec spec) {
			spec.AddSearchTag(SS.Get("clam"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}

	public class IsStarfish : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("starfish", null, SS.Get("starfishSticker"), 25);
		public override int GetDifficulty() => 2;
		public override void UpdateSearchTags(ObjectSpec spec) {
			spec.AddSearchTag(SS.Get("starfish"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}

	/// <summary>
	/// Talks given about this animal on a podium earn prestige instead of ecology or science
	/// (PodiumData).
	/// </summary>
	public class PrestigeTalk : CareRequirement {
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("prestigeTalk", null, SS.Get("prestigeTalkSticker"), 63);
		public override int GetDifficulty() => 0;
	}
}
