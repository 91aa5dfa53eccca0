/*
 * Adds a low-need bubble for each guest moodlet other than fun whose value is below zero. It
 * removes that bubble once the value reaches zero or more, or when needs bubbles are switched off.
 */
using System.Collections.Generic;
using UnityEngine;
namespace InfoBubbleComponents
{
	public class Guest : AbstractInfoBubbleComponent
	{
		public Guest(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			// A copy is taken so the render-thread delegate reads a snapshot rather than the live
			// dictionary.
			var moodlets = cachedObject.guest.moodlets.CloneDictionary();
			RenderThread.Do(delegate
			{
				foreach (GuestData.Moodlet moodlet in moodlets.Keys)
				{
					var thresh = 0;
					if (moodlet != GuestData.Moodlet.fun)
					{
						string mood = GuestData.nameByMoodlet[moodlet];
						if (moodlets[moodlet] >= thresh || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.needsAlwaysOff)
						{
							manager.RemoveType(mood, 0.3f);
						}
						else if (!infoBubbleByKey.ContainsKey(mood))
						{
							AddItem(mood);
						}
					}
				}
			});
		}

		private void AddItem(string moodlet)
		{
			// Each bubble is keyed by the moodlet name, with the icon "low_" plus that name and no
			// background.
			infoBubbleByKey[moodlet] = manager.GetInfoBubble(moodlet, false).SetGetIcon((ObjectData objectData) => { return "low_" + moodlet; })
												.SetGetTooltip((ObjectData objectData) => { return SS.Get(moodlet + "_tooltip"); })
												.SetGetShowBackground(() => { return false; });
		}

		new public static string specName = "guest";
	}
}
