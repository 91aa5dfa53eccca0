/*
 * Works out on the calling thread whether an object needs an inaccessible warning bubble, then
 * adds or removes it on the render thread. Objects with uglyEquipment and none of breakdown,
 * chemistry or itemBox are always skipped, as are tanks and breakdown or chemistry objects when
 * their rules are disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace InfoBubbleComponents
{
	public class Accessible : AbstractInfoBubbleComponent
	{
		public Accessible(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			if (cachedObject.uglyEquipment != null && cachedObject.breakdown == null && cachedObject.chemistry == null && cachedObject.itemBox == null)
			{
				return;
			}
			if (cachedObject.tank != null && AnimalStats.IsCareRequirementsDisabled())
			{
				return;
			}
			if (cachedObject.breakdown != null || cachedObject.chemistry != null)
			{
				if (ChemistrySpec.IsEquipmentBreakdownDisabled())
				{
					return;
				}
			}
			// True when the map is accessible with the flag false and the object reports an access
			// height above 0. It selects the platform icon and tooltip.
			bool accessibleIgnoreHeight = cachedObject.map.IsAccessibleCoord('c', false) && cachedObject.Get<int>(Events.GetAccessHeight) > 0;
			bool accessible = cachedObject.map.IsAccessibleCoord('c', true);
			RenderThread.Do(delegate
			{
				if (accessible || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff)
				{
					manager.RemoveType(Type.Accessible, 0.3f);
				}
				else if (!infoBubbleByKey.ContainsKey(Type.Accessible))
				{
					AddAccessible(accessibleIgnoreHeight);
				}
			});
		}

		private void AddAccessible(bool accessibleIgnoreHeight)
		{
			// The icon and tooltip capture accessibleIgnoreHeight when the bubble is created, and
			// the bubble is not rebuilt while it exists. The tooltip key is "inaccessible" or
			// "inaccessiblePlatform".
			infoBubbleByKey[Type.Accessible] = manager.GetInfoBubble(Type.Accessible, true).SetGetIcon((objectData) => { return !accessibleIgnoreHeight ? "inaccessible2" : "needs_platform"; })
													.SetGetTooltip((objectData) => { return SS.Get("inaccessible" + ( accessibleIgnoreHeight ? "Platform" : String.Empty)); });
		}

		new public static string specName = "immobile";
	}
}
