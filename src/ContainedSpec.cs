/*
 * Holds the shoal size and optional movement specs for objects placed inside a container. Load
 * fills in defaults, loads the movement specs, and reads the sand material's scale and magnitude
 * into statics once. It also drops the land and fly specs when their DLC is absent. CreateData
 * attaches ContainedData and the data of each movement spec that is present.
 */
using UnityEngine;

[RequiredByChild(typeof(ContainedData))]
public class ContainedSpec : AbstractObjectSpec
{
	public static float sandScale;
	public static float sandMag;

	public AdvancedSpotMovementSpec advancedSpotMovement;
	public EelMovementSpec eelMovement;
	public SnakeMovementSpec snakeMovement;
	public HeldSpec held;
	
	public StaySpec stay;
	public LandMovementSpec landMovement;
	public FlyMovementSpec flyMovement;

	public int shoalSize;
	
	public override void Load(ObjectSpec spec)
	{
		// A shoal size of 0 is treated as a single instance.
		if (shoalSize == 0) { shoalSize = 1; }

		// The land and fly specs are loaded separately below, after their DLC checks.
		foreach (AbstractObjectSpec o in new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay })
		{
		    if (o != null) { o.Load(spec); }
		}
		
		// These statics are shared by every spec and read only while still 0; GetHeightOfSand uses
		// them.
		if (sandScale == 0)
		{
			sandScale = SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Sand"].GetFloat("_Scale");
			sandMag = SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Sand"].GetFloat("_Magnitude");
		}

		if (!ModInfo.IsLandDLCInstalled())
		{
			// Once nulled, CreateData also skips it, so no land movement data is created.
			landMovement = null;
		}
		else if (landMovement != null)
		{
			landMovement.Load(spec);
		}

		if (!ModInfo.IsFlyDLCInstalled())
		{
			flyMovement = null;
		}
		else if (flyMovement != null)
		{
			flyMovement.Load(spec);
		}
	}

	public override void CreateData(ObjectData o)
	{
		if (o.contained == null) { o.contained = new ContainedData(); }
		foreach (AbstractObjectSpec c in new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay, landMovement, flyMovement })
		{
			if (c != null) { c.CreateData(o); }
		}

    }
}
