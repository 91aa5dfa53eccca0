/*
 * Shows a sticker grid for objects that have any of the listed specs and hides the panel for all
 * other objects. UpdateValues gives the object to the grid, then a queued render step sets the
 * grid height from its row count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace WindowComponents
{
	public class StickerGridSpec : Layout, IWindowComponent
	{
		/// <summary>
		/// An object that has any one of these spec names gets the grid.
		/// </summary>
		private static List<string> stickerGridSpecs = new List<string>(){
			"animal", "chemistry", "aquascaping", "itemBox", "pump", "compressor", "tank", "autofeeder", "connectTo", "sendGuest", "prestigeFootprint", "seat", "walkInside"
		};

		// UI Elements
		private StickerGrid stickerGrid;

		public override void CreateUI()
		{
			base.CreateUI();
			id = GetInstanceID().ToString();
			Vertical()
				.DisableChildForceExpandWidth()
				.ChildAlignment(TextAnchor.UpperCenter)
				.Add<StickerGrid>(out stickerGrid)
					.SetCellCapAndSpacingFactor(54, 0)
					.Padding(10,10,10,10)
					.FlexibleHeight(0)
					.Width(295)
					.Height(170)
				.Finish()
			.Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			if (cachedObject.HasOneOfSpec(stickerGridSpecs))
			{
				// The grid receives the object before the render delegate reads its row count.
				stickerGrid.SetObject(cachedObject);
				
				// some height level for the sticker grid based on the number of rows
				RenderThread.Do(delegate{
					int rows = stickerGrid.GetRows();
					if (rows <= 1)
					{
						stickerGrid.Height(60);
					}
					else if (rows == 2)
					{
						stickerGrid.Height(120);
					}
					else if (rows == 3)
					{
						stickerGrid.Height(167);
					}
					else
					{
						stickerGrid.Height(205);
					}
					gameObject.SetActive(true);
				});
			}
			else
			{
				RenderThread.Do(id, delegate{ gameObject.SetActive(false); });
			}
		}

		public void PostDismiss()
		{
		}
	}
}
