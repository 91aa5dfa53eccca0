/*
 * Flags pumps, connectors and compressors that report no connection with a clickable bubble. The
 * bubble is hidden while the pipe connector tool is active.
 */
using System;
using System.Collections.Generic;
namespace InfoBubbleComponents
{
	public class Pumped : AbstractInfoBubbleComponent
	{
		public Pumped(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			// A value of 0 from the GetConnectedTo event means the object is disconnected.
			bool disconnected = cachedObject.Get<int>(Events.GetConnectedTo) == 0;
			RenderThread.Do(delegate
			{
				if (SingletonPrefab<Backbone>.instance.control.currentTool != PipeConnectorTool.instance && disconnected)
				{
					if (!infoBubbleByKey.ContainsKey(Type.Disconnected))
					{
						AddDisconnected();
					}
				}
				else
				{
					manager.RemoveType(Type.Disconnected, 0.05f);
				}
			});
		}

		private void AddDisconnected()
		{
			infoBubbleByKey[Type.Disconnected] = manager.GetInfoBubble(Type.Disconnected, true).SetGetIcon((ObjectData objectData) => { return "pipeEnd"; })
														.SetGetTooltip((ObjectData objectData) => { return SS.Get("notConnected"); })
														.SetOnClick((ObjectData objectData) =>
														{
															// Clicking starts a connection from this object,
															// passing NoTool to SetStartObjectAndTool, then
															// switches to the connector tool. That tool also
															// hides the bubble on the next evaluation.
															PipeConnectorTool.instance.SetStartObjectAndTool(objectData, NoTool.instance);
															SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
														});
		}

		/// <summary>
		/// Hides the base specNames with the three spec names this component handles.
		/// </summary>
		public new static string[] specNames = new string[] { "pump", "connectTo", "compressor" };
	}
}
