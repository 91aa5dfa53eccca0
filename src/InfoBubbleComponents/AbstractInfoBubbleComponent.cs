using System.Collections.Generic;

namespace InfoBubbleComponents
{
	/// <summary>
	/// One feature's share of the bubbles over an object. EvaluateRequiredBubbles runs on the model
	/// thread: it reads what it needs there and adds or removes its bubbles on the render thread,
	/// through the manager. All components of one object share infoBubbleByKey.
	/// </summary>
	public abstract class AbstractInfoBubbleComponent
	{
		/// <summary>
		/// The spec an object must have for the component (specNames: any one of them). Each
		/// subclass hides one of these with its own.
		/// </summary>
		public static string specName;
		public static string[] specNames;

		protected Dictionary<string, InfoBubble> infoBubbleByKey;
		protected ObjectInfoBubbleManager manager;

		protected AbstractInfoBubbleComponent(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager)
		{
			this.infoBubbleByKey = infoBubbleByKey;
			this.manager = manager;
		}

		public abstract void EvaluateRequiredBubbles(ObjectData cachedObject);
	}
}
