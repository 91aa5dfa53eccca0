/*
 * A horizontal row that fills itself with pooled stickers, 40 units each, drawn from the pool
 * shared with StickerGrid. SetStickers first hands every current sticker back, reparenting it
 * under the pool's parent, then takes and fills one sticker per item.
 */
using System.Collections.Generic;
using UnityEngine;

public class StickerRow : OnceLayoutHorizontal {
    private bool maskable;

    private float width;

    private float cellCap;

    private float spacingFactor;

    public static ObjectPool<Sticker> stickerPool => StickerGrid.stickerPool;

    public static RectTransform stickerPoolParent => StickerGrid.stickerPoolParent;

    public override void CreateUI() {
        base.CreateUI();

        // Makes sure the shared pool exists before any SetStickers call draws from it.
        StickerGrid.SetupGlobalStickerPool();
    }
    public override void Style() {
        base.Style();
    }

    public void SetStickers(IEnumerable<StickerData> stickers) {
        ReturnToPool();
        currentStickers.Clear();
        ResetLayout();
        foreach (StickerData s in stickers) {
            Sticker sticker = stickerPool.GetInstance();
            sticker.SetMaskable(maskable);
            sticker.SetStickerData(s);
            AddUIObject(sticker, 40f, false);
            currentStickers.Add(sticker);
        }
    }
    /// <summary>
    /// Only affects stickers fetched afterwards, so call it before SetStickers.
    /// </summary>
    internal StickerRow SetMaskable() {
        maskable = true;

        return this;
    }

    internal void ReturnToPool() {
        foreach (Sticker s in currentStickers) {
            stickerPool.ReturnToPool(s);
            s.rectTransform.SetParent(stickerPoolParent, false);
        }
        currentStickers.Clear();
    }
    HashSet<Sticker> currentStickers = new HashSet<Sticker>();
}
