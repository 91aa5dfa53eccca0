namespace ZalsaRix.Fbx {
	/// <summary>
	/// One take in the file; its name is the animation name the specs and caches use.
	/// </summary>
	public class AnimationStack {
		public string name;
		public int orderInFile;

		public AnimationStack(string name, int orderInFile) {
			this.name = name;
			this.orderInFile = orderInFile;
		}
	}
}
