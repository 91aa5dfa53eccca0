/*
 * Holds static lookup data for info bubbles. An ordered list pairs each aquascaping category with
 * an optional DLC tag, a type string and two counting delegates, and a set of shared string keys
 * sits alongside it. Each list entry binds methods from TankData or from the AnimalStats nested
 * types. Callers can walk the list and run both delegates for an animal and an object without
 * branching per category. All delegates and strings are assigned in static field initializers, so
 * they are set before the class is first used.
 */
using System;
using System.Collections.Generic;

namespace InfoBubbleComponents
{
    /// <summary>
    /// Inside this namespace the name Type resolves to this class rather than System.Type, so code
    /// here that needs the reflection type must qualify it. Every field is public, static and not
    /// readonly, so any code can reassign the list or a key. Several keys differ from their field
    /// names, for example Heating holds "lowHeating" and ViewRate holds "ViewPercentage", so
    /// comparisons see the string value, not the field name.
    /// </summary>
    public static class Type
    {
        #region REQ AND HOW MANY NEW
        //LIST FOR EASIER USES BUT USES MORE MEMORY
        public static List<AquascapingDataSet> aquascapingDataSets = new List<AquascapingDataSet>()
        {
            new AquascapingDataSet(){
            // The plant, rock and cave entries carry a null dlc and literal type strings, while
            // every later entry reads both values from the matching AnimalStats Is member.
            dlc = null,
            type = "plant",
            GetReq = TankData.CountLikesPlant,
            GetHowMany = TankData.CountHowManyPlant,
            },
            
            new AquascapingDataSet(){
            dlc = null,
            type = "rock",
            GetReq = TankData.CountLikesRock,
            GetHowMany = TankData.CountHowManyRock,
            },

            new AquascapingDataSet(){
            dlc = null,
            type = "cave",
            GetReq = TankData.CountLikesCave,
            GetHowMany = TankData.CountHowManyCave,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsBogwood.Dlc,
            type = AnimalStats.IsBogwood.Type,
            GetReq = AnimalStats.LikesBogwood.CountLikesBogwood,
            GetHowMany = AnimalStats.LikesBogwood.CountHowManyBogwood,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsFloatingCover.Dlc,
            type = AnimalStats.IsFloatingCover.Type,
            GetReq = AnimalStats.LikesFloatingCover.CountLikes,
            GetHowMany = AnimalStats.LikesFloatingCover.CountHowMany,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsFluffyFoliage.Dlc,
            type = AnimalStats.IsFluffyFoliage.Type,
            GetReq = AnimalStats.LikesFluffyFoliage.CountLikes,
            GetHowMany = AnimalStats.LikesFluffyFoliage.CountHowMany,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsFlatSurface.Dlc,
            type = AnimalStats.IsFlatSurface.Type,
            GetReq = AnimalStats.LikesFlatSurface.CountLikes,
            GetHowMany = AnimalStats.LikesFlatSurface.CountHowMany,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsVerticalSurface.Dlc,
            type = AnimalStats.IsVerticalSurface.Type,
            GetReq = AnimalStats.LikesVerticalSurface.CountLikes,
            GetHowMany = AnimalStats.LikesVerticalSurface.CountHowMany,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsGrass.Dlc,
            type = AnimalStats.IsGrass.Type,
            GetReq = AnimalStats.LikesGrass.CountLikesGrass,
            GetHowMany = AnimalStats.LikesGrass.CountHowManyGrass,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsDen.Dlc,
            type = AnimalStats.IsDen.Type,
            GetReq = AnimalStats.LikesDen.CountLikesDen,
            GetHowMany = AnimalStats.LikesDen.CountHowManyDen,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsPebbles.Dlc,
            type = AnimalStats.IsPebbles.Type,
            GetReq = AnimalStats.LikesPebbles.CountLikesPebbles,
            GetHowMany = AnimalStats.LikesPebbles.CountHowManyPebbles,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsEnrichment.Dlc,
            type = AnimalStats.IsEnrichment.Type,
            GetReq = AnimalStats.LikesEnrichment.CountLikes,
            GetHowMany = AnimalStats.LikesEnrichment.CountHowMany,
            },
            new AquascapingDataSet(){
            dlc = AnimalStats.IsIce.Dlc,
            type = AnimalStats.IsIce.Type,
            GetReq = AnimalStats.LikesIce.CountLikes,
            GetHowMany = AnimalStats.LikesIce.CountHowMany,
            }
        };
        #endregion

        //a shorthand list
        public static string
            Capacity = "Capacity",
            Mechanical = "Mechanical",
            Skimming = "Skimming",
            NitrateReacting = "NitrateReacting",
            UV = "UV",
            Mood = "Mood",
            WaterQuality = "waterQuality",
            Heating = "lowHeating",
            Chilling = "lowChilling",
            Superchilled = "lowSuperchilled",
            TooSuperchilled = "highSuperchilled",
            Disconnected = "Disconnected",
            Points = "Points",
            Accessible = "Accessible",
            BlockedAccessEfficiency = "BlockedAccessEfficiency",
            Coral = "Coral",
            Lighting = "Lighting",
            RiskOfDeath = "RiskOfDeath",
            ViewRate = "ViewPercentage",
            WrongWater = "WrongWater",
            LowAcid = "lowAcid",
            LowAlkaline = "lowAlkaline",
            TooMuchAcid = "tooMuchAcid",
            TooMuchAlkaline = "tooMuchAlkaline",
            LandCapacity = "landCapacity",
            PerchCapacity = "perchCapacity",
            LowAirConditioning = "lowAirConditioning",
            LowAbyssal = "lowAbyssal"
            ;
    }

    /// <summary>
    /// One row of the aquascaping table; it has no constructor, so fields are set by object
    /// initializers and any field left out stays null.
    /// </summary>
    public class AquascapingDataSet
    {
        /// <summary>
        /// dlc is null for the first three entries in Type.aquascapingDataSets; type names the
        /// category that the two delegates count.
        /// </summary>
        public string
            dlc,
            type;
        /// <summary>
        /// Takes the animal's stats and an object's data and returns an int; the list binds it to
        /// the CountLikes methods of each category.
        /// </summary>
        public Func<AnimalStats, ObjectData, int> GetReq;
        /// <summary>
        /// Takes the same inputs as GetReq plus a bool, which the bound method receives unchanged,
        /// and returns an int; the list binds it to the CountHowMany methods of each category.
        /// </summary>
        public Func<AnimalStats, ObjectData, bool, int> GetHowMany;
    }
}
