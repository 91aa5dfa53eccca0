namespace ZalsaRix.Fbx {
	/// <summary>
	/// Links curve nodes to the stack whose name they play under.
	/// </summary>
	public class AnimationLayer {
		public AnimationStack animationStack;

		internal void AssignAnimationStack(AnimationStack animationStack) {
			this.animationStack = animationStack;
		}
	}
}
