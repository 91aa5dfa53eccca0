/// <summary>
/// A request to play an animation, built on the model thread and played on the render thread by
/// the object's MeshControllers (or its VO collection). The instances are pooled across both
/// threads: whoever finally consumes one returns it, and a player keeps a Clone of its own.
/// Ids are the spec's animation ids until FBXData maps them to the model's names
/// (fbxAnimationId, blendFbxId, and returnTo in place).
/// </summary>
public class AnimationData
{
	public string id;
	public string fbxAnimationId;
	public float speed;
	public bool isMovementAnimation;

	// A second animation mixed in: by a fixed weight (ManualBlend), or once in and out again over
	// blendPeriod seconds (BlendInOut), at blendSpeed.
	public string blendId;
	public string blendFbxId;
	public float blend;
	public float blendSpeed;
	public bool blendInOut;
	public float blendPeriod;
	// The blend animation follows the main one's clock instead of its own.
	public bool useBlendedTime;

	// 0 cycles loops for ever; otherwise the animation ends after that many and goes to returnTo,
	// or holds its last frame.
	public int cycles;
	public string returnTo;
	public bool forwardAndReverse;
	public float pauseAtBeg;
	public float pauseOnCycle;
	public float randomPauseOnCycleMin;
	public float randomPauseOnCycleMax;
	public float randomPauseAtBegMin;
	public float randomPauseAtBegMax;
	// Plays on while the game is paused (the UI's models).
	public bool ignorePause;
	// Holds the first frame instead of playing.
	public bool firstFrame;

	public static AnimationData Create(string id)
	{
		AnimationData data = ConcurrentGenericPool<AnimationData>.GetInstance();
		data.Reset();
		data.id = id;
		return data;
	}

	void Reset()
	{
		id = null;
		fbxAnimationId = null;
		speed = 1f;
		isMovementAnimation = false;
		blendId = null;
		blendFbxId = null;
		blend = 0f;
		blendSpeed = 1f;
		blendInOut = false;
		blendPeriod = 0f;
		useBlendedTime = false;
		cycles = 0;
		returnTo = null;
		forwardAndReverse = false;
		pauseAtBeg = 0f;
		pauseOnCycle = 0f;
		randomPauseOnCycleMin = 0f;
		randomPauseOnCycleMax = 0f;
		randomPauseAtBegMin = 0f;
		randomPauseAtBegMax = 0f;
		ignorePause = false;
		firstFrame = false;
	}

	public void ReturnToPool()
	{
		ConcurrentGenericPool<AnimationData>.Return(this);
	}

	public AnimationData Clone()
	{
		AnimationData copy = ConcurrentGenericPool<AnimationData>.GetInstance();
		copy.id = id;
		copy.fbxAnimationId = fbxAnimationId;
		copy.speed = speed;
		copy.isMovementAnimation = isMovementAnimation;
		copy.blendId = blendId;
		copy.blendFbxId = blendFbxId;
		copy.blend = blend;
		copy.blendSpeed = blendSpeed;
		copy.blendInOut = blendInOut;
		copy.blendPeriod = blendPeriod;
		copy.useBlendedTime = useBlendedTime;
		copy.cycles = cycles;
		copy.returnTo = returnTo;
		copy.forwardAndReverse = forwardAndReverse;
		copy.pauseAtBeg = pauseAtBeg;
		copy.pauseOnCycle = pauseOnCycle;
		copy.randomPauseOnCycleMin = randomPauseOnCycleMin;
		copy.randomPauseOnCycleMax = randomPauseOnCycleMax;
		copy.randomPauseAtBegMin = randomPauseAtBegMin;
		copy.randomPauseAtBegMax = randomPauseAtBegMax;
		copy.ignorePause = ignorePause;
		copy.firstFrame = firstFrame;
		return copy;
	}

	public AnimationData Speed(float speed)
	{
		this.speed = speed;
		return this;
	}

	public AnimationData IsMovement()
	{
		isMovementAnimation = true;
		return this;
	}

	public AnimationData ManualBlend(string blendId, float blend, float blendSpeed = 1f)
	{
		this.blendId = blendId;
		this.blend = blend;
		this.blendSpeed = blendSpeed;
		return this;
	}

	public AnimationData BlendInOut(string blendId)
	{
		this.blendId = blendId;
		blendInOut = true;
		return this;
	}

	/// <summary>
	/// The blend animation plays at animLength speed and fades in and out again over period
	/// seconds (a period of 0 takes one run of it); loopLength, the runs that fit in the period,
	/// follows from those two.
	/// </summary>
	public AnimationData BlendInOut(string blendId, float loopLength, float animLength, float period)
	{
		this.blendId = blendId;
		blendInOut = true;
		blendSpeed = animLength;
		blendPeriod = period;
		return this;
	}

	public AnimationData UseBlendedTime()
	{
		useBlendedTime = true;
		return this;
	}

	public AnimationData Cycles(int cycles)
	{
		this.cycles = cycles;
		return this;
	}

	public AnimationData ReturnTo(string returnTo)
	{
		this.returnTo = returnTo;
		return this;
	}

	public AnimationData ForwardAndReverse()
	{
		forwardAndReverse = true;
		return this;
	}

	public AnimationData PauseAtBeg(float seconds)
	{
		pauseAtBeg = seconds;
		return this;
	}

	public AnimationData PauseOnCycle(float seconds)
	{
		pauseOnCycle = seconds;
		return this;
	}

	public AnimationData RandomPauseOnCycle(float min, float max)
	{
		randomPauseOnCycleMin = min;
		randomPauseOnCycleMax = max;
		return this;
	}

	public AnimationData RandomPauseAtBeg(float min, float max)
	{
		randomPauseAtBegMin = min;
		randomPauseAtBegMax = max;
		return this;
	}

	public AnimationData IgnorePause()
	{
		ignorePause = true;
		return this;
	}

	public AnimationData FirstFrame()
	{
		firstFrame = true;
		return this;
	}
}
