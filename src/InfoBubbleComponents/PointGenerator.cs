/*
 * Shows a points bubble when the object has a positive sum for any point type and the point
 * bubbles setting is on. Otherwise it removes the bubble.
 */
using System;
using System.Collections.Generic;

namespace InfoBubbleComponents
{
	public class PointGenerator : AbstractInfoBubbleComponent
	{
		public PointGenerator(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			var pointValueSet = cachedObject.pointGenerator == null ? null : cachedObject.pointGenerator.GetPointSums();
			bool showPoints = false;
			if (pointValueSet != null)
			{
				foreach (float pointValue in pointValueSet.Values)
				{
					if (pointValue > 0)
					{
						showPoints = true;
						break;
					}
				}
			}
			RenderThread.Do(delegate
			{
				if (showPoints && SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn)
				{
					if (!infoBubbleByKey.ContainsKey(Type.Points))
					{
						AddPoints();
					}
				}
				else
				{
					manager.RemoveType(Type.Points, 0.3f);
				}
			});
		}

		private void AddPoints()
		{
			// The text is built from the current sums each time the getter runs, so the bubble
			// does not need to be recreated when values change.
			infoBubbleByKey[Type.Points] = manager.GetInfoBubble(Type.Points, true)
							.SetGetText(objectData =>
							{
								var output = String.Empty;
								foreach (var kvp in objectData.pointGenerator.GetPointSums())
								{
									// Prestige, NegPrestige and zero values get no line. Every
									// other type gets its own line with the value formatted by
									// "0", so 12.6 shows as 13, followed by its sprite.
									if (kvp.Key != PointType.Prestige && kvp.Key != PointType.NegPrestige && kvp.Value != 0)
									{
										if (output != String.Empty)
										{
											output += "\n";
										}
										output += "{0}{1}".Insert(kvp.Value.ToString("0"), Utility.TextSprite(ResourceData.nameByPointType[kvp.Key]));
									}
								}
								return output;
							});
		}

		public new static string specName = "pointGenerator";
	}
}
