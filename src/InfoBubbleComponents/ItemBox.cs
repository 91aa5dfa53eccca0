/*
 * Warns when an item box has run out of a stocked item. It counts each item the spec lists on the
 * host, then on the render thread adds an empty bubble for each item with a count of 0, or removes
 * it.
 */
using System.Collections.Generic;
namespace InfoBubbleComponents
{
	public class ItemBox : AbstractInfoBubbleComponent
	{
		public ItemBox(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			var contents = new Dictionary<string, int>();
			foreach (string item in cachedObject.GetSpec().itemBox.items)
			{
				contents[item] = ItemData.GetItemCountOnHost(cachedObject, item);
			}
			// Boxes whose spec has a refill item are skipped entirely, so their bubbles are
			// neither added nor removed.
			if (cachedObject.GetSpec().itemBox.refillItem == null)
			{
				RenderThread.Do(delegate
				{
					foreach (string item in contents.Keys)
					{
						// The bubble also stays hidden while any tool other than NoTool is active.
						if (SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff || contents[item] > 0 || !ToolIsNoTool())
						{
							manager.RemoveType(item, 0.3f);
						}
						else if (!infoBubbleByKey.ContainsKey(item))
						{
							AddItem(item);
						}
					}
				});
			}
		}

		private void AddItem(string item)
		{
			infoBubbleByKey[item] = manager.GetInfoBubble(item, true).SetGetIcon((ObjectData objectData) => { return "empty"; })
													.SetGetTooltip((ObjectData objectData) => { return objectData.HasTag("foodDispenser") ? SS.Get("emptyTooltipFoodDispenser") : SS.Get("emptyTooltip"); });
		}

		private static bool ToolIsNoTool()
		{
			return SingletonPrefab<Backbone>.instance.control.currentTool == NoTool.instance;
		}

		new public static string specName = "itemBox";
	}
}
