/*
 * Shows an efficiency warning bubble when blocked access reduces a chemistry object's output. The
 * factor is computed on the calling thread and the bubbles are updated on the render thread.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace InfoBubbleComponents
{
	public class ChemistryAccessBlocked : AbstractInfoBubbleComponent
	{
		public ChemistryAccessBlocked(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			// Requires cachedObject.chemistry to be non-null.
			float reductionMultiplier = cachedObject.chemistry.GetAccessBlockedReductionFactor();
			RenderThread.Do(delegate
			{
				if (reductionMultiplier == 1 || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff)
				{
					manager.RemoveType(Type.BlockedAccessEfficiency, 0.3f);
				}
				else if (!infoBubbleByKey.ContainsKey(Type.BlockedAccessEfficiency))
				{
					AddAccessBlocked(reductionMultiplier);
				}
			});
		}

		private void AddAccessBlocked(float percentBlocked)
		{
			// The tooltip shows the factor as a rounded percentage, so 0.75 becomes 75. A factor
			// of exactly 1 never reaches this method.
			infoBubbleByKey[Type.BlockedAccessEfficiency] = manager.GetInfoBubble(Type.BlockedAccessEfficiency, true).SetGetIcon((objectData) => { return "blockedAccessReducesEfficiencyInfoButton"; })
															.SetGetTooltip((objectData) => { return SS.Get("blockedAccessReducesEfficiencyTooltip", Mathf.RoundToInt(percentBlocked * 100)); });
		}

		public new static string specName = "chemistry";
	}
}
