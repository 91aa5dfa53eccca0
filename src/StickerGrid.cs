/*
 * Lays out the stickers of an object or spec in a grid of square cells. Stickers come from one
 * static pool shared by every grid and wait under an inactive UnusedStickers object when not in
 * use. ShowStickers rebuilds only when the data differs from the last set, and UpdateCellSize
 * reruns on each rebuild and resize. SetCellCapAndSpacingFactor must be called before cells are
 * sized, since cellCap starts at 0 and caps every cell to that.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StickerGrid : GridLayoutWrapper {

	public static ObjectPool<Sticker> stickerPool;
	public static RectTransform stickerPoolParent;

	private HashSet<Sticker> currentStickers = new HashSet<Sticker>();
	private bool maskable;
	private float width = 0;
	private float height = 0;
	private float cellCap;
	private float spacingFactor;
	List<StickerData> lastStickerData;
	private int rows;

	public override void CreateUI() {
		base.CreateUI();
		SetupGlobalStickerPool();
		ChildAlignment(TextAnchor.MiddleCenter).DisableContentSizeFitter();
	}

	public override void Style() {
		base.Style();
	}

	/// <summary>
	/// Creates the shared pool and its inactive parent once; later calls reuse them.
	/// </summary>
	public static void SetupGlobalStickerPool() {
		if (stickerPool == null) {
			stickerPool = new ObjectPool<Sticker>(CreateSticker);
		}
		if (stickerPoolParent == null) {
			var unusedStickerParent = new GameObject();
			stickerPoolParent = unusedStickerParent.AddComponent<RectTransform>();
			stickerPoolParent.SetParent(UIKit.uiCanvas.transform);
			unusedStickerParent.SetActive(false);
			unusedStickerParent.name = "UnusedStickers";
		}
	}

	private static Sticker CreateSticker() {
		UIKit.OpenStyle(StyleSheet.GameUI);
		UIKit.OpenStyle(StyleSheet.StickerItem);
		var instance = UIKit.CreateUI<Sticker>(stickerPoolParent);
		instance.Finish();
		UIKit.CloseStyle();
		UIKit.CloseStyle();
		return instance;
	}

	internal void Spec(ObjectSpec spec) {
		var stickers = spec.GetMany<Model, StickerData>(EventsSpec.GetStickers, ModelThread.model);
		ShowStickers(stickers);
	}

	public void SetObject(ObjectData o) {
		// Stickers are read where SetObject is called and shown on the render thread; Spec shows
		// them on the caller's thread.
		var stickers = o.GetMany<StickerData>(Events.GetStickers);
		RenderThread.Do(() => {
			ShowStickers(stickers);
		});
	}

	private void ShowStickers(List<StickerData> stickers) {
		if (lastStickerData == null || !lastStickerData.ContentEquals(stickers)) {
			lastStickerData = stickers;
			foreach (var sticker in currentStickers) {
				stickerPool.ReturnToPool(sticker);
				// Reparenting under the inactive parent hides returned stickers.
				sticker.rectTransform.SetParent(stickerPoolParent, false);
			}
			currentStickers.Clear();
			// Sorted by order for display, while lastStickerData keeps the list as received for
			// the next comparison.
			stickers = stickers.OrderBy(d => d.order).ToList();
			foreach (var data in stickers) {
				var sticker = stickerPool.GetInstance();
				sticker.SetMaskable(maskable);
				sticker.SetStickerData(data);
				sticker.rectTransform.SetParent(rectTransform, false);
				currentStickers.Add(sticker);
			}
			UpdateCellSize();
		}
	}

	public StickerGrid SetCellCapAndSpacingFactor(int cellCap, float spacingFactor) {
		this.cellCap = UIKit.ScaleYDimension(cellCap);
		this.spacingFactor = spacingFactor;
		return this;
	}

	/// <summary>
	/// Rows grow with count: up to 4 is one row, 5 to 10 two, 11 to 18 three, more four; 11 to 14
	/// use 5 columns. Example: 7 stickers in 200 by 100 with factor 0.2 give 2 rows, 4 columns,
	/// size min(160/4, 80/2) = 40, spacing 8 across and 12 down, as two rows get 1.5 times the
	/// vertical spacing.
	/// </summary>
	private void UpdateCellSize() {
		var cells = currentStickers.Count;
		if (cells == 0) {
			CellSize(37, 37);
		}
		rows = cells <=  4 ? 1
			 : cells <= 10 ? 2
			 : cells <= 18 ? 3
			 : 4;
		var columns = Mathf.CeilToInt((float)cells / rows);
		if (cells >= 11 && cells < 15) columns = 5;
		var size = Mathf.Min(width * (1 - spacingFactor) / columns, height * (1 - spacingFactor) / rows);
		size = Mathf.Min(size, cellCap); // Artists don't want stickers larger than this.
		var spacingX = size * spacingFactor;
		float spacingY;
		if (rows == 2) {
			spacingY = (size * spacingFactor) * 1.5f;
		}
		else {
			spacingY = size * spacingFactor;
		}
		Spacing(spacingX, spacingY);
		CellSizeAlreadyScaled(size, size);
		Contraint(GridLayoutGroup.Constraint.FixedRowCount, rows);
	}

	internal StickerGrid SetMaskable() {
		maskable = true;
		return this;
	}

	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange();
		width = rectTransform.rect.width;
		height = rectTransform.rect.height;
		UpdateCellSize();
	}

	internal int GetRows() {
		return rows;
	}
}
