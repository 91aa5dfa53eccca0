/*
 * Defines the care requirements nested in AnimalStats: land and abyssal flags, paired "is" and
 * "likes" entries for grass, den, pebbles, enrichment and ice, air-conditioning need and dislike,
 * and observation scheduling. Each "Likes" type reads its matching entries from an AnimalStats
 * through static counters, which return 0 when the stats or the entry is null. In AirConditioned,
 * DislikesAirConditioned, NeedsAbyssal and ReqObservation, GetBonus yields zero or a negative
 * penalty, IsFullyMet is true exactly when that penalty is zero, and ShowIf and Show feed the
 * sticker. ReqObservation keeps a per-animal countdown that PreDaySummary lowers once per day.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public partial class AnimalStats
{
	/// <summary>
	/// Only labels the species; its sticker has no value text and it adds 0 difficulty.
	/// </summary>
	public class CanGoOnLand : CareRequirement
	{
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return new StickerData("canGoOnLand", null, SS.Get("canGoOnLandSticker"), 110f, 0);
		}

		public override int GetDifficulty()
		{
			return 0;
		}
	}

	public class CannotGoUnderwater : CareRequirement
	{
		public override int GetDifficulty()
		{
			return 0;
		}
	}

	/// <summary>
	/// Type is the shared key that LikesGrass also returns, so the provider and the liker use the
	/// same string.
	/// </summary>
	public class IsGrass : IsAquascaping
	{
		public static string Type = "grass";

		public static string Dlc = ModInfo.DLCTagDeepFreeze;

		protected override string type => Type;

		protected override int order => 111;

		protected override string dlc => Dlc;
	}

	public class LikesGrass : LikesAquascaping
    {
		protected override string type => IsGrass.Type;

		protected override int order => 112;

		protected override string dlc => ModInfo.DLCTagDeepFreeze;

		/// <summary>
		/// Every Likes variant in this file uses this same -0.2 bonus.
		/// </summary>
		protected override float bonus
		{
			get
			{
				return -0.2f;
			}
		}

		/// <summary>
		/// The instance overrides forward to static counters, so the same lookup can also be called
		/// without an instance.
		/// </summary>
		public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first)
		{
			return CountHowManyGrass(stats, o, first);
		}

		public override int CountLikesAquascaping(AnimalStats stats, ObjectData o)
		{
			return CountLikesGrass(stats, o);
		}

		/// <summary>
		/// Returns stats.isGrass.value, or 0 when stats or isGrass is null; o and first are not
		/// used.
		/// </summary>
		public static int CountHowManyGrass(AnimalStats stats, ObjectData o, bool first)
		{
			if (stats != null && stats.isGrass != null)
			{
				return stats.isGrass.value;
			}
			return 0;
		}

		/// <summary>
		/// Same null handling as CountHowManyGrass, but reads likesGrass.
		/// </summary>
		public static int CountLikesGrass(AnimalStats stats, ObjectData o)
		{
			if (stats != null && stats.likesGrass != null)
			{
				return stats.likesGrass.value;
			}
			return 0;
		}
	}

	public class IsDen : IsAquascaping
	{
		public static string Type = "den";

		public static string Dlc = ModInfo.DLCTagDeepFreeze;

		protected override string type => Type;

		protected override int order => 113;

		protected override string dlc => Dlc;
	}

	public class LikesDen : LikesAquascaping
    {
		protected override string type => IsDen.Type;

		protected override int order => 114;

		protected override string dlc => ModInfo.DLCTagDeepFreeze;

		protected override float bonus
		{
			get
			{
				return -0.2f;
			}
		}

		public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first)
		{
			return CountHowManyDen(stats, o, first);
		}

		public override int CountLikesAquascaping(AnimalStats stats, ObjectData o)
		{
			return CountLikesDen(stats, o);
		}

		/// <summary>
		/// Returns stats.isDen.value, or 0 when stats or isDen is null; o and first are not used.
		/// </summary>
		public static int CountHowManyDen(AnimalStats stats, ObjectData o, bool first)
		{
			if (stats != null && stats.isDen != null)
			{
				return stats.isDen.value;
			}
			return 0;
		}

		public static int CountLikesDen(AnimalStats stats, ObjectData o)
		{
			if (stats != null && stats.likesDen != null)
			{
				return stats.likesDen.value;
			}
			return 0;
		}
	}

	public class IsPebbles : IsAquascaping
	{
		public static string Type = "pebbles";

		public static string Dlc = ModInfo.DLCTagDeepFreeze;

		protected override string type => Type;

		protected override int order => 115;

		protected override string dlc => Dlc;
	}

	public class LikesPebbles : LikesAquascaping
    {
		protected override string type => IsPebbles.Type;

		protected override int order => 116;

		protected override string dlc => ModInfo.DLCTagDeepFreeze;

		protected override float bonus
		{
			get
			{
				return -0.2f;
			}
		}

		public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first)
		{
			return CountHowManyPebbles(stats, o, first);
		}

		public override int CountLikesAquascaping(AnimalStats stats, ObjectData o)
		{
			return CountLikesPebbles(stats, o);
		}

		/// <summary>
		/// Returns stats.isPebbles.value, or 0 when stats or isPebbles is null; o and first are not
		/// used.
		/// </summary>
		public static int CountHowManyPebbles(AnimalStats stats, ObjectData o, bool first)
		{
			if (stats != null && stats.isPebbles != null)
			{
				return stats.isPebbles.value;
			}
			return 0;
		}

		public static int CountLikesPebbles(AnimalStats stats, ObjectData o)
		{
			if (stats != null && stats.likesPebbles != null)
			{
				return stats.likesPebbles.value;
			}
			return 0;
		}
	}

	public class IsEnrichment : IsAquascaping
	{
		public static string Type = "enrichment";

		public static string Dlc = ModInfo.DLCTagDeepFreeze;

		/// <summary>
		/// Amount counted for enrichment items after the first; CountHowMany returns it when first
		/// is false.
		/// </summary>
		public int afterFirstValue;

		protected override string type => Type;

		protected override int order => 117;

		protected override string dlc => Dlc;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// Returns no sticker while the DLC is missing from the model.
			if (!ModelThread.model.IsDLCPresent(dlc))
			{
				return null;
			}
			// The label pairs value with afterFirstValue, the first-item and later-item amounts.
			return new StickerData(type, "+{0}/+{1}".Insert(value, afterFirstValue), SS.Get("isEnrichmentSticker", value, afterFirstValue, type), order, 0);
		}
	}

	public class LikesEnrichment : LikesAquascaping
	{
		protected override string type => IsEnrichment.Type;

		protected override int order => 118;

		protected override string dlc => ModInfo.DLCTagDeepFreeze;

		protected override float bonus => -0.2f;

		public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first)
		{
			return CountHowMany(stats, o, first);
		}

		public override int CountLikesAquascaping(AnimalStats stats, ObjectData o)
		{
			return CountLikes(stats, o);
		}

		/// <summary>
		/// first chooses the amount. With value 3 and afterFirstValue 1, the call with first true
		/// gives 3 and each call with first false gives 1.
		/// </summary>
		public static int CountHowMany(AnimalStats stats, ObjectData o, bool first)
		{
			if (stats != null && stats.isEnrichment != null)
			{
				if (!first)
				{
					return stats.isEnrichment.afterFirstValue;
				}
				return stats.isEnrichment.value;
			}
			return 0;
		}

		public static int CountLikes(AnimalStats stats, ObjectData o)
		{
			if (stats != null && stats.likesEnrichment != null)
			{
				return stats.likesEnrichment.value;
			}
			return 0;
		}
	}

	public class IsIce : IsAquascaping
	{
		public static string Type = "ice";

		public static string Dlc = ModInfo.DLCTagDeepFreeze;

		/// <summary>
		/// When true, ice counts only if this object or its host is on double air conditioning.
		/// </summary>
		public bool onDoubleAC;

		protected override string type => Type;

		protected override int order => 111;

		protected override string dlc => Dlc;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if (!ModelThread.model.IsDLCPresent(dlc))
			{
				return null;
			}
			if (o != null)
			{
				// With an object, the label shows the value only when the double-AC condition
				// holds, and "+0" otherwise; without an object it always shows the value.
				return new StickerData(type, "+" + ((!onDoubleAC || SystemManagerAir.IsDoubleAC(o) || SystemManagerAir.IsDoubleAC(o.hosting.hostObject)) ? value : 0), SS.Get("isIceSticker", value, type), order, 0);
			}
			return new StickerData(type, "+" + value, SS.Get("isIceSticker", value, type), order, 0);
		}
	}

	public class LikesIce : LikesAquascaping
    {
		protected override string type => IsIce.Type;

		protected override int order => 112;

		protected override string dlc => ModInfo.DLCTagDeepFreeze;

		protected override float bonus
		{
			get
			{
				return -0.2f;
			}
		}

		public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first)
		{
			return CountHowMany(stats, o, first);
		}

		public override int CountLikesAquascaping(AnimalStats stats, ObjectData o)
		{
			return CountLikes(stats, o);
		}

		/// <summary>
		/// A null object returns the full value, which covers spec-level queries. Otherwise the
		/// onDoubleAC rule decides between value and 0.
		/// </summary>
		public static int CountHowMany(AnimalStats stats, ObjectData o, bool first)
		{
			if (stats != null && stats.isIce != null)
			{
				if (o == null)
				{
					return stats.isIce.value;
				}
				if (!stats.isIce.onDoubleAC || SystemManagerAir.IsDoubleAC(o) || SystemManagerAir.IsDoubleAC(o.hosting.hostObject))
				{
					return stats.isIce.value;
				}
			}
			return 0;
		}

		public static int CountLikes(AnimalStats stats, ObjectData o)
		{
			if (stats != null && stats.likesIce != null)
			{
				return stats.likesIce.value;
			}
			return 0;
		}
	}

	public class AirConditioned : CareRequirement
	{
		/// <summary>
		/// Full penalty, reached when the host tank has no air-conditioning coverage.
		/// </summary>
		private static float Bonus = -1f;

		public override string notMetCode => "airConditionedStickerNotMet";

		/// <summary>
		/// o must be non-null because o.hosting is read. The penalty scales with uncovered share:
		/// coverage 0.25 gives (1 - 0.25) * -1 = -0.75; coverage 1 or more clamps to 0. There is no
		/// penalty without a host or when air conditioning is absent from the model.
		/// </summary>
		public override float GetBonus(ObjectData o)
		{
			if (o.hosting.hostObject == null || !ModelThread.model.IsAirConditioningPresent())
			{
				return 0f;
			}
			float amount = o.hosting.hostObject.tank.GetAirConditioningPercentage();
			return Mathf.Clamp01(1f - amount) * Bonus;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if (!ModelThread.model.IsAirConditioningPresent())
			{
				return null;
			}
			return GetStickerShowOnly(o, "airConditioning", (ObjectData obj) => Show(obj), (ObjectData obj) => ShowIf(obj), "airConditionedSticker", 5);
		}

		private string Show(ObjectData o)
		{
			if (o == null)
			{
				return string.Empty;
			}
			ObjectData hostObject = o.hosting.hostObject;
			if (hostObject == null)
			{
				return string.Empty;
			}
			// Shows the host tank's air-conditioning amount, coloured negative; empty text when
			// there is no object or host.
			return hostObject.tank.GetAirConditioningXofY().ColoriseText(negColor);
		}

		public override bool IsFullyMet(ObjectData o)
		{
			return GetBonus(o) == 0f;
		}

		/// <summary>
		/// True only while GetBonus is negative, that is, while some penalty applies.
		/// </summary>
		public bool ShowIf(ObjectData o)
		{
			return GetBonus(o) < 0f;
		}

		public override int GetDifficulty()
		{
			return 4;
		}

		public override string GetCauseOfDeath()
		{
			return SS.Get("airConditionedDeath");
		}

		/// <summary>
		/// Tags depend on whether the feature is installed, not on whether the current model has
		/// it.
		/// </summary>
		public override void UpdateSearchTags(ObjectSpec spec)
		{
			if (ModInfo.IsAirConditioningInstalled())
			{
				spec.AddSearchTag(SS.Get("airConditionedSearch"));
			}
		}
	}

	public class DislikesAirConditioned : CareRequirement
	{
		private static float Bonus = -1f;

		public override string notMetCode => "dislikesAirConditionedStickerNotMet";

		/// <summary>
		/// The penalty reaches full strength at half coverage: 0.25 gives clamp01(0.5) * -1 = -0.5;
		/// 0.5 or more gives -1. Unlike AirConditioned, this does not check whether air
		/// conditioning is present in the model.
		/// </summary>
		public override float GetBonus(ObjectData o)
		{
			if (o.hosting.hostObject == null)
			{
				return 0f;
			}
			return Mathf.Clamp01(o.hosting.hostObject.tank.GetAirConditioningPercentage() * 2f) * Bonus;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// A null model also allows the sticker, so it still shows when no model exists.
			if (ModInfo.IsAirConditioningInstalled() && (ModelThread.model == null || ModelThread.model.IsAirConditioningPresent()))
			{
				return GetStickerShowOnly(o, "dislikesAirConditioning", (ObjectData obj) => Show(obj), (ObjectData obj) => ShowIf(obj), "dislikesAirConditionedSticker", 5);
			}
			return null;
		}

		private string Show(ObjectData o)
		{
			if (o == null)
			{
				return string.Empty;
			}
			ObjectData hostObject = o.hosting.hostObject;
			if (hostObject == null)
			{
				return string.Empty;
			}
			// With no air pool for the host the label is "0/0". Otherwise it shows
			// max(-airHeatChill, 0) over 0: airHeatChill -3 gives "3/0", and any positive value
			// gives "0/0".
			SystemPoolAir poolByNodeObject = o.model.systemManagerAir.GetPoolByNodeObject(hostObject);
			if (poolByNodeObject == null)
			{
				return "0/0";
			}
			return "{0}/0".Insert(Mathf.Max(-poolByNodeObject.airHeatChill, 0)).ColoriseText(negColor);
		}

		public override bool IsFullyMet(ObjectData o)
		{
			return GetBonus(o) == 0f;
		}

		public bool ShowIf(ObjectData o)
		{
			return GetBonus(o) < 0f;
		}

		public override int GetDifficulty()
		{
			return 0;
		}

		public override string GetCauseOfDeath()
		{
			return SS.Get("dislikesAirConditionedDeath");
		}

		public override void UpdateSearchTags(ObjectSpec spec)
		{
			if (ModInfo.IsAirConditioningInstalled())
			{
				spec.AddSearchTag(SS.Get("dislikesAirConditionedSearch"));
			}
		}
	}

	public class ReqObservation : CareRequirement
	{
		/// <summary>
		/// Penalty per overdue day; GetBonus caps it at five days.
		/// </summary>
		private static float BonusPerNotDay = 0.2f;

		[JsonIgnore]
		public static string item = "41_clipboard";

		public int skillNumber;

		/// <summary>
		/// Interval between required observations, in days; defaults to 2.
		/// </summary>
		public int everyXDays = 2;

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if (!ModelThread.model.IsObservationPresent())
			{
				return null;
			}
			string text;
			if (everyXDays > 1)
			{
				text = SS.Get("observationEveryXDays", everyXDays);
			}
			else
			{
				text = SS.Get("observationEveryDay");
			}
			string text2 = string.Empty;
			// The skill line is added only when a skill number above 0 is set.
			if (skillNumber > 0)
			{
				text2 = "\n\n" + SS.Get("taskRequiresSkill", SS.Get("skill_" + skillNumber + "_Insert"));
			}
			// Without an object, the sticker shows the interval converted by DayTick.ToDays.
			if (o == null)
			{
				return StickerData.Model(DayTick.ToDays(everyXDays), SS.Get("reqObservationSticker", text) + text2, item, 9.1f, skillNumber);
			}
			// Fully met means the countdown is not negative. A countdown of 0 shows "0/1", due
			// today; above 0 it shows "1/1" in the positive colour.
			if (IsFullyMet(o))
			{
				if (o.animal.daysUntilNextObservation == 0)
				{
					return StickerData.Model("0/1", SS.Get("reqObservationSticker", text) + text2, item, 9.1f, skillNumber);
				}
				return StickerData.Model("1/1".ColoriseText(posColor), SS.Get("reqObservationSticker", text) + text2, item, 9.1f, skillNumber);
			}
			// Overdue: the negated countdown is the number of days missed, shown with the missed
			// note.
			return StickerData.Model(DayTick.ToDays(-o.animal.daysUntilNextObservation).ColoriseText(negColor), SS.Get("reqObservationSticker", text) + text2 + "\n" + SS.Get("reqObservationStickerMissed").ColoriseText(negColor), item, 9.1f, skillNumber);
		}

		public override float GetBonus(ObjectData o)
		{
			// The countdown is clamped to [-5, 0] before scaling: 3 gives 0, -2 gives -0.4, -8
			// gives -5 * 0.2 = -1.0.
			return Mathf.Clamp(o.animal.daysUntilNextObservation, -5, 0) * BonusPerNotDay;
		}

		public override bool IsFullyMet(ObjectData o)
		{
			return GetBonus(o) == 0f;
		}

		/// <summary>
		/// Does nothing while care requirements are disabled.
		/// </summary>
		public override void PreDaySummary(ObjectData o)
		{
			if (!IsCareRequirementsDisabled())
			{
				// An animal new today whose countdown is already 0 or less is not lowered, so it
				// does not start overdue on its first day.
				if (!o.animal.newToday || o.animal.daysUntilNextObservation > 0)
				{
					o.animal.daysUntilNextObservation--;
				}
				// Once the countdown is negative, health is recomputed so the penalty takes
				// effect.
				if (o.animal.daysUntilNextObservation < 0)
				{
					o.animal.UpdateHealth();
				}
			}
		}

		public override int GetDifficulty()
		{
			// Shorter intervals and higher skills raise difficulty: every day with no skill gives
			// (4-1)*1 = 3; every 2 days with skill 1 gives 2*2 = 4; 3 or more days with no skill
			// gives 1.
			return (4 - Mathf.Min(everyXDays, 3)) * (skillNumber + 1);
		}

		public override string GetCauseOfDeath()
		{
			return SS.Get("lackOfObservationDeath");
		}

		public override void UpdateSearchTags(ObjectSpec spec)
		{
			if (ModInfo.IsObservationInstalled())
			{
				spec.AddSearchTag(SS.Get("reqObservationSearch"));
			}
		}
	}

	public class NeedsAbyssal : CareRequirement
	{
		private static float Bonus = -0.8f;

		public override float GetBonus(ObjectData o)
		{
			// There is no penalty without a host or when abyssal is absent from the model.
			if (o.hosting.hostObject == null || !o.model.IsAbyssalPresent())
			{
				return 0f;
			}
			// The full -0.8 applies when the host tank is not abyssal or is broken down.
			if (!o.hosting.hostObject.GetSpec().tank.isAbyssal || o.hosting.hostObject.Get<bool>(Events.IsBrokenDown))
			{
				return Bonus;
			}
			return 0f;
		}

		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if (!ModelThread.model.IsAbyssalPresent())
			{
				return null;
			}
			return GetStickerShowOnly(o, "abyssal", (ObjectData obj) => Show(obj), (ObjectData obj) => ShowIf(obj), "needsAbyssalSticker", 11);
		}

		public string Show(ObjectData o)
		{
			return "x".ColoriseText(negColor);
		}

		public override bool IsFullyMet(ObjectData o)
		{
			return GetBonus(o) == 0f;
		}

		public bool ShowIf(ObjectData o)
		{
			// GetBonus only returns 0 or Bonus, so this equals "a penalty applies".
			return GetBonus(o) == Bonus;
		}

		public override string GetCauseOfDeath()
		{
			return SS.Get("needsAbyssalDeath");
		}

		public override void UpdateSearchTags(ObjectSpec spec)
		{
			if (ModInfo.IsAbyssalInstalled())
			{
				spec.AddSearchTag(SS.Get("needsAbyssalSearch"));
			}
		}

		public override int GetDifficulty()
		{
			return 5;
		}
	}

	public class CanGoInAbyssal : CareRequirement
	{
		public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if (!ModelThread.model.IsAbyssalPresent())
			{
				return null;
			}
			return new StickerData("abyssalOptional", null, SS.Get("canGoInAbyssalSticker"), 11f, 0);
		}

		public override void UpdateSearchTags(ObjectSpec spec)
		{
			// Uses the same search tag as NeedsAbyssal, so both appear under one search.
			if (ModInfo.IsAbyssalInstalled())
			{
				spec.AddSearchTag(SS.Get("needsAbyssalSearch"));
			}
		}

		public override int GetDifficulty()
		{
			return 0;
		}
	}

	public class CannotGoInAbyssal : CareRequirement
	{
		public override int GetDifficulty()
		{
			return 0;
		}
	}

	/// <summary>
	/// Only carries these text and flag settings here, and adds 0 difficulty.
	/// </summary>
	public class CannotBeSoldPickedUp : CareRequirement
	{
		public string cannotBePickedUp;

		public string cannotBeSold;

		public string canBeSoldOverrideTooltip;

		public bool onlyOverrideTooltipIfGift;

		public bool overrideCostToZeroIfGift;

		public override int GetDifficulty()
		{
			return 0;
		}
	}

	/// <summary>
	/// Contract for eating requirements: a daily update, a tooltip, a float difficulty per Eater,
	/// and whether the requirement changes with size.
	/// </summary>
	public interface EaterReq
	{
		void PreDaySummary(ObjectData o);

		string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown);

		float GetFloatDifficulty(Eater eater);

		bool ChangesWithSize();
	}
}
