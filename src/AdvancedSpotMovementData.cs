/*
 * Moves the members of a contained group of animals around inside their container's bounds, one
 * Data entry per member, each stepping its own state machine once per DoMovement event. The outer
 * class registers event handlers and caches the spec, then builds one adjusted Bounds per parent
 * container whenever SizeUpdated fires. It also routes feed, eat, go-to and cancel commands to one
 * entry or to all of them. Entries write positions into o.contained.offset[i] and rotations
 * through SetAndUpdateRotation, then publish a view position each tick. Init must run before
 * PostAssignToGameScene, which fills entries from the saved offsets. Until bounds are generated,
 * adjustedBounds is an empty Bounds and paused entries just wait.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Per-object movement controller: the fields below are shared by every entry, while per-member
/// state lives in the nested Data class.
/// </summary>
public class AdvancedSpotMovementData : ObjectDataChild
{
	private AdvancedSpotMovementSpec spec;
	private ContainedSpec containedSpec;
	/// <summary>
	/// One entry per shoal member, sized from containedSpec.shoalSize in Init; every loop below
	/// assumes this length.
	/// </summary>
	private Data[] data;
	private GameObject adjustedBoundingBox;

	/// <summary>
	/// The specs are cached after the handlers are registered, so any handler that reads spec or
	/// containedSpec, including Init's array allocation, must not fire before this method has
	/// finished.
	/// </summary>
	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);

		o.RegisterDo(this, Events.DoMovement, DoMovement);
		o.RegisterDo(this, Events.SizeUpdated, SizeUpdated);

		o.RegisterDo<int>(this, Events.DoFeedAnimation, DoFeedAnimation);
		o.RegisterDo<ObjectData>(this, Events.EatObjectMovement, EatObjectMovement);
		o.RegisterDo<int>(this, Events.Eat, Eat);

		o.RegisterDo(this, Events.FeedAtLocation, FeedAtLocation);

		o.RegisterDo(this, Events.CancelDoAtTarget, CancelDoAtTarget);
		o.RegisterDo(this, Events.MoveToCenter, MoveToCenter);
		o.RegisterDo(this, Events.ResetMovement, ResetMovement);

		o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);
		o.RegisterDo<Vector3, string>(this, Events.MoveAndDoAtLocation, MoveAndDoAtLocation);

		o.RegisterDo<bool>(this, Events.SetNormalMovementEnabled, SetNormalMovementEnabled);
		o.RegisterGet<bool>(this, Events.IsAllowedInNormalContainer, IsAllowedInNormalContainer);

		spec = o.GetSpec().contained.advancedSpotMovement;
		containedSpec = o.GetSpec().contained;
	}

    private bool IsAllowedInNormalContainer()
    {
        return true;
    }

    /// <summary>
    /// Removing SandHeight from the height and then raising the center by half of it (0.09) lifts
    /// the floor by 0.18 and leaves the top where it was. For example, y from 0 to 2 becomes 0.18
    /// to 2.
    /// </summary>
    private const float SandHeight = 0.18f;
	[JsonIgnore]
	public List<Bounds> allAdjustedBounds = new List<Bounds>();
	[JsonIgnore]
	public Bounds adjustedBounds
	{
		get
		{
			if (o.contained.myBoundsNumber < allAdjustedBounds.Count && o.contained.myBoundsNumber >= 0)
			{
				return allAdjustedBounds[o.contained.myBoundsNumber];
			}
			return new Bounds();
		}
	}

	/// <summary>
	/// Only allocates the entries. Their position, rotation and links are filled in later by
	/// PostAssignToGameScene.
	/// </summary>
	private void Init()
	{
		data = new Data[containedSpec.shoalSize];
		for (int i = 0; i < data.Length; i++)
		{
			data[i] = new Data();
		}
	}

	private void PostUnassignToGameScene()
	{
	}

	/// <summary>
	/// Each entry starts from its saved offset and rotation. leftRight comes from the spec if
	/// nonzero, otherwise a random draw where 0 maps to 1 and anything else to -1. It is set before
	/// LookForLeader runs, because leader search on other objects skips entries whose leftRight is
	/// still 0.
	/// </summary>
	private void PostAssignToGameScene()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].Init(o.contained.offset[i], o.contained.rotation[i], o.model, o, i, spec, this);
			if (spec.leftRight != 0)
			{
				data[i].SetLeftRight(spec.leftRight);
			}
			else
			{
				data[i].SetLeftRight(o.model.RandomRange(0, 2) == 0 ? 1 : -1);
			}
			if (spec.grouping != null)
			{
				data[i].LookForLeader();
			}
		}
	}

	/// <summary>
	/// Re-runs Init for every entry with the current offsets. leftRight and any leader are kept,
	/// since Data.Init does not touch them.
	/// </summary>
	private void ResetMovement()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].Init(o.contained.offset[i], o.contained.rotation[i], o.model, o, i, spec, this);
		}
	}

	private void SizeUpdated()
	{
		GenerateAdjustedBounds();
	}

	/// <summary>
	/// Length in ticks of one full sine cycle of the position wobble.
	/// </summary>
	[JsonIgnore]
	public const int WobblePeriod = 600;
	/// <summary>
	/// Shared by all entries and read each tick in UpdatePositionWobble. Bottom dwellers scale it
	/// up and down during speed changes, so with several entries the last write in a tick wins.
	/// </summary>
	private float wobbleAmplitude = WobbleAmplitude;
	private const float WobbleAmplitude = 0.02f;
	/// <summary>
	/// Per-tick cap on rising while floating to the surface. It also serves as the lower clamp on
	/// the wall distance in DoMove.
	/// </summary>
	private const float FloatToSurfaceSpeed = 0.01f;
	private bool movementEnabled = true;

	/// <summary>
	/// When disabled, entries neither step nor publish a view position, so they freeze where they
	/// are. Each entry moves first and only then checks whether it has crossed into another
	/// container.
	/// </summary>
	private void DoMovement()
	{
		if (!movementEnabled)
		{
			return;
		}
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].DoMovement();
			data[i].CheckForNewBounds();
		}
	}

	/// <summary>
	/// Bottom dwellers that feed only on the floor play the feed animation in place if paused, and
	/// nothing else happens. Other entries get a random spot in the central half of the bounds,
	/// unless they are already busy with a pending doAtTarget action.
	/// </summary>
	private void FeedAtLocation()
	{
		if (movementEnabled)
		{
			if (spec.bottomDweller != null && spec.bottomDweller.feedOnlyOnFloor)
			{
				for (int i = 0; i < containedSpec.shoalSize; i++)
				{
					data[i].DoFeedAnimationIfSittingOnFloor();
				}
				return;
			}
			for (int i = 0; i < containedSpec.shoalSize; i++)
			{
				if (data[i].doAtTarget == null)
				{
					data[i].FeedAtLocation(GetRandomPosition(), spec.iterations);
				}
			}
		}
	}

	private void CancelDoAtTarget()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].CancelDoAtTarget();
		}
	}

	/// <summary>
	/// Only the first entry is sent. On arrival eventId is raised with that entry's index as
	/// argument.
	/// </summary>
	private void MoveAndDoAtLocation(Vector3 position, string eventId)
	{
		data[0].GoToLocation(position, eventId);
	}

	/// <summary>
	/// No action is attached, so on arrival each entry pauses for pauseLength. If the center is the
	/// zero vector, for example when no bounds exist, hasTarget stays false and nothing moves.
	/// </summary>
	private void MoveToCenter()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].GoToLocation(adjustedBounds.center, null);
		}
	}

	/// <summary>
	/// Exposes one entry by index with no range check.
	/// </summary>
	internal Data GetData(int i)
	{
		return data[i];
	}

	/// <summary>
	/// Sends every entry to the same host-relative offset, each raising eventName on its own
	/// arrival.
	/// </summary>
	internal void SwimToPosition(Vector3 pos, string eventName)
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].GoToLocation(pos, eventName);
		}
	}

	/// <summary>
	/// Raised with an entry index when a feed target is reached (doAtTarget is DoFeedAnimation). It
	/// switches that entry to StartFeed.
	/// </summary>
	private void DoFeedAnimation(int i)
	{
		data[i].StartFeed();
	}

	internal void SetWobbleAmplitude(float v)
	{
		wobbleAmplitude = v;
	}

	internal void ResetWobbleAmplitude()
	{
		wobbleAmplitude = WobbleAmplitude;
	}

	/// <summary>
	/// Reads the animal's maximum stick-out inside RenderThread.Do, then rebuilds the list inside
	/// ModelThread.Do, so the list stays unchanged until that inner step runs. The XZ margin is the
	/// horizontal diagonal divided by 1.1. For stick-out x 0.3 and z 0.4 that is 0.5 / 1.1 ≈ 0.45,
	/// taken off both width and depth. Every shrunk dimension is floored at 0.2.
	/// </summary>
	private void GenerateAdjustedBounds()
	{
		RenderThread.Do(delegate
		{
			Vector3 maxSize = new Vector3();
			VisualObject vo = o.Get<VisualObject>(Events.GetVisualObject);
			if (vo == null)
			{
				Debug.LogException(new Exception("Error: vo is null in AdvancedSpotMovementData.GenerateAdjustedBounds"));
				// Without a visual object, a unit stick-out is used so the bounds can still be
				// built.
				maxSize = new Vector3(1f, 1f, 1f);
			}
			else
			{
				maxSize = vo.GetMaxStickOutXZY();
			}
			float maxStickOutXZ = new Vector2(maxSize.x, maxSize.z).magnitude / 1.1f;
			float maxStickOutY = maxSize.y;
			ModelThread.Do(() =>
			{
				// This flag zeroes the height margin for both the bottom-dweller branch and the
				// default branch.
				if (spec.dontSubtractAnimalHeightFromBoundsHeight)
				{
					maxStickOutY = 0;
				}
				allAdjustedBounds.Clear();
				// Counts every parent bound, whichever branch applies, so list positions stay
				// aligned with bounds numbers.
				int boundsNumber = 0;
				foreach (var bounds in o.contained.CycleParentBounds())
				{
					var b = bounds;
					// Ground dwellers keep the full height, because their y comes from the sand
					// surface, not from the bounds.
					if (spec.groundDwelling)
					{
						b.size = new Vector3(Mathf.Max(0.2f, b.size.x - maxStickOutXZ), b.size.y, Mathf.Max(0.2f, b.size.z - maxStickOutXZ));
					}
					else if (spec.bottomDweller != null)
					{
						// With stick-out height h and scaled floor distance d, the two lines below
						// work out to raising the floor by d - 0.05 and lowering the top by h/2.
						// For example, y 0..2 with h 0.4 and d 0.3 becomes 0.25..1.8.
						b.size = new Vector3(Mathf.Max(0.2f, b.size.x - maxStickOutXZ), Mathf.Max(0.2f, b.size.y - maxStickOutY / 2 - ScaleForSize(spec.bottomDweller.distanceFromFloor) + 0.05f), Mathf.Max(0.2f, b.size.z - maxStickOutXZ));
						b.center += new Vector3(0f, ScaleForSize(spec.bottomDweller.distanceFromFloor) / 2 - maxStickOutY / 4 - 0.025f, 0f);
					}
					else
					{
						// Raises the floor by h/2 + 0.18 and lowers the top by h/2. For example, y
						// 0..2 with h 0.4 becomes 0.38..1.8, unless the 0.2 height floor takes
						// over.
						b.size = new Vector3(Mathf.Max(0.2f, b.size.x - maxStickOutXZ), Mathf.Max(0.2f, b.size.y - maxStickOutY - SandHeight), Mathf.Max(0.2f, b.size.z - maxStickOutXZ));
						b.center += new Vector3(0f, 0.09f, 0f);
						b = AdjustBoundsFromSpec(b, boundsNumber);
					}
					allAdjustedBounds.Add(b);
					boundsNumber++;
				}
			});
		});
	}

	/// <summary>
	/// Only normal containers get the spec tweaks, and each tweak is skipped when its value is
	/// zero. Order matters. The height cap is measured up from min, then the depth cap down from
	/// the possibly capped max. For example, y 0..2 with adjustBoundsMaxHeight 1.5 and
	/// setBoundsDepth 1 gives 0.5..1.5. Land-only containers get only the land XZ addition, and
	/// anything else passes through unchanged.
	/// </summary>
	private Bounds AdjustBoundsFromSpec(Bounds b, int boundsNumber)
	{
		if (o.hosting.hostObject.container.IsNormalByNumber(boundsNumber))
		{
			if (spec.adjustBoundsMaxHeight != 0 && b.size.y > spec.adjustBoundsMaxHeight)
			{
				b.max = new Vector3(b.max.x, b.min.y + spec.adjustBoundsMaxHeight, b.max.z);
			}
			if (spec.setBoundsDepth != 0 && b.size.y > spec.setBoundsDepth)
			{
				b.min = new Vector3(b.min.x, b.max.y - spec.setBoundsDepth, b.min.z);
			}
			if (spec.adjustBoundsYPosition != 0)
			{
				b.center = new Vector3(b.center.x, b.center.y + spec.adjustBoundsYPosition, b.center.z);
			}
			if (spec.adjustBoundsYSizeAdd != 0)
			{
				b.size = new Vector3(b.size.x, b.size.y + spec.adjustBoundsYSizeAdd, b.size.z);
			}
			if (spec.adjustBoundsXZSizeAdd != 0)
			{
				b.size = new Vector3(b.size.x + spec.adjustBoundsXZSizeAdd, b.size.y, b.size.z + spec.adjustBoundsXZSizeAdd);
			}
		}
		else if (o.hosting.hostObject.container.IsLandOnlyByNumber(boundsNumber) && containedSpec.landMovement != null && containedSpec.landMovement.adjustBoundsXZSizeAdd != 0)
		{
			var factor = containedSpec.landMovement.adjustBoundsXZSizeAdd;
			b.size = new Vector3(b.size.x + factor, b.size.y, b.size.z + factor);
		}
		return b;
	}

	internal void DisableFloating()
	{
	}

	/// <summary>
	/// Product of the volume size factor, the base speed, the small-space slowdown unless
	/// ignoreSmallSpaceSlowdown is set, and swimFasterThanWalk for a ground dweller that is
	/// currently swimming. data may be null, in which case the swim factor is 1.
	/// </summary>
	public float GetSpeed(Data data, bool ignoreSmallSpaceSlowdown = false)
	{
		return spec.GetVolumeSizeFactorAdjusted(o) * spec.speed * (ignoreSmallSpaceSlowdown ? 1f : spec.GetSmallSpaceSlowdown(adjustedBounds, o)) * ((data != null && data.groundDwellerIsSwimming) ? spec.swimFasterThanWalk : 1f);
	}

	/// <summary>
	/// Each axis is drawn between the 25% and 75% points of the current bounds, the central half.
	/// For example, x from 0 to 4 gives a range of 1 to 3. Ground dwellers then take the sand
	/// height, and bottom dwellers sit the scaled floor distance above the bounds' floor.
	/// </summary>
	private Vector3 GetRandomPosition()
	{
		var v = new Vector3(o.model.RandomRange(0.75f * adjustedBounds.min.x + 0.25f * adjustedBounds.max.x, 0.75f * adjustedBounds.max.x + 0.25f * adjustedBounds.min.x), o.model.RandomRange(0.75f * adjustedBounds.min.y + 0.25f * adjustedBounds.max.y, 0.75f * adjustedBounds.max.y + 0.25f * adjustedBounds.min.y), o.model.RandomRange(0.75f * adjustedBounds.min.z + 0.25f * adjustedBounds.max.z, 0.75f * adjustedBounds.max.z + 0.25f * adjustedBounds.min.z));
		if (spec.groundDwelling)
		{
			v.y = o.contained.GetHeightOfSand(v);
		}
		else if (spec.bottomDweller != null)
		{
			v.y = adjustedBounds.min.y + ScaleForSize(spec.bottomDweller.distanceFromFloor);
		}
		return v;
	}

	/// <summary>
	/// Picks a start point from the bounds passed in rather than the generated list. It applies
	/// only the sand lift and the spec tweaks for the current bounds number, not the stick-out
	/// shrink, then draws in the central half like GetRandomPosition.
	/// </summary>
	private Vector3 ContainedGetStarting(Bounds b, Vector3 p)
	{
		b.size = b.size.SetY(b.size.y - SandHeight);
		b.center += new Vector3(0f, 0.09f, 0f);
		b = AdjustBoundsFromSpec(b, o.contained.myBoundsNumber);
		var v = new Vector3(o.model.RandomRange(0.75f * b.min.x + 0.25f * b.max.x, 0.75f * b.max.x + 0.25f * b.min.x), o.model.RandomRange(0.75f * b.min.y + 0.25f * b.max.y, 0.75f * b.max.y + 0.25f * b.min.y), o.model.RandomRange(0.75f * b.min.z + 0.25f * b.max.z, 0.75f * b.max.z + 0.25f * b.min.z));
		if (spec.groundDwelling)
		{
			v.y = o.contained.GetHeightOfSand(v);
		}
		else if (spec.bottomDweller != null)
		{
			v.y = b.min.y + ScaleForSize(spec.bottomDweller.distanceFromFloor);
		}
		return v;
	}

	/// <summary>
	/// Scales a spec length by the animal's volume size factor, so larger animals keep
	/// proportionally larger distances from the floor.
	/// </summary>
	private float ScaleForSize(float length)
	{
		return o.animal.GetVolumeSizeFactor() * length;
	}

	/// <summary>
	/// The first entry chases the eaten object only when the bounds are big enough to swim in, a
	/// feed animation exists and the visual object is on screen. Otherwise EatComplete is raised at
	/// once. During a chase, arrival raises Events.Eat with the entry index, which ends up in Eat
	/// below.
	/// </summary>
	private void EatObjectMovement(ObjectData eaten)
	{
		if (spec.AreBoundsBigEnoughToSwim(adjustedBounds, o) && o.GetSpec().fbx.DoesAnimationIdExist("feed"))
		{
			Vector3 pos = o.Get<Vector3>(Events.GetPosition);
			VisualObject visualObject = o.GetVisualObject();
			if (visualObject != null && visualObject.IsOnScreen())
			{
				data[0].GoToObject(eaten, Events.Eat);
				return;
			}
			o.Do(Events.EatComplete);
			return;
		}
		o.Do(Events.EatComplete);
	}

	/// <summary>
	/// Completes the eat first, then plays the feed blend and lets the entry swim on for 60 ticks
	/// through DoEat.
	/// </summary>
	private void Eat(int index)
	{
		o.Do(Events.EatComplete);
		data[index].DoEat();
	}

	private ObjectData eaten;

	private void SetNormalMovementEnabled(bool b)
	{
		movementEnabled = b;
	}

	/// <summary>
	/// Applies only to the first entry. With pulsing, the move animation starts plainly and the
	/// pulse timer restarts. Without it, the animation uses blended time.
	/// </summary>
	internal void SetAlreadyMovingAtSpeed(float v)
	{
		if (spec.pulseSpeedPeriod != 0)
		{
			o.Do(Events.SetAnimation, AnimationData.Create("move"));
			data[0].StartPulse();
		}
		else
		{
			o.Do(Events.SetAnimation, AnimationData.Create("move").UseBlendedTime());
		}
		data[0].SetAlreadyMovingAtSpeed(v);
	}

	/// <summary>
	/// In Paused, counter counts down to the next decision. In most other states it counts up from
	/// 0 toward a period.
	/// </summary>
	public enum State
	{
		Paused,
		Rotating,
		SpeedingUp,
		Moving,
		SlowingDown,
		FlickMove,
		StartFeed,
		Feed,
		Eat,
		ToFloating,
		Floating,
		FromFloating
	}


	/// <summary>
	/// One group member's movement: a state machine stepped by DoMovement that writes
	/// o.contained.offset[i] and rotation[i] for its own index i.
	/// </summary>
	public class Data
	{
		private ObjectData o;
		private AdvancedSpotMovementSpec spec;
		private AdvancedSpotMovementData data;
		private int i;
		private State state;
		/// <summary>
		/// Host-relative destination. The zero vector means no target (see hasTarget).
		/// </summary>
		private Vector3 targetPosition;
		private ObjectData targetObject;
		/// <summary>
		/// Event raised with this entry's index on reaching targetPosition. Null means the entry
		/// just pauses on arrival.
		/// </summary>
		public string doAtTarget;
		private Vector3 lastPos;
		private int iterations;
		private int counter;
		/// <summary>
		/// Tick length of the current Moving or Rotating phase.
		/// </summary>
		private float period;
		/// <summary>
		/// During a target or flick turn this holds the start rotation. During ToFloating
		/// CheckFloat reuses it as a per-step roll increment.
		/// </summary>
		private Quaternion startRotation;
		private Quaternion endRotation;
		private float currentSpeed;
		private Vector3 positionWobble;
		private int wobbleCounterX;
		private int wobbleCounterY;
		private int wobbleCounterZ;
		/// <summary>
		/// Turn direction (+1 or -1) used when steering away from walls and for banking. It is
		/// copied from the leader when grouping.
		/// </summary>
		public int leftRight;
		private Vector3 startRTranslate;
		private Vector3 endRTranslate;
		/// <summary>
		/// Container number whose overlap has already been decided in CheckForNewBounds. -1 means
		/// none.
		/// </summary>
		private int ignoreBounds;
		private float pulseTimer;
		private float lastTime;
		private int varySpeedCounter;
		private ObjectData leader;
		public bool groundDwellerIsSwimming;
		public bool wasAlreadySwimming;
		/// <summary>
		/// Height at which SlowingDown began, used as the start of a bottom dweller's descent to
		/// the floor.
		/// </summary>
		public float bottomDwellerStartDescentHeight;
		private float animationSpeedFactor = 1f;
		private float swimTurnBlendMagnitude;
		private float lastRotY;
		private float lastTurnDownUp;

		/// <summary>
		/// Reads this entry's slot in the shared rotation array, so it reflects every SetRotation
		/// made so far in the tick.
		/// </summary>
		private Quaternion currentRotation
		{
			get
			{
				return o.contained.rotation[i];
			}
		}

		/// <summary>
		/// Wobble counters get random start values in 0..WobblePeriod so entries do not wobble in
		/// step. targetPosition is cleared, but doAtTarget, targetObject and the swimming flags
		/// keep their values. For bottom dwellers the shared wobble amplitude drops to 0 until
		/// SpeedingUp raises it.
		/// </summary>
		internal void Init(Vector3 savedPos, Quaternion rotation, Model m, ObjectData o, int i, AdvancedSpotMovementSpec spec, AdvancedSpotMovementData data)
		{
			this.o = o;
			this.i = i;
			this.spec = spec;
			this.data = data;
			targetPosition = new Vector3();
			wobbleCounterX = m.RandomRange(0, WobblePeriod);
			wobbleCounterY = m.RandomRange(0, WobblePeriod);
			wobbleCounterZ = m.RandomRange(0, WobblePeriod);
			state = State.Paused;
			if (spec.bottomDweller != null)
			{
				data.SetWobbleAmplitude(0);
			}
			counter = 0;
			period = 0;
		}

		/// <summary>
		/// A target placed exactly at offset (0,0,0) reads as no target.
		/// </summary>
		private bool hasTarget
		{
			get
			{
				return targetPosition != new Vector3();
			}
		}

		/// <summary>
		/// Wobble is updated first, then one state step runs. The view position is host position +
		/// offset + wobble, so the wobble shows on screen but never enters the stored offset.
		/// </summary>
		public void DoMovement()
		{
			UpdatePositionWobble();
			switch (state)
			{
				case State.Paused:
					// Any target ends the pause at once, so commands are not delayed by a running
					// pause.
					counter -= ModelThread.GetGameSpeed();
					if (hasTarget)
					{
						counter = 0;
					}
					if (counter <= 0)
					{
						if (hasTarget)
						{
							// RotateToTarget returns true only when already facing the target.
							// Otherwise it starts Rotating, DoTurn comes back to Paused, and the
							// next tick checks again with the turn completed.
							if (RotateToTarget())
							{
								if (spec.groundDwelling && spec.bottomDweller != null)
								{
									groundDwellerIsSwimming = true;
								}
								state = State.SpeedingUp;
								StartPulse();
							}
						}
						else
						{
							// Without generated bounds, the entry stays here with counter at or
							// below zero and re-checks every tick.
							if (data.adjustedBounds != new Bounds())
							{
								var behaviour = spec.GetBehaviour(o.model);
								// "swim" is chosen only if the bounds are big enough. Otherwise it
								// falls through to the final branch and waits another pause.
								if (behaviour == "swim" && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, o))
								{
									if (spec.groundDwelling && spec.bottomDweller != null)
									{
										groundDwellerIsSwimming = true;
									}
									state = State.SpeedingUp;
									StartPulse();
								}
								else if (behaviour == "flickMove")
								{
									FlickMove();
								}
								else if (behaviour == "float")
								{
									// Floats when close enough to the surface, and swims instead
									// otherwise.
									if (!CheckFloat())
									{
										state = State.SpeedingUp;
										StartPulse();
									}
								}
								else if (behaviour == "walk")
								{
									state = State.SpeedingUp;
									StartPulse();
								}
								else
								{
									counter = GetPauseLength(o);
								}
							}
						}
					}
					break;
				case State.Rotating:
					DoTurn();
					break;
				// counter rises to speedingUpPeriod, and the ratio counter / speedingUpPeriod
				// ramps speed, the static-to-move blend and the bottom dweller's wobble from 0 up
				// to full.
				case State.SpeedingUp:
					animationSpeedFactor = 1;
					counter += ModelThread.GetGameSpeed();
					if (counter < spec.speedingUpPeriod)
					{
						PulseSpeed(counter / spec.speedingUpPeriod);
						if (groundDwellerIsSwimming && wasAlreadySwimming)
						{
							// A ground dweller already swimming when sent to feed keeps a plain
							// swim animation instead of blending up from static.
							o.Do(Events.SetAnimationByIndex, AnimationData.Create("swim").Speed(GetAnimationSpeed(o)), i);
						}
						else
						{
							o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").ManualBlend(GetMoveId(), counter / spec.speedingUpPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
						}
						if (groundDwellerIsSwimming)
						{
							// Lifts a ground dweller that starts swimming by a 1/speedingUpPeriod
							// share of the scaled walk-to-swim height each tick.
							AddOffset(new Vector3(0f, spec.transitionFromWalkToSwimHeight * o.animal.GetVolumeSizeFactor() / spec.speedingUpPeriod, 0f));
						}
						if (spec.bottomDweller != null && (!spec.groundDwelling || groundDwellerIsSwimming))
						{
							data.SetWobbleAmplitude((counter / spec.speedingUpPeriod) * WobbleAmplitude);
						}
					}
					else
					{
						PulseSpeed(1f);
						state = State.Moving;
						o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
						counter = 0;
						// The free-swim phase lasts a random 50% to 150% of swimLength.
						period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
						StartVarySpeed();
					}
					DoMove();
					break;
				case State.Moving:
					// With a target, Moving lasts until DoMove reaches it. Only free swimming ends
					// on the timer.
					if (!hasTarget)
					{
						counter += ModelThread.GetGameSpeed();
						if (counter >= period)
						{
							StartSlowingDown();
							bottomDwellerStartDescentHeight = o.contained.offset[i].y;
						}
					}
					PulseSpeed(1f);
					VarySpeed();
					DoMove();
					break;
				case State.SlowingDown:
					counter += ModelThread.GetGameSpeed();
					// A swimming ground dweller takes swimFasterThanWalk times longer to slow
					// down.
					var n = groundDwellerIsSwimming ? spec.swimFasterThanWalk * spec.slowDownPeriod : spec.slowDownPeriod;
					if (counter < n)
					{
						PulseSpeed(1 - counter / n);
						o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend("static", counter / n, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
						// Bottom dwellers without a target pitch toward level and sink from the
						// height where slowing began to 0.05 above the bounds' floor, while the
						// shared wobble fades out.
						if (spec.bottomDweller != null && !hasTarget && (!spec.groundDwelling || groundDwellerIsSwimming))
						{
							Vector3 rot = currentRotation.eulerAngles;
							if (Mathf.DeltaAngle(rot.x, 0) > 1)
							{
								SetRotation(Quaternion.Euler(rot + new Vector3(15f * currentSpeed * ModelThread.GetGameSpeed(), 0f, 0f)));
							}
							else if (Mathf.DeltaAngle(rot.x, 0) < 1)
							{
								SetRotation(Quaternion.Euler(rot + new Vector3(-15f * currentSpeed * ModelThread.GetGameSpeed(), 0f, 0f)));
							}
							o.contained.offset[i].y = Mathf.Lerp(bottomDwellerStartDescentHeight, data.adjustedBounds.min.y + 0.05f, counter / n);
							data.SetWobbleAmplitude((1 - counter / n) * WobbleAmplitude);
						}
					}
					else
					{
						currentSpeed = 0;
						o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
						// Waits a random 50% to 100% of the stress-adjusted pause before the next
						// decision. Both swim flags reset, so the next start decides walk or swim
						// afresh.
						counter = GetRandomPause(o);
						state = State.Paused;
						groundDwellerIsSwimming = false;
						wasAlreadySwimming = false;
					}
					DoMove();
					break;
				case State.StartFeed:
					// Lasts one tick. It plays the feed animation once over the move, stops ground
					// dwellers and lets others drift at half speed.
					o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).BlendInOut("feed", 1, GetAnimationSpeed(o), 0).Speed(GetAnimationSpeed(o)), i);
					currentSpeed = (spec.groundDwelling ? 0f : 0.5f) * data.GetSpeed(this, false);
					state = State.Feed;
					DoMove();
					break;
				case State.Feed:
					counter += ModelThread.GetGameSpeed();
					// Waits until counter passes feedingAnimationCustomLength, or 120 when that is
					// 0. counter is not reset on entering StartFeed, so it carries over from the
					// earlier state.
					if (counter > (spec.feedingAnimationCustomLength == 0 ? 120 : spec.feedingAnimationCustomLength))
					{
						// Each extra iteration feeds again within ±0.1 of the last spot, with no
						// vertical jitter for ground dwellers. FeedAtLocation then stores the new
						// spot in lastPos, so the spots drift step by step. Starting from 3, the
						// entry feeds at three spots before slowing down.
						if (iterations > 1)
						{
							iterations--;
							FeedAtLocation(lastPos + new Vector3(o.model.RandomRange(-0.1f, 0.1f), spec.groundDwelling ? 0f : o.model.RandomRange(-0.1f, 0.1f), o.model.RandomRange(-0.1f, 0.1f)), iterations);
						}
						else
						{
							StartSlowingDown();
							bottomDwellerStartDescentHeight = o.contained.offset[i].y;
						}
					}
					else
					{
						DoMove();
					}
					break;
				case State.ToFloating:
					{
						counter += ModelThread.GetGameSpeed();
						Quaternion rot = currentRotation;
						// startRotation holds one roll increment per unit of game speed, applied
						// once per unit so the roll keeps pace with faster game speeds.
						for (int j = 0; j < ModelThread.GetGameSpeed(); j++)
						{
							rot *= startRotation;
						}
						SetRotation(rot);
						o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").ManualBlend("float", counter / spec.floatOnWater.floatTransitionPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
						// Distance from the entry up to the top of the bounds. The entry climbs it
						// at most FloatToSurfaceSpeed per tick and lands exactly when closer. For
						// example, with 0.004 left it moves 0.004.
						float surfaceDist = data.adjustedBounds.center.y + data.adjustedBounds.extents.y - o.contained.offset[i].y;
						if (surfaceDist > 0)
						{
							if (surfaceDist < FloatToSurfaceSpeed)
							{
								AddOffset(new Vector3(0f, surfaceDist, 0f));
							}
							else
							{
								AddOffset(new Vector3(0f, FloatToSurfaceSpeed, 0f));
							}
						}
						if (counter >= spec.floatOnWater.floatTransitionPeriod)
						{
							state = State.Floating;
							counter = 0;
							o.Do(Events.SetAnimationByIndex, AnimationData.Create("float").Speed(GetAnimationSpeed(o)), i);
						}
						break;
					}
				// Holds the floating pose for floatPeriod, counted from zero.
				case State.Floating:
					counter += ModelThread.GetGameSpeed();
					if (counter >= spec.floatOnWater.floatPeriod)
					{
						state = State.FromFloating;
						counter = 0;
					}
					break;
				case State.FromFloating:
					counter += ModelThread.GetGameSpeed();
					// Leaving the float takes half the transition period. Meanwhile the entry
					// sinks 0.01 per tick while within 0.1 of the top.
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("float").ManualBlend("static", counter / spec.floatOnWater.floatTransitionPeriod / 2f, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
					if (data.adjustedBounds.center.y + data.adjustedBounds.extents.y - o.contained.offset[i].y < 0.1f)
					{
						AddOffset(new Vector3(0f, -0.01f, 0f));
					}
					if (counter >= spec.floatOnWater.floatTransitionPeriod / 2f)
					{
						state = State.SpeedingUp;
						counter = 0;
						StartPulse();
					}
					break;
			}

			o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + o.contained.offset[i] + positionWobble, i);
		}

		/// <summary>
		/// Ground dwellers that have switched to swimming use the swim clip. Everything else uses
		/// the move clip.
		/// </summary>
		private string GetMoveId()
		{
			return groundDwellerIsSwimming ? "swim" : "move";
		}

		/// <summary>
		/// Starts floating when the gap to the top of the bounds is under howCloseToSurface. The
		/// roll needed to reach zRotation is split evenly over the transition. For example, z 0 to
		/// 30 over 60 gives 0.5 degrees per step.
		/// </summary>
		private bool CheckFloat()
		{
			if (spec.floatOnWater != null)
			{
				if (data.adjustedBounds.center.y + data.adjustedBounds.extents.y - o.contained.offset[i].y < spec.floatOnWater.howCloseToSurface)
				{
					state = State.ToFloating;
					counter = 0;
					startRotation = Quaternion.Euler(0, 0, Mathf.DeltaAngle(currentRotation.eulerAngles.z, spec.floatOnWater.zRotation) / spec.floatOnWater.floatTransitionPeriod);
					return true;
				}
			}
			return false;
		}

		private void StartVarySpeed()
		{
			varySpeedCounter = 0;
		}

		/// <summary>
		/// Sine-modulates speed around varySwimSpeedCenter by ±varySwimSpeedMagnitude over
		/// varySwimSpeedPeriod ticks. For example, center 1 and magnitude 0.2 give 1.2 a quarter
		/// period in. The animation factor follows its own sine shifted by varySwimAnimationOffset
		/// periods, and 1 - factor sets how much static is blended in.
		/// </summary>
		private void VarySpeed()
		{
			if (spec.varySwimSpeedPeriod != 0)
			{
				varySpeedCounter += ModelThread.GetGameSpeed();
				var speedFactor = spec.varySwimSpeedCenter + (Mathf.Sin((varySpeedCounter / (float)spec.varySwimSpeedPeriod) * Mathf.PI * 2) * spec.varySwimSpeedMagnitude);
				animationSpeedFactor = spec.varySwimAnimationCenter + (Mathf.Sin(((varySpeedCounter / (float)spec.varySwimSpeedPeriod) + spec.varySwimAnimationOffset) * Mathf.PI * 2) * spec.varySwimAnimationMagnitude);
				currentSpeed = speedFactor * data.GetSpeed(this, false);
				if (spec.turnUpDown == null)
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend("static", 1 - animationSpeedFactor, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
				}
			}
		}

		/// <summary>
		/// Random 50% to 100% of the pause length, rounded to whole ticks.
		/// </summary>
		private int GetRandomPause(ObjectData o)
		{
			return Mathf.RoundToInt(o.model.RandomRange(0.5f, 1f) * GetPauseLength(o));
		}

		/// <summary>
		/// Higher stress shortens pauses. For example, pauseLength 120 with stress factor 2 gives
		/// 60 ticks.
		/// </summary>
		private int GetPauseLength(ObjectData o)
		{
			return Mathf.RoundToInt(spec.pauseLength / o.animal.GetStressSpeedFactor());
		}

		/// <summary>
		/// animationSpeedFactor is set by VarySpeed and put back to 1 by SpeedingUp and
		/// RotateToTarget, so variation applies only while cruising.
		/// </summary>
		private float GetAnimationSpeed(ObjectData o)
		{
			return o.animal.GetStressSpeedFactor() * spec.GetSmallSpaceSlowdown(data.adjustedBounds, data.o) * spec.animationSpeedMultiplier * animationSpeedFactor;
		}

		/// <summary>
		/// Ignored while chasing an object, in bounds too small to swim, or when there is no feed
		/// animation. Apart from setting wasAlreadySwimming, the call then changes nothing. State
		/// goes to Paused so the next tick turns toward the spot.
		/// </summary>
		public void FeedAtLocation(Vector3 pos, int iterations)
		{
			if (groundDwellerIsSwimming)
			{
				wasAlreadySwimming = true;
			}
			if (targetObject == null && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, data.o) && o.GetSpec().fbx.DoesAnimationIdExist("feed"))
			{
				targetPosition = pos;
				doAtTarget = Events.DoFeedAnimation;
				lastPos = pos;
				this.iterations = iterations;
				state = State.Paused;
			}
		}

		/// <summary>
		/// Replaces any object chase and clears the animal's eatTarget, so the new location wins
		/// over an ongoing eat.
		/// </summary>
		internal void GoToLocation(Vector3 pos, string eventName)
		{
			targetPosition = pos;
			targetObject = null;
			o.animal.eatTarget = 0;
			doAtTarget = eventName;
			state = State.Paused;
		}

		internal void GoToObject(ObjectData target, string eventName)
		{
			this.targetObject = target;
			// Converts the object's world position into this host's offset space. The wobble is
			// subtracted because the view adds it back.
			targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
			doAtTarget = eventName;
			state = State.Paused;
		}

		/// <summary>
		/// Ground dwellers skip this, so their wobble stays at its zero start value. Each axis
		/// follows its own sine phase. Bottom dwellers get 40% of the vertical swing.
		/// </summary>
		private void UpdatePositionWobble()
		{
			if (!spec.groundDwelling)
			{
				wobbleCounterX++;
				wobbleCounterY++;
				wobbleCounterZ++;
				float value = o.contained.advancedSpotMovement.wobbleAmplitude;
				positionWobble.x = Mathf.Sin(wobbleCounterX * 2 * Mathf.PI / WobblePeriod) * value;
				positionWobble.y = (spec.bottomDweller != null ? 0.4f : 1f) * Mathf.Sin(wobbleCounterY * 2 * Mathf.PI / WobblePeriod) * value;
				positionWobble.z = Mathf.Sin(wobbleCounterZ * 2 * Mathf.PI / WobblePeriod) * value;
			}
		}

		/// <summary>
		/// Two modes. With a target it steers straight at it and snaps on arrival. Without one it
		/// swims forward, turning away when a wall is within 1 unit, and any exit from the bounds
		/// teleports it back inside.
		/// </summary>
		private void DoMove()
		{
			if (hasTarget)
			{
				if (targetObject != null)
				{
					// A target that died or left this host is dropped, and the entry swims freely
					// for a fresh random period instead.
					if (!targetObject.isAlive || targetObject.hosting.hostObject != o.hosting.hostObject)
					{
						targetObject = null;
						o.animal.eatTarget = 0;
						doAtTarget = null;
						targetPosition = new Vector3();
						state = State.Moving;
						period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
					}
					else
					{
						targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
					}
				}
				Vector3 dirFromTarget = targetPosition - o.contained.offset[i];
				if (spec.groundDwelling)
				{
					// Ground dwellers ignore height differences and let SetOffset put them on the
					// sand.
					dirFromTarget.y = 0;
				}
				Vector3 maxMoveOffset = dirFromTarget.normalized * currentSpeed * 1.5f * ModelThread.GetGameSpeed();
				// Arrival is reached when the remaining distance is within √2 steps, where a step
				// is 1.5 × speed × game speed. For example, with a step of 0.1 and 0.14 left,
				// 0.0196 ≤ 0.02, so it snaps to the target.
				if (dirFromTarget.sqrMagnitude > maxMoveOffset.sqrMagnitude * 2)
				{
					AddOffset(maxMoveOffset);
					if (targetObject != null)
					{
						SetRotation(Quaternion.Euler(Quaternion.FromToRotation(Vector3.forward, dirFromTarget).eulerAngles.SetZ(0f)));
					}
					// Leaving the bounds teleports the entry back only when no arrival action is
					// pending. Chases to a feed or eat spot may pass outside.
					if (!data.adjustedBounds.Contains(o.contained.offset[i]) && doAtTarget == null)
					{
						TeleportToCenter();
						return;
					}
				}
				else
				{
					AddOffset(dirFromTarget);
					if (doAtTarget != null)
					{
						// The event gets this entry's index. The target fields are cleared only
						// after it has been raised.
						o.Do(doAtTarget, i);
					}
					else
					{
						SetPaused(spec.pauseLength);
					}
					doAtTarget = null;
					targetPosition = new Vector3();
					targetObject = null;
					o.animal.eatTarget = 0;
					return;
				}
			}
			else
			{
				Vector3 currentDir = currentRotation * Vector3.forward;
				// The ray points backwards along the entry's heading. The absolute hit distance is
				// then used as the gap to the wall, with FloatToSurfaceSpeed as the lower clamp.
				var ray = new Ray(o.contained.offset[i], currentDir * -1);
				float distanceToCollision;
				if (data.adjustedBounds.IntersectRay(ray, out distanceToCollision))
				{
					distanceToCollision = Mathf.Max(FloatToSurfaceSpeed, Mathf.Abs(distanceToCollision));
					if (distanceToCollision < 1f && distanceToCollision > 0f)
					{
						// Under 0.8 the speed scales down with the gap. For example, at 0.4 and
						// game speed 1 the entry moves at half speed.
						if (distanceToCollision < 0.8f)
						{
							PulseSpeed(distanceToCollision / 0.8f / ModelThread.GetGameSpeed());
						}
						AddOffset(currentDir * currentSpeed * ModelThread.GetGameSpeed());
						// Turn rate grows as 1/distance once closer than 1. For example, 0.5 gives
						// 100 × speed × game speed degrees.
						float turnSpeed = Mathf.Max((1f / distanceToCollision), 1f) * 50f * data.GetSpeed(this, false) * ModelThread.GetGameSpeed();
						Vector3 rot = currentRotation.eulerAngles;
						// Yaw changes only if the point 1.01 × gap ahead, flattened to the entry's
						// height, is outside the bounds. leftRight picks the direction.
						float yRot = leftRight * turnSpeed * GetYTurn(o.contained.offset[i], (distanceToCollision * currentDir), data.adjustedBounds);
						rot.y += yRot;
						// Bounds shorter than 0.2 give no room to pitch, so the nose is held
						// level.
						if (data.adjustedBounds.size.y < 0.2f)
						{
							rot.x = 0f;
						}
						else
						{
							rot.x += GetXTurn(o.contained.offset[i], (distanceToCollision * currentDir), data.adjustedBounds) * turnSpeed * 0.3f;
						}
						if (spec.turnUpDown != null)
						{
							var animTurn = Mathf.Abs(turnSpeed) / ModelThread.GetGameSpeed();
							// Banks up to maxBankDegrees, reaching the full bank at
							// fullBankAtTurnSpeed and leaning opposite to leftRight. The roll
							// eases in by 1.05^gameSpeed - 1 of the gap each tick, about 5% at
							// speed 1.
							float newZ = Mathf.Clamp01((animTurn) / spec.turnUpDown.fullBankAtTurnSpeed) * (-leftRight) * spec.turnUpDown.maxBankDegrees;
							rot.z = Mathf.LerpAngle(rot.z, newZ, Mathf.Pow(1.05f, ModelThread.GetGameSpeed()) - 1);
							swimTurnBlendMagnitude += ((Mathf.Clamp01((animTurn) / spec.turnUpDown.fullAnimationAtTurnSpeed) - swimTurnBlendMagnitude) * 0.05f * ModelThread.GetGameSpeed());
							if (state != State.SpeedingUp && state != State.SlowingDown && state != State.Feed)
							{
								if (o.GetSpec().fbx.animationsById.ContainsKey("turnUp"))
								{
									o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend("turnUp", swimTurnBlendMagnitude, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
								}
							}
						}
						else if (spec.turnAnimationAtTurnSpeed != 0 && !groundDwellerIsSwimming)
						{
							var animTurn = Mathf.Abs(turnSpeed) / ModelThread.GetGameSpeed();
							// The blend weight eases 5% per game-speed unit toward the turn rate
							// relative to turnAnimationAtTurnSpeed. The sign of this tick's yaw
							// picks the right or left looping clip.
							swimTurnBlendMagnitude += ((Mathf.Clamp01((animTurn) / spec.turnAnimationAtTurnSpeed) - swimTurnBlendMagnitude) * 0.05f * ModelThread.GetGameSpeed());
							lastRotY = yRot;
							if (state != State.SpeedingUp && state != State.SlowingDown && state != State.Feed)
							{
								o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend(lastRotY > 0 ? "loopingTurnRight" : "loopingTurnLeft", swimTurnBlendMagnitude, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
							}
						}
						SetRotation(Quaternion.Euler(rot));
					}
					else
					{
						AddOffset(currentDir * currentSpeed * ModelThread.GetGameSpeed());
						if (spec.turnUpDown != null)
						{
							Vector3 rot = currentRotation.eulerAngles;
							var deltaZ = Mathf.DeltaAngle(rot.z, 0);
							var sign = Mathf.Sign(deltaZ);
							deltaZ = Mathf.Abs(deltaZ);
							if (deltaZ < spec.turnUpDown.maxBankSpeed / 20)
							{
								rot.z = 0;
							}
							else
							{
								rot.z += sign * Mathf.Clamp(deltaZ * (Mathf.Pow(1.05f, ModelThread.GetGameSpeed()) - 1) * (spec.turnUpDown.maxBankSpeed), 0, spec.turnUpDown.maxBankSpeed * ModelThread.GetGameSpeed());
							}
							SetRotation(Quaternion.Euler(rot));

							if (swimTurnBlendMagnitude != 0f)
							{
								swimTurnBlendMagnitude += -swimTurnBlendMagnitude * 0.05f * ModelThread.GetGameSpeed();
								if (state != State.SpeedingUp && state != State.SlowingDown && state != State.Paused && state != State.Feed)
								{
									if (swimTurnBlendMagnitude < 0.05f)
									{
										swimTurnBlendMagnitude = 0f;
										o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).Speed(GetAnimationSpeed(o)), i);
									}
									else
									{
										o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend("turnUp", swimTurnBlendMagnitude, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
									}
								}
							}
						}
						else if (spec.turnAnimationAtTurnSpeed != 0 && !groundDwellerIsSwimming)
						{
							if (swimTurnBlendMagnitude != 0f)
							{
								swimTurnBlendMagnitude += -swimTurnBlendMagnitude * 0.05f * ModelThread.GetGameSpeed();
								if (state != State.SpeedingUp && state != State.SlowingDown && state != State.Feed)
								{
									if (swimTurnBlendMagnitude < 0.05f)
									{
										swimTurnBlendMagnitude = 0f;
										o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).Speed(GetAnimationSpeed(o)), i);
									}
									else
									{
										o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).ManualBlend(lastRotY > 0 ? "loopingTurnRight" : "loopingTurnLeft", swimTurnBlendMagnitude, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
									}
								}
							}
						}

						// Steering toward a leader happens only in open water, so wall avoidance
						// is never overridden.
						if (spec.grouping != null)
						{
							TurnToLeader();
						}
					}
				}
				else
				{
					TeleportToCenter();
				}
				if (spec.bottomDweller != null && state != State.SlowingDown)
				{
					if (!spec.groundDwelling || groundDwellerIsSwimming)
					{
						// Swimming bottom dwellers pitch toward a preferred height and stay within
						// a ±0.1 band around it, limited by the spec's turn-up angle.
						float prefHeight = spec.bottomDweller.GetPreferredHeight(data.adjustedBounds, currentRotation.eulerAngles.y, o.uid);
						if ((o.contained.offset[i].y < prefHeight - 0.1f) && state != State.SlowingDown)
						{
							if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, spec.bottomDweller.GetTurnUpAngle()) < 0)
							{
								SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(-30f * currentSpeed * ModelThread.GetGameSpeed(), 0f, 0f)));
							}
						}
						else if ((o.contained.offset[i].y > prefHeight + 0.1f) && state != State.SlowingDown)
						{
							if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, -spec.bottomDweller.GetTurnUpAngle()) > 0)
							{
								SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30f * currentSpeed * ModelThread.GetGameSpeed(), 0f, 0f)));
							}
						}
						else if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0) > 0)
						{
							SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30f * currentSpeed * ModelThread.GetGameSpeed(), 0f, 0f)));
						}
					}
				}
				// Final containment check after all free-swim moves. Leaving the bounds teleports
				// the entry back inside.
				if (!data.adjustedBounds.Contains(o.contained.offset[i]))
				{
					TeleportToCenter();
				}
			}
		}

		/// <summary>
		/// Restarts the speed pulse from the current render time. Without a pulse period nothing
		/// happens.
		/// </summary>
		public void StartPulse()
		{
			if (spec.pulseSpeedPeriod != 0)
			{
				lastTime = RenderThread.renderTime;
				pulseTimer = 0f;
			}
		}

		/// <summary>
		/// pulseTimer advances by render time scaled by game speed and animation speed. The speed
		/// factor is 1 - m + (1 - phase) × m, with phase = (timer + offset) mod period. For
		/// example, with period 1 and m 0.5, the factor falls from 1 to 0.5 across each pulse.
		/// magnitude then scales the result.
		/// </summary>
		private void PulseSpeed(float magnitude)
		{
			if (spec.pulseSpeedPeriod != 0)
			{
				pulseTimer += GetAnimationSpeed(o) * ModelThread.GetActualGameSpeed() * (RenderThread.renderTime - lastTime) * 1;
				lastTime = RenderThread.renderTime;
				currentSpeed = ((1 - spec.pulseSpeedMagnitude + (1f - ((pulseTimer + spec.pulseSpeedOffset) % spec.pulseSpeedPeriod)) * spec.pulseSpeedMagnitude) * data.GetSpeed(this, false) * magnitude);
			}
			else
			{
				currentSpeed = magnitude * data.GetSpeed(this, false);
			}
		}

		/// <summary>
		/// Moves to the nearest point inside 98% of the bounds rather than the exact center. A zero
		/// pause makes the next tick pick a new behaviour at once. Pitch and roll are levelled, and
		/// doAtTarget is kept.
		/// </summary>
		private void TeleportToCenter()
		{
			SetOffset(GetClosestPointInCurrentBounds());
			currentSpeed = 0;
			SetPaused(0);
			SetRotation(Quaternion.Euler(currentRotation.eulerAngles.SetX(0f).SetZ(0)));
			targetPosition = new Vector3();
			targetObject = null;
			o.animal.eatTarget = 0;
		}

		private Vector3 GetClosestPointInCurrentBounds()
		{
			Bounds b = data.adjustedBounds;
			// The shrink keeps the returned point strictly inside, so the next Contains check
			// passes. A point already inside stays where it is.
			b.size = 0.98f * b.size;
			return b.ClosestPoint(o.contained.offset[i]);
		}

		private void StartSlowingDown()
		{
			state = State.SlowingDown;
			counter = 0;
		}

		/// <summary>
		/// Returns 1 when a yaw turn is needed and 0 when the flattened look-ahead point is still
		/// inside.
		/// </summary>
		private float GetYTurn(Vector3 pos, Vector3 distAndDir, Bounds adjustedBounds)
		{
			return adjustedBounds.Contains(pos + (distAndDir.SetY(0f) * 1.01f)) ? 0 : 1f;
		}

		/// <summary>
		/// Checks only the vertical part of the look-ahead. It returns +1 when that point leaves
		/// the bounds above the center, -1 below, and 0 while still inside.
		/// </summary>
		private float GetXTurn(Vector3 pos, Vector3 distAndDir, Bounds adjustedBounds)
		{
			var ytotarget = new Vector3(0, distAndDir.y, 0f) * 1.01f;
			var target = pos + ytotarget;
			if (adjustedBounds.Contains(target))
			{
				return 0f;
			}
			if ((target.y - adjustedBounds.center.y > 0))
			{
				return 1f;
			}
			return -1f;
		}

		private float GetSlowDownRadius()
		{
			return currentSpeed / 2f * (spec.slowDownPeriod + 1);
		}

		/// <summary>
		/// Rotation and offset are eased in and out, or interpolated linearly when
		/// loopTurningAnimation is nonzero. When done, the entry snaps to the end pose and returns
		/// to Paused with a random pause.
		/// </summary>
		private void DoTurn()
		{
			counter += ModelThread.GetGameSpeed();
			if (counter < period)
			{
				var t = spec.loopTurningAnimation == 0 ? GoEaseCubic.EaseInOut(counter, 0, 1, period) : counter / period;
				t = Mathf.Clamp01(t);
				SetRotation(Quaternion.Lerp(startRotation, endRotation, t));
				SetOffset(Vector3.Lerp(startRTranslate, endRTranslate, t));
			}
			else
			{
				SetRotation(endRotation);
				SetOffset(endRTranslate);
				counter = GetRandomPause(o);
				state = State.Paused;
				if (groundDwellerIsSwimming)
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("swim").Speed(GetAnimationSpeed(o)), i);
				}
				else
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").Speed(GetAnimationSpeed(o)), i);
				}
			}
		}

		private bool RotateToTarget()
		{
			animationSpeedFactor = 1f;
			Vector3 dirFromTarget = targetPosition - o.contained.offset[i];
			startRotation = currentRotation;
			// Halving the vertical part of the direction keeps climbs and dives shallower than the
			// straight line.
			endRotation = Quaternion.LookRotation(dirFromTarget.WithY(dirFromTarget.y / 2));
			if (startRotation == endRotation)
			{
				return true;
			}
			startRTranslate = o.contained.offset[i];
			// Start and end offsets match, so a turn toward a target rotates in place.
			endRTranslate = o.contained.offset[i];
			float angle = Mathf.DeltaAngle(startRotation.eulerAngles.y, endRotation.eulerAngles.y);
			// The turn clip's weight grows with the angle: 0 at 0° and 1 at 90° or more, with 0.5
			// as the floor for ground dwellers.
			float loopLength = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0f, 1f, Mathf.Abs(angle / 90f));
			state = State.Rotating;
			counter = 0;
			// For looping turns the length scales with the angle. For example, turnFrames 30 and
			// loopTurningAnimation 2 at 90° give 60 × 0.5 = 30 ticks. With 0 the period is 0 and
			// DoTurn finishes on its first tick.
			period = spec.turnFrames * spec.loopTurningAnimation;
			float animLength;
			if (spec.loopTurningAnimation > 1)
			{
				loopLength = 1f;
				period *= Mathf.Clamp01(Mathf.Abs(angle) / 180);
				animLength = GetAnimationSpeed(o);
			}
			else
			{
				// Speeds the clip so twice fbxTurnAnimFrames fits into the turn's period.
				animLength = (spec.fbxTurnAnimFrames * 2) / period;
			}
			if (Mathf.Sign(angle) > 0)
			{
				if (groundDwellerIsSwimming)
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("swim").Speed(GetAnimationSpeed(o)), i);
				}
				else
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", loopLength, animLength, period / 60f).Speed(GetAnimationSpeed(o)), i);
				}
			}
			else
			{
				if (groundDwellerIsSwimming)
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("swim").Speed(GetAnimationSpeed(o)), i);
				}
				else
				{
					o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", loopLength, animLength, period / 60f).Speed(GetAnimationSpeed(o)), i);
				}
			}
			return false;
		}

		private void FlickMove()
		{
			// Yaw is ±flickMoveTurnMagnitude scaled by a random 0.66 to 1.33. Only free swimmers
			// in bounds taller than 0.2 get a random pitch, and roll is always zeroed.
			var turnAmount = o.model.RandomMinusOneOrOne() * spec.flickMoveTurnMagnitude * o.model.RandomRange(0.66f, 1.33f);
			float xAngle = 0f;
			if (!spec.groundDwelling && spec.bottomDweller == null)
			{
				if (data.adjustedBounds.size.y > 0.2f)
				{
					xAngle = o.model.RandomRange(-spec.flickRX, spec.flickRX);
				}
			}
			// Ground dwellers reach the full turn-clip weight at 45°, others at 90°.
			float loopLength = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0f, 1f, Mathf.Abs(turnAmount / (spec.groundDwelling ? 45f : 90f)));
			startRotation = currentRotation;
			endRotation = Quaternion.Euler(0f, turnAmount, 0f) * currentRotation;
			endRotation.eulerAngles = new Vector3(xAngle, endRotation.eulerAngles.y, 0f);
			startRTranslate = o.contained.offset[i];
			// Offset of up to flickMoveDistance on x and z and half that vertically, with none for
			// ground dwellers.
			Vector3 randTargetPos = new Vector3(o.model.RandomRange(-1f, 1f), spec.groundDwelling ? 0f : o.model.RandomRange(-0.5f, 0.5f), o.model.RandomRange(-1f, 1f)) * spec.flickMoveDistance;
			endRTranslate = o.contained.offset[i] + randTargetPos;
			if (!data.adjustedBounds.Contains(endRTranslate))
			{
				// When the end point leaves the bounds, a random point inside them is taken as a
				// fraction of the bounds size and scaled by loopLength × flickMoveDistance, so the
				// jump aims back into the container.
				randTargetPos = new Vector3((o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x) - startRTranslate.x) / data.adjustedBounds.size.x, (o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y) - startRTranslate.y) / data.adjustedBounds.size.y, (o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z) - startRTranslate.z) / data.adjustedBounds.size.z);
				endRTranslate = o.contained.offset[i] + randTargetPos * loopLength * spec.flickMoveDistance;
			}
			state = State.Rotating;
			counter = 0;
			period = spec.turnFrames * spec.loopTurningAnimation;
			float animLength;
			if (spec.loopTurningAnimation > 1)
			{
				loopLength = 1;
				period *= Mathf.Clamp01(Mathf.Abs(turnAmount) / 180);
				animLength = GetAnimationSpeed(o);
			}
			else
			{
				animLength = spec.fbxTurnAnimFrames * 2 / period;
			}
			if (Mathf.Sign(turnAmount) > 0)
			{
				o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", loopLength, animLength, period / 60f).Speed(GetAnimationSpeed(o)), i);
			}
			else
			{
				o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", loopLength, animLength, period / 60f).Speed(GetAnimationSpeed(o)), i);
			}
		}

		private void GenerateNewTargetPosition()
		{
			targetPosition = new Vector3(o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x), spec.groundDwelling ? 0f : o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y), o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z));
		}

		private void AddOffset(Vector3 toAdd)
		{
			SetOffset(o.contained.offset[i] + toAdd);
		}

		/// <summary>
		/// Every move, teleport and turn goes through here, so a walking ground dweller always
		/// stays on the sand surface.
		/// </summary>
		private void SetOffset(Vector3 newPos)
		{
			if (spec.groundDwelling && !groundDwellerIsSwimming)
			{
				newPos.y = o.contained.GetHeightOfSand(newPos);
			}
			o.contained.offset[i] = newPos;
		}

		private void SetRotation(Quaternion r)
		{
			o.contained.SetAndUpdateRotation(i, r);
		}

		/// <summary>
		/// Paused counts down from howLong, so 0 makes the next tick decide again.
		/// </summary>
		public void SetPaused(int howLong)
		{
			state = State.Paused;
			counter = howLong;
		}

		public void StartFeed()
		{
			state = State.StartFeed;
		}

		/// <summary>
		/// After the feed blend the entry cruises with a 60-tick period before slowing down.
		/// </summary>
		public void DoEat()
		{
			o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).BlendInOut("feed", 1, GetAnimationSpeed(o), 0).Speed(GetAnimationSpeed(o)), i);
			period = 60;
			state = State.Moving;
		}

		/// <summary>
		/// Scans every non-empty container bound for one the entry has drifted into. The first such
		/// overlap is decided once: with changeContainerChance percent the entry moves to it, and
		/// the container it left is remembered. Either way that overlap is then ignored until the
		/// entry is outside it again, so it is not rolled for every tick.
		/// </summary>
		public void CheckForNewBounds()
		{
			for (int boundsNumber = 0; boundsNumber < data.allAdjustedBounds.Count; boundsNumber++)
			{
				Bounds bounds = data.allAdjustedBounds[boundsNumber];
				if (bounds != new Bounds())
				{
					if (boundsNumber == ignoreBounds)
					{
						if (!bounds.Contains(o.contained.offset[i]))
						{
							ignoreBounds = -1;
						}
					}
					else if (boundsNumber != o.contained.myBoundsNumber && bounds.Contains(o.contained.offset[i]))
					{
						if (o.model.RandomRange(0, 100) < Parameters.values.changeContainerChance)
						{
							ignoreBounds = o.contained.myBoundsNumber;
							o.contained.MoveToBounds(boundsNumber);
							return;
						}
						else
						{
							ignoreBounds = boundsNumber;
							return;
						}
					}
				}
			}
		}

		internal void SetLeftRight(int v)
		{
			leftRight = v;
		}

		/// <summary>
		/// Copies the internal state out for inspection, changing nothing.
		/// </summary>
		internal void SetDebugInfo(out int counter, out State state, out Vector3 target, out string doAtTarget, out Vector3 lastPos, out int iterations, out float period, out Quaternion currentRotation, out Quaternion startRotation, out Quaternion endRotation, out float currentSpeed, out Vector3 positionWobble, out int wobbleCounterX, out int wobbleCounterY, out int wobbleCounterZ, out int leftRight, out Vector3 startRTranslate, out Vector3 endRTranslate)
		{
			counter = this.counter;
			state = this.state;
			target = targetPosition;
			doAtTarget = this.doAtTarget;
			lastPos = this.lastPos;
			iterations = this.iterations;
			period = this.period;
			currentRotation = this.currentRotation;
			startRotation = this.startRotation;
			endRotation = this.endRotation;
			currentSpeed = this.currentSpeed;
			positionWobble = this.positionWobble;
			wobbleCounterX = this.wobbleCounterX;
			wobbleCounterY = this.wobbleCounterY;
			wobbleCounterZ = this.wobbleCounterZ;
			leftRight = this.leftRight;
			startRTranslate = this.startRTranslate;
			endRTranslate = this.endRTranslate;
		}

		/// <summary>
		/// Skips the speed-up ramp and goes straight into a random-length cruise at the given
		/// speed.
		/// </summary>
		internal void SetAlreadyMovingAtSpeed(float newSpeed)
		{
			state = State.Moving;
			period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
			this.currentSpeed = newSpeed;
		}

		/// <summary>
		/// Keeps the entry near a leader's first entry. If the leader changed host or container, it
		/// searches again and gives up when none is found. distanceFactor is distance / minDistance
		/// capped at groupingMaxDistanceRatio. There is no steering below 0.5, and beyond 1 it yaws
		/// at turnSpeed × factor when the heading is more than 20° off. For example, a distance 2.5
		/// times minDistance turns 2.5 times as fast.
		/// </summary>
		private void TurnToLeader()
		{
			if (leader != null)
			{
				if (leader.hosting.host != o.hosting.host || leader.contained.myBoundsNumber != o.contained.myBoundsNumber)
				{
					LookForLeader();
					if (leader == null)
						return;
				}
				Vector3 distanceFromLeader = leader.contained.offset[0] - o.contained.offset[i];
				float minDistance = spec.grouping.GetMinDistance(o.animal.GetVolumeSizeFactor());
				float distanceFactor = Mathf.Min(distanceFromLeader.magnitude / minDistance, Parameters.values.groupingMaxDistanceRatio);
				if (distanceFactor > 0.5f)
				{
					float xDelta = 0f;
					Vector3 rot = currentRotation.eulerAngles;
					// Vertical catch-up applies only when the leader is inside this entry's bounds
					// and more than half minDistance away in height.
					if (data.adjustedBounds.Contains(leader.contained.offset[0]) && distanceFromLeader.y > minDistance / 2)
					{
						AddOffset(new Vector3(0f, spec.grouping.ySpeed * Mathf.Sign(distanceFromLeader.y) * ModelThread.GetGameSpeed(), 0f));
						if (Mathf.Sign(distanceFromLeader.y) < 0)
						{
							if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0) > 0)
							{
								xDelta = 15f * currentSpeed * ModelThread.GetGameSpeed();
							}
						}
						else
						{
							if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0) < 0)
							{
								xDelta = -15f * currentSpeed * ModelThread.GetGameSpeed();
							}
						}
					}
					float yDelta = 0f;
					if (distanceFactor > 1)
					{
						var targetAngle = Quaternion.LookRotation(distanceFromLeader.WithY(0));
						var deltaAngle = Mathf.DeltaAngle(rot.y, targetAngle.eulerAngles.y);
						if (Mathf.Abs(deltaAngle) > 20f)
						{
							yDelta = Mathf.Sign(deltaAngle) * spec.grouping.turnSpeed * distanceFactor * ModelThread.GetGameSpeed();
						}
						// A nonzero catchUpSpeed scales both speed and animation while the entry
						// lags, and both go back to normal once it is within minDistance.
						if (spec.grouping.catchUpSpeed != 0)
						{
							PulseSpeed(spec.grouping.catchUpSpeed);
							o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).Speed(GetAnimationSpeed(o) * spec.grouping.catchUpSpeed), i);
						}
					}
					else if (spec.grouping.catchUpSpeed != 0)
					{
						PulseSpeed(1f);
						o.Do(Events.SetAnimationByIndex, AnimationData.Create(GetMoveId()).Speed(GetAnimationSpeed(o)), i);
					}
					if (xDelta != 0f || yDelta != 0f)
					{
						rot.x += xDelta;
						rot.y += yDelta;
						SetRotation(Quaternion.Euler(rot));
					}
				}
			}
			else
			{
				// Without a leader, the search is retried only on a tick when counter equals 1.
				if (counter == 1)
				{
					LookForLeader();
				}
			}
		}

		/// <summary>
		/// Candidates are objects on the same host object. They must share the modified id when
		/// this animal has no wingman value, or have at least that size otherwise. They must also
		/// be in the same container, have leftRight set, and not be this object. The first match
		/// wins. Following the candidate's own leader when it is in the same host and container
		/// keeps chains one level deep. A leader that is this object gives no leader, so two
		/// objects never follow each other. leftRight is copied so the group turns the same way.
		/// </summary>
		public void LookForLeader()
		{
			var hostStats = o.Get<AnimalStats>(Events.GetAnimalStats);
			int wingmanValue = hostStats.wingman != null ? hostStats.wingman.value : 0;
			IEnumerable<ObjectData> myHostObjects = o.hosting.hostObject.hosting.GetObjectsHostedOnMe();
			foreach (ObjectData x in myHostObjects)
			{
				int otherSize = x.animal != null ? x.animal.size : 0;
				if ((wingmanValue == 0 && x.GetModifiedId() == o.GetModifiedId()) || (wingmanValue > 0 && otherSize >= wingmanValue))
				{
					if (x.contained.myBoundsNumber == o.contained.myBoundsNumber && x.contained.advancedSpotMovement.data[0].leftRight != 0 && x != o)
					{
						if (x.contained.advancedSpotMovement.data[0].leader != null && x.contained.advancedSpotMovement.data[0].leader.hosting.host == o.hosting.host && x.contained.advancedSpotMovement.data[0].leader.contained.myBoundsNumber == o.contained.myBoundsNumber)
						{
							if (x.contained.advancedSpotMovement.data[0].leader == o)
							{
								leader = null;
							}
							else
							{
								leader = x.contained.advancedSpotMovement.data[0].leader;
								leftRight = leader.contained.advancedSpotMovement.data[0].leftRight;
							}
						}
						else
						{
							leader = x;
							leftRight = leader.contained.advancedSpotMovement.data[0].leftRight;
						}
						return;
					}
				}
			}
			leader = null;
		}

		/// <summary>
		/// Only paused entries feed, and the pause is extended by 180 ticks to make room for the
		/// animation.
		/// </summary>
		internal void DoFeedAnimationIfSittingOnFloor()
		{
			if (state == State.Paused)
			{
				o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("feed", 1, GetAnimationSpeed(o), 0).Speed(GetAnimationSpeed(o)), i);
				counter += 180;
			}
		}

		/// <summary>
		/// Clears the pending action and the target. State is left as it is, so an entry in motion
		/// carries on as a free swimmer.
		/// </summary>
		internal void CancelDoAtTarget()
		{
			doAtTarget = null;
			targetPosition = new Vector3();
		}
	}
}
