/*
 * Holds the live set of prestige thoughts and keeps six lookup indexes plus a running total in
 * step with it. AddThought and Init file entries through Cache, which adds each entry to every
 * index and to sum. RemoveThought undoes the same steps and drops emptied buckets from most of the
 * indexes. Update acts only when the tick bucket changes: it runs the achievement check and
 * expires the thoughts filed under the new bucket number. The query methods read the indexes or
 * sum instead of scanning the set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PrestigeList : HashSet<PrestigeData> {

	AutoDictionary<int, HashSet<PrestigeData>> byTickBucket						= new AutoDictionary<int, HashSet<PrestigeData>>();
	AutoDictionary<int, HashSet<PrestigeData>> byGuest							= new AutoDictionary<int, HashSet<PrestigeData>>();
	AutoDictionary<string, HashSet<PrestigeData>> byThought					= new AutoDictionary<string, HashSet<PrestigeData>>();
	AutoDictionary<int, HashSet<PrestigeData>> byPointGenerator					= new AutoDictionary<int, HashSet<PrestigeData>>();
	AutoDictionary<string, HashSet<PrestigeData>> byCategory					= new AutoDictionary<string, HashSet<PrestigeData>>();
	AutoDictionary<string, HashSet<PrestigeData>> bySpec						= new AutoDictionary<string, HashSet<PrestigeData>>();

	private Model model;
	int sum;

	int lastTickBucket;

	/// <summary>
	/// Rebuilds the indexes and sum from entries already in the set. It also records the current
	/// bucket, so the first Update does not expire anything straight away.
	/// </summary>
	internal void Init( Model model ) {
		this.model = model;
		foreach ( PrestigeData pd in this ) {
			Cache( pd );
		}
		lastTickBucket = model.dateAndTimeData.GetTickBucket();
	}

	static bool prestigeDecorationsAndPaint1500;
	int achievementCounter = 0;
	public void Update() {
		int tickBucket = model.dateAndTimeData.GetTickBucket();
		if ( tickBucket != lastTickBucket ) {

			//check achievements
			CheckAchievements();

			// The bucket removed is the one just reached, not the one just left.
			RemoveThoughtsAssociatedWithTickBucket( tickBucket );
			lastTickBucket = tickBucket;
		}
	}

	public void AddThought( PrestigeData pd, bool createPointBubble ) {
		// A duplicate entry is ignored entirely: it is not indexed and causes no point change.
		if ( !Add( pd ) ) {
			return;
		}
		Cache( pd );

		if ( createPointBubble && pd.value != 0 ) {
			PointValueSet pointsEarned = new PointValueSet();
			// Negative values go to NegPrestige as a positive amount. For example, a value of -3
			// adds 3 NegPrestige and passes 60 as the final argument.
			if ( pd.value > 0 ) {
				pointsEarned[ PointType.Prestige ]	= pd.value;
			} else {
				pointsEarned[ PointType.NegPrestige ] = -pd.value;
			}
			model.playerData.resources.ChangePointsAt( pointsEarned, model.GetObjectByUID( pd.guestUID ).Get<Vector3>( Events.GetPosition ), 0, 20 * Mathf.Abs( pd.value ) );
		}
	}

	void RemoveThought( PrestigeData pd ) {
		Remove( pd );
		sum							-= pd.value;

		byTickBucket[ pd.tickBucket ].Remove( pd );
		byGuest[ pd.guestUID ].Remove( pd );
		byPointGenerator[ pd.pointGeneratorUID ].Remove( pd );
		byCategory[ pd.GetCategorySafe() ].Remove( pd );

		if ( pd.spec != null ) {
			bySpec[ pd.spec ].Remove( pd );
			if ( bySpec[ pd.spec ].Count == 0 ) {
				bySpec.Remove( pd.spec );
			}
		}

		byThought[ pd.thought ].Remove( pd );
		if ( byThought[ pd.thought ].Count == 0 ) {
			byThought.Remove( pd.thought );
		}
		if ( byPointGenerator[ pd.pointGeneratorUID ].Count == 0 ) {
			byPointGenerator.Remove( pd.pointGeneratorUID );
		}
		if ( byCategory[ pd.GetCategorySafe() ].Count == 0 ) {
			byCategory.Remove( pd.GetCategorySafe() );
		}
		if ( byGuest[ pd.guestUID ].Count == 0 ) {
			byGuest.Remove( pd.guestUID );
		}
	}

	public void Cache( PrestigeData pd ) {
		sum							+= pd.value;

		byTickBucket[ pd.tickBucket ].Add( pd );
		if ( pd.spec != null ) {
			bySpec[ pd.spec ].Add( pd );
		}
		byGuest[ pd.guestUID ].Add( pd );
		byPointGenerator[ pd.pointGeneratorUID ].Add( pd );
		byCategory[ pd.GetCategorySafe() ].Add( pd );
		byThought[ pd.thought ].Add( pd );
	}

	internal IEnumerable<PrestigeData> GetThoughtsAssociatedWithGuest( ObjectData o ) {
		HashSet<PrestigeData> guestPrestigeData;
		if ( byGuest.TryGetValue( o.uid, out guestPrestigeData ) ) {
			return guestPrestigeData;
		}
		return Enumerable.Empty<PrestigeData>();
	}

	public void RemoveThoughtsAssociatedWithTickBucket( int tickBucket ) {
		// The bucket is copied to a list first, because RemoveThought removes from this same set
		// while the loop is walking it.
		foreach ( PrestigeData pd in new List<PrestigeData>( byTickBucket[ tickBucket ] ) ) {
			RemoveThought( pd );
		}
	}

	internal int GetTargetPrestige() {
		return sum;
	}

	internal Dictionary<string,HashSet<PrestigeData>> GetGroupedThoughts() {
		return byThought;
	}

	public int GetCurrentViewRate( ObjectData viewed ) {
		HashSet<int> idsSeenViewed = new HashSet<int>();
		foreach ( PrestigeData pd in byPointGenerator[ viewed.uid ] ) {
			idsSeenViewed.Add( pd.guestUID );
		}
		if ( byGuest.Count == 0 ) {
			return 0;
		}
		// This is the share of guests with any thought who have one from this generator. For
		// example, 3 distinct guests out of 12 gives 100 × 3 / 12 = 25.
		return Mathf.RoundToInt( 100 * idsSeenViewed.Count / ((float)byGuest.Count) );
	}

	internal int GetPrestigeFromPointGenerators( IEnumerable<ObjectData> collection ) {
		return collection.Sum(
			( ObjectData o )=> {
			HashSet<PrestigeData> pointGeneratorPrestigeData;
			if ( byPointGenerator.TryGetValue( o.uid, out pointGeneratorPrestigeData ) )
			{
				// Generators with no entries add 0 to the total.
				return pointGeneratorPrestigeData.Sum( (PrestigeData p)=> p.value );
			}
			return 0;
		});
	}

	/// <summary>
	/// Empties the set, and also empties the visited-attraction and seen lists of every object that
	/// has a guest.
	/// </summary>
	internal void OnCreate( Model model ) {
		Clear();
		foreach ( ObjectData o in model.objects ) {
			if ( o.guest != null ) {
				o.guest.attractionsVisitedUID.Clear();
				o.guest.seen.Clear();
			}
		}
	}

	public AutoDictionary<string, HashSet<PrestigeData>> GetPrestigeByCategory() {
		return byCategory;
	}

	public int GetPrestigeBySpec( string spec ) {
		HashSet<PrestigeData> prestigeDataRelatedToSpec;
		if ( bySpec.TryGetValue( spec, out prestigeDataRelatedToSpec ) ) {
			return prestigeDataRelatedToSpec.Sum( (pd)=> pd.value );
		}
		return 0;
	}

	private void CheckAchievements() {
		// The decoration check runs on every sixth bucket change. The counter climbs from 0 to 5,
		// and the change that finds it at 5 resets it and runs the check.
		if ( achievementCounter < 5 ) {
			achievementCounter++;
		} else {
			achievementCounter = 0;

			HashSet<PrestigeData> decorationPrestige;
			// The flag is static, so once the 1500 threshold is met, no instance runs the check
			// again for the rest of the process.
			if ( prestigeDecorationsAndPaint1500 == false && byCategory.TryGetValue( "Decoration", out decorationPrestige ) ) {
				if ( decorationPrestige.Sum( (pd)=> pd.value ) >= 1500 ) {
					SingletonPrefab<Backbone>.instance.storefront.SetAchievement( "prestige_decorations_and_paint" );
					prestigeDecorationsAndPaint1500 = true;
				}
			}
		}
	}

}
