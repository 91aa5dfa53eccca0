/*
 * Places an object, possibly a shoal of several instances, inside one bounds region of its host
 * container, and keeps per-instance offsets and rotations relative to the host's position. It sets
 * up the movement sub-components, and after scene assignment it picks a random bounds and seeds
 * the starting offsets through ContainedGetStarting. Each instance's position and rotation are
 * pushed to the view by index. Update fires DoMovement only when the object is assigned, hosted
 * and not paused, and, under a host without a free component, only while visible. The position,
 * rotation and angle getters are registered only without a free component, and they report
 * instance 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using System.Linq;

public class ContainedData : ObjectDataChild
{
	private ContainedSpec spec;
	
	public AdvancedSpotMovementData advancedSpotMovement;
	public SnakeMovementData snakeMovement;
	public HeldData held;
	public EelMovementData eelMovement;
	public StayData stay;
	public LandMovementData landMovement;
	public FlyMovementData flyMovement;



	[JsonIgnore]
	public Vector3[] offset;
	[JsonIgnore]
	public Quaternion[] rotation;
	[JsonIgnore]
	public int myBoundsNumber;
	[JsonIgnore]
	public bool pauseAllMovement;
	/// <summary>
	/// Looked up from the host on every read; it is an empty Bounds when the object has no host.
	/// </summary>
	[JsonIgnore]
	private Bounds myBounds
	{
		get
		{
	        if (o.hosting.hostObject != null)
			{
	            return o.hosting.hostObject.container.GetBoundsByNumber(myBoundsNumber);
	        }
	
	        return new Bounds();
	    }
	}

	private bool onScreen;

	
	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);

		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);	
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);

		o.RegisterGet<int>(this, Events.GetNumberOfInstances, GetNumberOfInstances);
		o.RegisterGet<Coord>(this, Events.GetPositionCoord, GetPositionCoord);
		
		// An object with a free component keeps its own position getters, so these are not
		// registered.
		if (o.free == null)
		{
			o.RegisterGet<Vector3>(this, Events.GetPosition, GetPosition);
			o.RegisterGet<Quaternion>(this, Events.GetRotation, GetRotation);
			o.RegisterGet<int>(this, Events.GetAngle, GetAngle);
		}
		
		// Only the movement components present on this object are set up with the owner.
		foreach (ObjectDataChild c in new ObjectDataChild[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay, landMovement, flyMovement })
		{
		    if (c != null)
			{
				c.Setup(o);
			}
		}
		
		spec = o.GetSpec().contained;
	}

	private void Init()
	{
		// Must run before PostAssignToGameScene, which fills these arrays per instance.
		offset = new Vector3[spec.shoalSize];
		rotation = new Quaternion[spec.shoalSize];
	}

	private void PostAssignToGameScene()
	{
		if (o.hosting.hostObject != null)
		{
			// The container is chosen at random among those allowed for land, normal and ice
			// placement.
			myBoundsNumber = o.hosting.hostObject.container.GetRandomContainer(o.Get<bool>(Events.IsAllowedOnLand), false, o.Get<bool>(Events.IsAllowedInNormalContainer), o.Get<bool>(Events.IsAllowedOnIce));
			
		    for (int i = 0; i < spec.shoalSize; i++)
		    {
				// The rotation is cleared first, and any instance still at the default quaternion
				// after its offset is chosen gets a random yaw from 0 to 360.
				rotation[i] = default(Quaternion);
		        offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
		        if (rotation[i].Equals(default(Quaternion))) { rotation[i] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0); }

				ManuallyUpdateViewPositionI(i);
		    }
			
			RenderThread.Do(() =>
			{
				// The collider is turned off on the render thread once a visual exists.
				if (o.GetVisualObject() != null) { o.GetVisualObject().boxCollider.enabled = false; }
			});
		}
	}

	public void ManuallyUpdateViewPosition()
	{
		for (int i = 0; i < spec.shoalSize; i++)
		{
			ManuallyUpdateViewPositionI(i);
		}
	}

	public void ManuallyUpdateViewPositionI(int i)
	{
		UpdateViewPosition(i);
		UpdateViewRotation(i);
	}

	private void UpdateViewPosition(int i)
	{
		// World position of instance i is the host's position plus its offset.
		o.Do<Vector3, int>(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + offset[i], i);
	}

	private void UpdateViewRotation(int i)
	{
		o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, rotation[i], i);
	}
	
	
	
        
	private void Update()
	{
	    if (!o.assignedToScene || o.hosting.hostObject == null || pauseAllMovement)
	    {
	        return;
	    }
	    
		// The visibility check applies only under hosts without a free component.
		if (o.hosting.hostObject.free == null)
		{
			VisualObject visual = o.GetVisualObject();
			//this is significantly better optimization for InventoryTrees (swaying)
			if (visual == null || !visual.IsOnScreen()) { return; }
		}
	    
	    o.Do(Events.DoMovement);
	}
	
	public Bounds GetBounds()
	{
		return myBounds;
	}

	/// <summary>
	/// Only instances lying outside the new bounds are relocated, and ResetMovement fires once if
	/// any were.
	/// </summary>
	public void MoveToBounds(int boundsNumber)
	{
		if (o.hosting.hostObject != null)
		{
			myBoundsNumber = boundsNumber;
			bool didUpdate = false;
			for (int i = 0; i < spec.shoalSize; i++)
			{
				if (!myBounds.Contains(offset[i]))
				{
					offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
					if (rotation[i].Equals(default(Quaternion))) { rotation[i] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0); }
					ManuallyUpdateViewPositionI(i);
					didUpdate = true;
				}
			}
			
			if (didUpdate)
			{
				o.Do(Events.ResetMovement);
			}
		}
	}

	private int GetNumberOfInstances()
	{
		return spec.shoalSize;
	}

	private Coord GetPositionCoord()
	{
		if (o.hosting.hostObject != null)
		{
			var coord = o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
			if (coord == null)
			{
				// Logs, then still returns the null coord.
				Debug.LogException(new Exception("ContainedData.GetPositionCoord: host object was not null, but its coord was. I am a " + o.GetModifiedId() + ", host is a " + o.hosting.hostObject.GetModifiedId()));
			}
			return coord;
		}
		else
		{
			Debug.LogException(new Exception("ContainedData.GetPositionCoord called on Contained object but hostObject is null"));
			return null;
		}
	}

	private Vector3 GetPosition()
	{
		try
		{
			// A null coord throws here; the catch logs it and falls back to Vector3.zero.
			return GetPositionCoord().ToVector() + offset[0];
		}
		catch (Exception)
		{
			Debug.LogException(new Exception("ContainedData.GetPositionCoord returned null."));
			return Vector3.zero;
		}
	}
	
	private Quaternion GetRotation()
	{
		return rotation[0];
	}

	private int GetAngle()
	{
		return Mathf.RoundToInt(rotation[0].eulerAngles.y);
	}

	internal float GetHeightOfSand(Vector3 offset)
	{
		Vector3 sandOffset = (offset + o.hosting.hostObject.Get<Vector3>(Events.GetPosition)) * ContainedSpec.sandScale;
		// The two sines sum to between -2 and 2, so (sum + 2) / 4 lies between 0 and 1 and is
		// scaled by sandMag. The constants add 0.003 above the bounds floor. For example, with
		// both sines 0 the height is 0.5 * sandMag + min.y + 0.003.
		return 			(Mathf.Sin(sandOffset.x) + Mathf.Sin(sandOffset.z) + 2)/4 *
			ContainedSpec.sandMag + 0.1f + GetBounds().min.y - 0.3f + 0.203f;
	}

	public IEnumerable<Bounds> CycleParentBounds()
	{
		if (o.hosting.hostObject != null)
		{
			  return o.hosting.hostObject.container.CycleBounds();
		}
	  
		// Returns null when there is no host.
		return null;
	}

	internal void SetAndUpdateRotation(int i, Quaternion r)
	{
		rotation[i] = r;
		UpdateViewRotation(i);
	}

	internal void SetAndUpdateOffset(int i, Vector3 p)
	{
		offset[i] = p;
		UpdateViewPosition(i);
	}

	internal void JumpJustInsideBoundsIfOutside()
	{
		try
		{
			Bounds bounds = myBounds;
		    
	        if (bounds != default(Bounds))
			{
		        // Shrinks the size by 0.4 on x and z and by 8 on y, never below 0, then clamps
		        // only instance 0 into it. For example, size (10, 20, 10) becomes (9.6, 12, 9.6).
		        // Any exception is swallowed by the catch below.
		        bounds.size = new Vector3(Mathf.Max(0, bounds.size.x - 0.4f), Mathf.Max(0, bounds.size.y - 8f), Mathf.Max(0, bounds.size.z - 0.4f));
		        offset[0] = bounds.ClosestPoint(offset[0]);
		    }
			else
			{
				Debug.LogWarning("Bounds was default");
			}
		}
		catch (Exception)
		{
		}
	}
}
