/*
 * Defines behavioural and environmental care requirements for animals as nested CareRequirement
 * subclasses of AnimalStats. Most of them follow one pattern: GetBonus inspects the host tank or
 * counts tankmates through CountTankmatesThatSatisfy, and returns a penalty when the need is unmet
 * or 0 otherwise. IsFullyMet and ShowIf compare that result with 0 or with the class's Bonus.
 * GetSticker passes Show and ShowIf as delegates to shared sticker builders. The two coral eaters
 * instead act in PreDaySummary, where they may fire an EatObject event on one tankmate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class AnimalStats
{
	public partial class DislikesLights : CareRequirement
	{
		/// <summary>
		/// Penalty applied whenever the host tank has any lighting at all; the amount of light
		/// above zero does not change it.
		/// </summary>
		private static float Bonus = -0.5f;
		
		public override float	GetBonus(ObjectData o)
		{
			// Animals without a host object take no penalty here, which also keeps the tank lookup
			// below from being reached.
			if(o.hosting.hostObject == null)
			{
				return 0;
			}
			
			if(o.hosting.hostObject.tank.GetLighting() <= 0)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// Show and ShowIf are handed over as delegates; ShowIf is true only while GetBonus
			// returns the penalty, and Show prints the tank's current lighting level in the
			// negative colour.
			return GetStickerShowOnly(o, "dislikesLights", Show, ShowIf, "dislikesLightsSticker", 25);
		}
		private string Show(ObjectData o) => ExtensionMethods.ColoriseText(o.hosting.hostObject.tank.GetLighting().ToString(), negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => 0;
		public override string GetCauseOfDeath() => SS.Get("tooMuchLightDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("dislikesLights"));
	}
	
	public class DislikesConspecifics : CareRequirement
	{
		private static float Bonus = -0.4f;
		/// <summary>
		/// With Req 2 the penalty starts once CountTankmatesThatSatisfy reports two matching
		/// objects; a count of one gives no penalty.
		/// </summary>
		private static int Req = 2;
		
		public override string	customNameCode
		{
			get
			{
				return "dislikesConspecificsName";
			}
		}
		public override float	GetBonus(ObjectData o)
		{
			if(GetHowMany(o) < Req)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		/// <summary>
		/// Matches on specId, so only objects of exactly this species count; DislikesCongeners
		/// below uses a broader, tag-based match.
		/// </summary>
		public int	GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, other => other.specId == o.specId);
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// The species' own localised name is passed as an extra text argument for the sticker.
			return GetStickerShowOnly(o, "dislikesConspecifics", Show, ShowIf, "dislikesConspecificsSticker", SS.Get(spec.id), 26);
		}
		/// <summary>
		/// Shows only a warning mark, not a count.
		/// </summary>
		private string Show(ObjectData o) => ExtensionMethods.ColoriseText("!", negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override string GetCauseOfDeath() => SS.Get("fightingConspecificsDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("dislikesConspecifics"));
	}
	
	public class Greedy : CareRequirement
	{
		/// <summary>
		/// Multiplier 1.33 and percentMore 33 express the same increase in two forms; neither is
		/// derived from the other, so changing one does not update the other.
		/// </summary>
		public static float	Multiplier = 1.33f;
		
		private int percentMore = 33;
		
		public override string	customNameCode
		{
			get
			{
				return "greedyName";
			}
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// The sticker text is filled from percentMore, not from Multiplier.
			return new StickerData("greedy", null, SS.Get("greedySticker", percentMore), 27);
		}
		public override int	GetDifficulty() => 2;
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("greedy"));
	}
	public class Wimp : CareRequirement
	{
		private static float Bonus = -0.4f;
		/// <summary>
		/// Req 1 means a single bully among the tankmates is enough to trigger the penalty.
		/// </summary>
		private static int Req = 1;
		
		public override float	GetBonus(ObjectData o)
		{
			if(GetHowMany(o) < Req)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		/// <summary>
		/// Counts tankmates whose stats have a non-null bully entry; the same count is what Show
		/// prints.
		/// </summary>
		public int	GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, stat => stat.bully != null);
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerShowOnly(o, "wimp", Show, ShowIf, "wimpSticker", 28);
		}
		private string Show(ObjectData o) => ExtensionMethods.ColoriseText(GetHowMany(o).ToString(), negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override string GetCauseOfDeath() => SS.Get("bulliedDeath");
		
		public override void	UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("wimp"));
	}
	public class Bully : CareRequirement
	{
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("bully", null, SS.Get("bullySticker"), 28);
		public override void	UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("bully"));
	}
	public class DislikesCongeners : CareRequirement
	{
		private static float Bonus = -0.4f;
		private static int Req = 2;
		
		public override string	customNameCode
		{
			get
			{
				return "dislikesCongenersName";
			}
		}
		public override float	GetBonus(ObjectData o)
		{
			if(GetHowMany(o) < Req)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		/// <summary>
		/// Matches on the second tag of each spec. Tankmates with fewer than two tags are skipped
		/// by the Count guard, but the animal's own spec is indexed at tags[1] without a guard, so
		/// this requirement needs a spec with at least two tags; GetSticker relies on the same.
		/// </summary>
		public int	GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, other => other.GetSpec().tags.Count > 1 && other.GetSpec().tags[1] == o.GetSpec().tags[1]);
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerShowOnly(o, "dislikesCongeners", Show, ShowIf, "dislikesCongenersSticker", SS.Get(spec.tags[1]), 29);
		}
		/// <summary>
		/// Displays one less than the count, e.g. a count of 3 shows 2.
		/// </summary>
		private string Show(ObjectData o) => ExtensionMethods.ColoriseText((GetHowMany(o) - 1).ToString(), negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override int GetDifficulty() => 2;
		public override string GetCauseOfDeath() => SS.Get("fightingCongenersDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("dislikesCongeners"));
	}
	public class StonyCoralEater : CareRequirement, EaterReq
	{	
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// Returns no sticker; GetTooltip supplies a fixed localised text for this eater.
			return null;
		}
		public	string	GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown)
		{
			return SS.Get("stonyCoralEaterSticker");
		}
		public override void PreDaySummary(ObjectData o)
		{
			// Candidates are tankmates that are animals and whose stats have an isStonyCoral
			// entry.
			var canEat = GetTankmatesThatSatisfy(o, otherObj => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isStonyCoral != null));
			// Each candidate gets its own roll against the eat chance. The first success fires
			// EatObject and the break ends the loop, so at most one coral is eaten per call, and
			// none if every roll fails. Example: with an eat chance of 0.3 and three corals, all
			// three rolls fail 0.7 × 0.7 × 0.7 = 0.343 of the time.
			foreach(var e in canEat)
			{
				if(o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance())
				{
					o.Do(Events.EatObject, e);
					break;
				}
			}
		}
		/// <summary>
		/// Constant difficulty, independent of the eater passed in.
		/// </summary>
		public float	GetFloatDifficulty(Eater eater)
		{
			return 0.51f;
		}
		public bool	ChangesWithSize()
		{
			return false;
		}
	}
	public class IsStonyCoral : CareRequirement
	{
		/// <summary>
		/// value only feeds the sticker text; nothing else in this class reads it.
		/// </summary>
		public int value = 5;
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return new StickerData("stonyCoral", null, SS.Get("stonyCoralSticker", value), 25);
		}
		public override void	UpdateSearchTags(ObjectSpec spec)
		{
			spec.AddSearchTag(SS.Get("stonyCoral"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}
	
	public class SoftCoralEater : CareRequirement, EaterReq
	{	
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return null;
		}
		public	string	GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown)
		{
			return SS.Get("softCoralEaterSticker");
		}
		public override void PreDaySummary(ObjectData o)
		{
			// Same single-meal loop as StonyCoralEater, with candidates limited to animals whose
			// stats have isSoftCoral.
			var canEat = GetTankmatesThatSatisfy(o, otherObj => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isSoftCoral != null));
			foreach(var e in canEat)
			{
				if(o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance())
				{
					o.Do(Events.EatObject, e);
					break;
				}
			}
		}
		public float	GetFloatDifficulty(Eater eater)
		{
			// When the same eater also eats stony coral, this class contributes 0, so such an
			// eater gets 0.51 from StonyCoralEater and nothing extra from here.
			if(eater.stonyCoralEater != null)
			{
				return 0;
			}
			else
			{
				return 0.51f;
			}
		}
		public bool	ChangesWithSize()
		{
			return false;
		}
	}
	public class IsSoftCoral : CareRequirement
	{
		public int value = 3;
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return new StickerData("softCoral", null, SS.Get("softCoralSticker", value), 25);
		}
		public override void UpdateSearchTags(ObjectSpec spec)
		{
			spec.AddSearchTag(SS.Get("softCoral"));
			spec.AddSearchTag(SS.Get("invertebrate"));
		}
	}
	
	public class LikesSoftCoral : CareRequirement
	{
		/// <summary>
		/// value is both the minimum soft coral count and the number shown in the sticker.
		/// </summary>
		public int value = 1;
		private static float Bonus = -0.2f;
		public override float	GetBonus(ObjectData o)
		{
			// Inverted from the Dislikes classes: the penalty applies when there are too few
			// matching tankmates, e.g. value 1 and no soft coral gives -0.2.
			if(GetHowMany(o) < value)
			{
				return Bonus;
			}
			else
			{
				return 0;
			}
		}
		public int	GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, stats => stats.isSoftCoral != null);
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerReqXofYNew(o, "softCoral", GetHowMany, value, "likesSoftCoralSticker", value.ToString(), 17);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public override int GetDifficulty() => 2;
		public override string GetCauseOfDeath() => SS.Get("lackOfDeathsoftCoral");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("searchLikessoftCoral"));
	}
	public class LikesAnemone : CareRequirement
	{
		/// <summary>
		/// With the default value 0, GetHowMany is never below it, so GetBonus always returns 0
		/// unless value is raised.
		/// </summary>
		public int value = 0;
		
		private static float Bonus = -0.2f;
		
		public PlusPrestige plusPrestige;
		
		public override float	GetBonus(ObjectData o)
		{
			if(GetHowMany(o) >= value)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		
		public int	GetHowMany(ObjectData o) => CountTankmatesThatSatisfy(o, stats => stats.isAnemone != null);

		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerReqXofYPlusPrestige(o,"anemone",	GetHowMany,	value,	"likesAnemoneSticker",	value.ToString(),	plusPrestige, 38);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		/// <summary>
		/// Difficulty is half the required count, rounded down by integer division but at least 1:
		/// value 1 gives 1, value 5 gives 2, value 0 gives 0.
		/// </summary>
		public override int GetDifficulty()
		{
			if(value == 0)
			{
				return 0;
			}
			return Mathf.Max(1, value / 2);
		}

		/// <summary>
		/// Extra prestige is all or nothing: plusPrestige.value once the anemone count reaches
		/// plusPrestige.min, otherwise 0. A null object or a missing plusPrestige also gives 0.
		/// </summary>
		public override int	GetBonusPrestige(ObjectData o, ObjectSpec spec)
		{
			if(plusPrestige == null || o == null)
			{
				return 0;
			}
			if(GetHowMany(o) >= plusPrestige.min)
			{
				return plusPrestige.value;
			}
			return 0;
		}

		public override void	UpdateSearchTags(ObjectSpec spec)
		{
			spec.AddSearchTag(SS.Get("likesAnemoneSearch"));
		}
	}
	public class ActiveSwimmer : CareRequirement
	{
		/// <summary>
		/// Required tank volume is the animal's current size times this multiplier, e.g. size 3
		/// needs 18.
		/// </summary>
		public int multiplier = 6;
		
		private static float Bonus = -0.4f;
		public override float	GetBonus(ObjectData o)
		{
			if(o.hosting.hostObject == null)
			{
				return 0;
			}
			
			// The check uses current size, so the requirement rises as the animal grows and may
			// stop being met without any change to the tank.
			if(o.hosting.hostObject.tank.GetVolume() < o.animal.size * multiplier)
			{
				return Bonus;
			}
			else
			{
				return 0f;
			}
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			if(o == null)
			{
				// Without an object only the spec is known, so the sticker shows the need at
				// starting size, or a range up to max size when the spec has more than one growth
				// stage.
				var toShow = spec.animal.startingSize * multiplier;
				if(spec.animal.stages.Count > 1)
				{
					var end = spec.animal.GetMaxSize() * multiplier;
					return new StickerData("activeSwimmer", "{0}-{1}".Insert(toShow, end), SS.Get("activeSwimmerStickerGrower", toShow, end), 31);
				}
				else
				{
					return new StickerData("activeSwimmer", toShow, SS.Get("activeSwimmerSticker", toShow), 31);
				}
			}
			else
			{
				// Fully grown animals get a single figure; growing ones get both the current need
				// and the need at max size.
				if(o.animal.IsFullyGrown())
				{
					return GetStickerShowNegOnly(o, "activeSwimmer", Show, ShowIf, "activeSwimmerSticker", (o.animal.size* multiplier).ToString(), 31);
				}
				else
				{
					return GetStickerShowNegOnlySpecifyNotMet(o, "activeSwimmer", Show, ShowIf, "activeSwimmerStickerGrower", "activeSwimmerStickerNotMet",
					(o.animal.size * multiplier).ToString(), (o.GetSpec().animal.GetMaxSize() * multiplier).ToString(), 31);
				}
			}
		}
		private string Show(ObjectData o)
		{
			if(o == null)
			{
				return string.Empty;
			}
			if(o.hosting.hostObject == null)
			{
				return string.Empty;
			}
			// Prints volume/needed in the negative colour when the tank is short, e.g. 12/18, and
			// otherwise only the needed figure in the positive colour.
			var volume = o.hosting.hostObject.tank.GetVolume();
			var needed = o.animal.size * multiplier;
			if(volume < needed)
			{
				return ExtensionMethods.ColoriseText("{0}/{1}".Insert(volume, needed), negColor);
			}
			return ExtensionMethods.ColoriseText(needed.ToString(), posColor);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override string GetCauseOfDeath() => SS.Get("noRoomToSwimDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("activeSwimmer"));
	}
	
	public class ActiveFlyer : CareRequirement
	{
		public int multiplier = 6;
		
		private static float Bonus = -0.4f;
		public override float	GetBonus(ObjectData o)
		{
			// No penalty when there is no host or the model has no air volume, so this requirement
			// has no effect in games without that feature.
			if(o.hosting.hostObject == null || !o.model.IsAirVolumePresent())
			{
				return 0;
			}
			
			if(o.hosting.hostObject.tank.GetAirVolume() < o.animal.size * multiplier)
			{
				return Bonus;
			}
			else
			{
				return 0f;
			}
		}

		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// The same air volume check hides the sticker entirely; ModelThread.model is used here
			// because o can be null.
			if(!ModelThread.model.IsAirVolumePresent())
			{
				return null;
			}
			if(o == null)
			{
				var toShow = spec.animal.startingSize * multiplier;
				if(spec.animal.stages.Count > 1)
				{
					var end = spec.animal.GetMaxSize() * multiplier;
					return new StickerData("activeFlyer", "{0}-{1}".Insert(toShow, end), SS.Get("activeFlyerStickerGrower", toShow, end), 31);
				}
				else
				{
					return new StickerData("activeFlyer", toShow, SS.Get("activeFlyerSticker", toShow), 31);
				}
			}
			else
			{
				if(o.animal.IsFullyGrown())
				{
					return GetStickerShowNegOnly(o, "activeFlyer", Show, ShowIf, "activeFlyerSticker", (o.animal.size * multiplier).ToString(), 31);
				}
				else
				{
					return GetStickerShowNegOnlySpecifyNotMet(o, "activeFlyer", Show, ShowIf, "activeFlyerStickerGrower", "activeFlyerStickerNotMet",
					(o.animal.size * multiplier).ToString(), (o.GetSpec().animal.GetMaxSize() * multiplier).ToString(), 31);
				}
			}
		}
		private string Show(ObjectData o)
		{
			if(o == null)
			{
				return string.Empty;
			}
			if(o.hosting.hostObject == null)
			{
				return string.Empty;
			}
			// Same display rule as ActiveSwimmer.Show, but measured against the tank's air volume
			// instead of its water volume.
			var volume = o.hosting.hostObject.tank.GetAirVolume();
			var needed = o.animal.size * multiplier;
			if(volume < needed)
			{
				return ExtensionMethods.ColoriseText("{0}/{1}".Insert(volume, needed), negColor);
			}
			return ExtensionMethods.ColoriseText(needed.ToString(), posColor);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override string GetCauseOfDeath() => SS.Get("noRoomToFlyDeath");
		/// <summary>
		/// Tags depend on ModInfo.IsAirVolumeInstalled rather than on the model check used by
		/// GetBonus and GetSticker.
		/// </summary>
		public override void UpdateSearchTags(ObjectSpec spec) {if(ModInfo.IsAirVolumeInstalled()) spec.AddSearchTag(SS.Get("activeFlyer"));}
	}
	
	public class IsTropical : CareRequirement
	{
		private static float Bonus = -1f;
		public override string	notMetCode
		{
			get
			{
				return "tropicalStickerNotMet";
			}
		}
		
		public override float	GetBonus(ObjectData o)
		{
			if(o.hosting.hostObject == null)
			{
				return 0;
			}
			
			// The penalty scales with missing heating: heating 0.25 gives Clamp01(0.75) × -1 =
			// -0.75. Heating of 1 or more gives 0, and negative heating is clamped to the full -1.
			float heating = o.hosting.hostObject.tank.GetHeatingPercentage();
			return Mathf.Clamp01(1 - heating) * Bonus;
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerShowOnly(o, "heating", Show, ShowIf, "tropicalSticker", 5);
		}
		private string Show(ObjectData o)
		{
			if(o == null)
			{
				return string.Empty;
			}
			var host = o.hosting.hostObject;
			if(host == null)
			{
				return string.Empty;
			}
			return ExtensionMethods.ColoriseText(host.tank.GetHeatingXofY(), negColor);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0f;
		/// <summary>
		/// ShowIf tests for any negative value rather than equality with Bonus because the penalty
		/// here can be partial.
		/// </summary>
		public bool ShowIf(ObjectData o) => GetBonus(o) < 0;
		public override int GetDifficulty() => 0;
		public override string GetCauseOfDeath() => SS.Get("waterTooColdDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("tropical"));
	}
	public class IsColdwater : CareRequirement
	{
		/// <summary>
		/// The two flags set the acceptable chilling band in GetBonus and pick the sticker, but
		/// only when the model has superchilled content; otherwise GetBonus and GetSticker ignore
		/// them.
		/// </summary>
		public bool canLiveInColdwater = true;
		public bool canLiveInSuperchilled = false;
		private static float Bonus = -1f;
		public override string notMetCode => "coldwaterStickerNotMet";
		
		public override float	GetBonus(ObjectData o)
		{
			if(o.hosting.hostObject == null)
			{
				return 0;
			}
			var chilling = o.hosting.hostObject.tank.GetChillingPercentage();
			// minHeat is 2 only for animals that cannot live in coldwater while superchilled is
			// present. maxHeat is 2 only for animals that cannot live in superchilled while it is
			// present, and otherwise there is no upper bound.
			var minHeat = canLiveInColdwater || !ModelThread.model.IsSuperchilledPresent() ? 1f : 2f;
			var maxHeat = canLiveInSuperchilled || !ModelThread.model.IsSuperchilledPresent() ? float.MaxValue : 2f;
			// Too little chilling costs 0.2 plus 0.8 per missing unit. With minHeat 1 and chilling
			// 0.5, that gives 0.2 + 0.4 = 0.6, so -0.6. With minHeat 2 and chilling 1, the value
			// clamps to 1, so -1.
			if(chilling < minHeat)
			{
				return Mathf.Clamp01(0.2f + 0.8f * (minHeat - chilling)) * Bonus;
			}
			// Too much chilling uses the same shape measured from 2, the only finite maxHeat:
			// chilling 2 gives -0.2, and chilling 2.5 gives -0.6.
			if(chilling >= maxHeat)
			{
				return Mathf.Clamp01(0.2f + 0.8f * (chilling - 2)) * Bonus;
			}
			return 0;
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// Without superchilled in the model the plain coldwater sticker is always used. With
			// it, both flags give the combined sticker, superchilled alone gives the superchilled
			// one, and coldwater alone falls through to the plain one.
			if(!ModelThread.model.IsSuperchilledPresent())
			{
				return GetStickerShowOnly(o, "chilling", Show, ShowIf, "coldwaterSticker", 5);
			}
			if(canLiveInColdwater && canLiveInSuperchilled)
			{
				return GetStickerShowOnly(o, "coldwatersuperchilled", Show, ShowIf, "coldwatersuperchilledSticker", 5);
			}
			if(canLiveInSuperchilled)
			{
				return GetStickerShowOnly(o, "superchilled", Show, ShowIf, "superchilledSticker", 5);
			}
			return GetStickerShowOnly(o, "chilling", Show, ShowIf, "coldwaterSticker", 5);
		}
		private string Show(ObjectData o)
		{
			if(o == null)
			{
				return string.Empty;
			}
			var host = o.hosting.hostObject;
			if(host == null)
			{
				return string.Empty;
			}
			return ExtensionMethods.ColoriseText(host.tank.GetChillingXofY(), negColor);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0f;
		public bool ShowIf(ObjectData o) => GetBonus(o) < 0;
		public override int GetDifficulty()
		{
			// Only the superchilled-only case counts as harder.
			if(canLiveInSuperchilled && !canLiveInColdwater)
			{
				return 2;
			}
			return 0;
		}
		public override string GetCauseOfDeath()
		{
			// Uses ModInfo's DLC check rather than the model check used in GetBonus, so the two
			// conditions are evaluated separately.
			if(!ModInfo.IsSuperchilledDLCInstalled() || (canLiveInColdwater && canLiveInSuperchilled))
			{
				return SS.Get("waterTooHotDeath");
			}
			if(canLiveInColdwater)
			{
				return SS.Get("coldwaterDeath");
			}
			return SS.Get("superchilledDeath");
		}
		
		public override void UpdateSearchTags(ObjectSpec spec)
		{
			if(ModInfo.IsSuperchilledDLCInstalled())
			{
				if(canLiveInColdwater)
				{
					spec.AddSearchTag(SS.Get("coldwater"));
				}
				if(canLiveInSuperchilled)
				{
					spec.AddSearchTag(SS.Get("superchilledSearch"));
				}
			}
			else
			{
				spec.AddSearchTag(SS.Get("coldwater"));
			}
		}
	}
	public class DislikesFoodCompetitors : CareRequirement
	{
		private static float Bonus = -0.2f;
		public override string	customNameCode
		{
			get
			{
				return "dislikesFoodCompetitorsName";
			}
		}
		
		public override float	GetBonus(ObjectData o)
		{
			if(GetHowMany(o) != 0)
			{
				return Bonus;
			}
			else
			{
				return 0;
			}
		}
		public int	GetHowMany(ObjectData o)
		{
			// The food type comes from the animal itself; tankmates are compared on their stats'
			// eats.item.
			var eats = o.animal.GetFoodType();
			// Same-species tankmates are excluded, so only other species eating the same item
			// count; any count above 0 gives the full -0.2.
			return CountTankmatesThatSatisfy(o, other => other.specId != o.specId && CheckSatisfies(other, stat => stat.eats != null && stat.eats.item == eats));
		}
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			// Requires the spec's stats to have an eats entry, since its item is read for the
			// sticker text.
			return GetStickerShowOnly(o, "dislikesFoodCompetitors", Show, ShowIf, "dislikesFoodCompetitors", SS.Get(spec.animal.stats.eats.item), 34);
		}
		private string Show(ObjectData o) => ExtensionMethods.ColoriseText(GetHowMany(o).ToString(), negColor);
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0f;
		public bool ShowIf(ObjectData o) => GetBonus(o) == Bonus;
		public override string GetCauseOfDeath() => SS.Get("foodCompetitionDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("dislikesFoodCompetitorsSearch"));
	}
	public class LikesRocks : CareRequirement
	{
		private static float Bonus = -0.2f;
		
		public int value = 1;

		public PlusPrestige plusPrestige;

		public override float	GetBonus(ObjectData o)
		{
			// Unlike most requirements here, an animal with no host takes the penalty rather than
			// being exempt; whether the need is met is decided by the tank from the two counting
			// functions.
			if(o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesRock, TankData.CountHowManyRock))
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		
		/// <summary>
		/// Both overloads ignore their argument and return value; they are passed to
		/// AquascapingSticker as delegates, one taking an object and one a spec.
		/// </summary>
		public int	CalculateReq(ObjectData o) => value;
		public int	CalculateReq(ObjectSpec spec) => value;
		
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return AquascapingSticker("rock", spec, o, CalculateReq, CalculateReq, IsFullyMet, plusPrestige, TankData.CountLikesRock, TankData.CountHowManyRock, 16);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		public override string GetCauseOfDeath() => SS.Get("lackOfRockDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("searchRockLover"));

		public override int	GetDifficulty()
		{
			// Up to 2 the difficulty equals value. Above that it is 1 + (value - 1) raised to the
			// shared aquascaping power, rounded, e.g. value 3 gives round(1 + 2^power).
			if(value <= 2)
			{
				return value;
			}
			return Mathf.RoundToInt(1 + Mathf.Pow(value - 1, Parameters.values.aquascapingPrestigePower));
		}

		public override int	GetBonusPrestige(ObjectData o, ObjectSpec spec)
		{
			return GetBonusPrestigeAquascaping(o, plusPrestige, TankData.CountLikesRock, TankData.CountHowManyRock);
		}

		public override string GetBonusString(ObjectData o)
		{
			// Returns a not-met message while the rock need is unmet, and null once it is met.
			if(!IsFullyMet(o))
			{
				return SS.Get("aquascapingNotMet", "rock");
			}
			return null;
		}
	}
	
	public class IsRock : CareRequirement
	{
		public int	value = 1;
		
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) => new StickerData("rock", value, SS.Get("isAquascapingSticker", value, SS.Get("aquarock"), "rock"), 16);
		public override int GetDifficulty() => 0;
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag(SS.Get("aquarock"));
	}

	public class Communal : CareRequirement
	{
		public int value = 0;

		private static float Bonus = -0.2f;

		public PlusPrestige plusPrestige;

		public override float GetBonus(ObjectData o)
		{
			if(GetHowMany(o) >= value)
			{
				return 0;
			}
			else
			{
				return Bonus;
			}
		}
		
		public int GetHowMany(ObjectData o)
		{
			// The set starts with the animal's own spec so its own species never counts. It grows
			// inside the predicate, so each further species is counted once: two tankmates of
			// species A and one of species B give 2. The set is new on every call.
			var species = new HashSet<ObjectSpec>();
			species.Add(o.GetSpec());
			
			return CountTankmatesThatSatisfy(o, other =>
			{
				// The species check runs before the animal check, and only mobile animals reach
				// the Add, so a species is recorded only when it is counted.
				if(species.Contains(other.GetSpec())) return false;
				if(other.animal == null || other.immobile != null) return false;
				
				species.Add(other.GetSpec());
				
				return true;
			});
		}
		
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerReqXofYPlusPrestige(o,"communal",		GetHowMany,	value,	"communalSticker",	value.ToString(),	plusPrestige, 38);
		}

		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		
		/// <summary>
		/// Same difficulty formula as LikesAnemone: value 4 gives 2, and any value of 1 to 3 gives
		/// 1.
		/// </summary>
		public override int	GetDifficulty()
		{
			if(value == 0)
			{
				return 0;
			}
			return Mathf.Max(1, value / 2);
		}
		
		public override int	GetBonusPrestige(ObjectData o, ObjectSpec spec)
		{
			if(plusPrestige == null || o == null)
			{
				return 0;
			}
			if(GetHowMany(o) >= plusPrestige.min)
			{
				return plusPrestige.value;
			}
			return 0;
		}

		public override void	UpdateSearchTags(ObjectSpec spec)
		{
			spec.AddSearchTag(SS.Get("communalSearch"));
		}
	}

	public partial class Light : CareRequirement
	{
		/// <summary>
		/// Required lighting level; each point below it adds one more multiple of Bonus.
		/// </summary>
		public int value = 6;

		public override float GetBonus(ObjectData o)
		{
			if(o.hosting.hostObject == null)
			{
				return 0;
			}
			
			// The penalty grows with the shortfall: lighting 4 against value 6 gives diff -2 and a
			// result of Bonus × -2. At or above the value the result is 0.
			float diff = GetHowMany(o) - value;
			if(diff < 0)
			{
				return Bonus * diff;
			}
			else
			{
				return 0;
			}
		}
		
		private int GetHowMany(ObjectData o)
		{
			if(o.hosting.hostObject != null)
			{
				return o.hosting.hostObject.tank.GetLighting();
			}
			else
			{
				return 0;
			}
		}
		
		public override StickerData	GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
		{
			return GetStickerReqXofYNew(o, "light", GetHowMany, value, "lightSticker", string.Empty, 12);
		}
		public override bool IsFullyMet(ObjectData o) => GetBonus(o) == 0;
		/// <summary>
		/// Integer division: value 4 gives 1, value 6 gives 2, value 10 gives 3.
		/// </summary>
		public override int	GetDifficulty() => value / 5 + 1;
		public override string GetCauseOfDeath() => SS.Get("lackOfLightDeath");
		public override void UpdateSearchTags(ObjectSpec spec) => spec.AddSearchTag("needsLights");
	}
}
