/*
 * Paints placed objects with themes. PaintSpec describes one paint theme. Its Load records the
 * theme's paint group and spec id in the shared store, and PaintableData later reads that store to
 * credit guests who view a painted object. PaintableSpec and PaintableData belong to objects that
 * can be painted. The spec lists which geometry names take the tank or floor texture. The data
 * holds the object's current theme and reapplies those textures when the visual is built or
 * repainted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Carries no state or callbacks; PaintSpec.CreateData attaches one so the object has a paint
/// child.
/// </summary>
public class PaintData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
    }
}

public class PaintSpec : AbstractObjectSpec
{
    /// <summary>
    /// Hides any base member of the same name; it is the key under which Load registers this spec
    /// in the store's theme maps.
    /// </summary>
    public new string theme; 
    /// <summary>
    /// Geometry names that get the tank texture for this theme; when null, the tank pass in
    /// EditVisualObject is skipped.
    /// </summary>
    public new HashSet<string> paintable;
    public new HashSet<string> paintableFloor;
    public string paintGroup;

    /// <summary>
    /// Registers the visual and sticker handlers, then fills two store maps keyed by theme; a later
    /// spec with the same theme overwrites the earlier entries.
    /// </summary>
    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        SingletonPrefab<Backbone>.instance.store.paintGroupByTheme[theme] = paintGroup;
        SingletonPrefab<Backbone>.instance.store.paintNameByTheme[theme] = spec.id;
    }

    public override void CreateData(ObjectData o)
    {
        // Keeps an existing paint child instead of replacing it.
        if (o.paint == null)
        {
            o.paint = new PaintData();
        }
    }

    void EditVisualObject(VisualObject vo)
    {
        // For theme "x" this builds "tank_x.png" and "floor_x.png".
        string texture = "tank_" + theme + ".png";
        string textureFloor = "floor_" + theme + ".png";

        if (paintable != null)
        {
            // "theme_1" passes a null texture instead of "tank_theme_1.png", so that theme never uses
            // a themed texture name.
            vo.SetDynamicPropertiesIfGeometryNameSatisfies(Satisfies, 0, theme == "theme_1" ? null : texture);
        }
        if (paintableFloor != null)
        {
            vo.SetDynamicPropertiesIfGeometryNameSatisfies(SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor);
        }
    }

    /// <summary>
    /// Used as the predicate on geometry names; it is only passed after paintable was checked to be
    /// non-null.
    /// </summary>
    public bool Satisfies(string name)
    {
        return paintable.Contains(name);
    }

    public bool SatisfiesFloor(string name)
    {
        return paintableFloor.Contains(name);
    }

    /// <summary>
    /// Always returns the paintbrush sticker, and adds a prestige sticker naming the paint group
    /// only when this theme belongs to one.
    /// </summary>
    List<StickerData> GetStickers(Model m)
    {
        List<StickerData> stickers = new List<StickerData>();
        stickers.Add(new StickerData("paintbrush", null, SS.Get("rightClickToSetDefaultPaint")));
        if (paintGroup != null)
        {
            stickers.Add(new StickerData("prestige", "", SS.Get("paintPrestigeSticker", SS.Get(paintGroup)), 1));
        }
        return stickers;
    }
}

/// <summary>
/// Per-object paint state: the theme last applied, plus the spec whose mesh sets are used to apply
/// it.
/// </summary>
public class PaintableData : ObjectDataChild
{
    /// <summary>
    /// Null until Create or PostEditVisualObject falls back to the model's default theme, or Paint
    /// sets it.
    /// </summary>
    public string theme;
    PaintableSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        o.RegisterDo<ObjectData>(this, Events.PaintViewedBy, PaintViewedBy);
        o.RegisterDo<ObjectData, int>(this, Events.PaintViewedByOverrideValue, PaintViewedByOverrideValue);
        // Cached here; PostEditVisualObject, Paint and GetPaintCount all read it.
        spec = o.GetSpec ().paintable;
    }

    void Create()
    {
        if (theme == null)
        {
            theme = o.model.defaultTheme;
        }
    }

    void PostEditVisualObject(VisualObject vo)
    {
        // Repeats Create's fallback, so a visual built before Create still gets a theme; if the
        // default is also null, nothing is textured.
        if (theme == null)
        {
            theme = o.model.defaultTheme;
        }

        if (theme != null)
        {
            string texture = "tank_" + theme + ".png";
            string textureFloor = "floor_" + theme + ".png";

            if (spec.paintable != null)
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(spec.Satisfies, 0, theme == "theme_1" ? null : texture);
            }
            if (spec.paintableFloor != null)
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(spec.SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor);
            }
        }
    }

    /// <summary>
    /// Stores the theme on the calling thread, then queues the texture swap on the render thread.
    /// The lambda captures the parameter and the two file names built here, not the field. Without
    /// a visual object, only the theme is stored.
    /// </summary>
    internal void Paint(string theme)
    {
        this.theme = theme;

        string texture = "tank_" + theme + ".png";
        string textureFloor = "floor_" + theme + ".png";
        var vo = o.GetVisualObject();
        if (vo != null)
        {
            RenderThread.Do (() => {
                if (spec.paintable != null)
                {
                    vo.SetDynamicPropertiesIfGeometryNameSatisfies(spec.Satisfies, 0, theme == "theme_1" ? null : texture);
                }
                if (spec.paintableFloor != null)
                {
                    vo.SetDynamicPropertiesIfGeometryNameSatisfies(spec.SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor);
                }
            });
        }
    }

    /// <summary>
    /// True when the stored theme equals the given one; two nulls also compare equal.
    /// </summary>
    internal bool IsPainted(string currentTheme)
    {
        return theme == currentTheme;
    }

    public int GetPaintCount()
    {
        return spec.paintCount;
    }

    /// <summary>
    /// Viewing the object as an attraction counts the same as viewing its paint.
    /// </summary>
    void AttractionViewedBy(ObjectData guestObject)
    {
        PaintViewedBy(guestObject);
    }

    /// <summary>
    /// Credits the viewing guest with this spec's paintCount in the current theme's paint group.
    /// Nothing happens when there is no theme, the viewer is not a guest, or no PaintSpec
    /// registered a group for the theme.
    /// </summary>
    void PaintViewedBy(ObjectData guestObject)
    {
        if (theme != null && guestObject.guest != null)
        {
            string paintGroup;
            if (SingletonPrefab<Backbone>.instance.store.paintGroupByTheme.TryGetValue(theme, out paintGroup))
            {
                guestObject.guest.AddPaintCount(paintGroup, GetPaintCount());
            }
        }
    }

    /// <summary>
    /// Same lookup as PaintViewedBy, but adds the caller's value instead of paintCount.
    /// </summary>
    void PaintViewedByOverrideValue(ObjectData guestObject, int overrideValue)
    {
        if (theme != null && guestObject.guest != null)
        {
            string paintGroup;
            if (SingletonPrefab<Backbone>.instance.store.paintGroupByTheme.TryGetValue(theme, out paintGroup))
            {
                guestObject.guest.AddPaintCount(paintGroup, overrideValue);
            }
        }
    }
}

public class PaintableSpec : AbstractObjectSpec
{
    /// <summary>
    /// Amount credited per view by PaintableData.PaintViewedBy; 1 unless the spec data sets it.
    /// </summary>
    public int paintCount = 1;
    public new HashSet<string> paintable;
    public new HashSet<string> paintableFloor;
    ObjectSpec spec;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);

        // At least one mesh set is required, otherwise neither this spec nor PaintableData would
        // ever change a texture.
        if (paintable == null && paintableFloor == null)
        {
            throw new Exception("Error: paintable and paintableFloor arrays not defined in PaintSpec. Enter meshes which should have texture swapped out for theme texture.");
        }
    }

    public override void CreateData(ObjectData o)
    {
        if (o.paintable == null)
        {
            o.paintable = new PaintableData();
        }
    }

    void EditVisualObject(VisualObject vo)
    {
        string theme;
        // Canvas-rendered visuals always get "theme_1", which passes null textures below; other
        // visuals use the model's default theme.
        if (vo.usingCanvasRenderer)
        {
            theme = "theme_1";
        }
        else
        {
            theme = ModelThread.model.defaultTheme;
        }
        if (theme != null)
        {
            string texture = "tank_" + theme + ".png";
            string textureFloor = "floor_" + theme + ".png";

            if (paintable != null)
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(Satisfies, 0, theme == "theme_1" ? null : texture);
            }
            if (paintableFloor != null)
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor);
            }
        }
    }

    public bool Satisfies(string name)
    {
        return paintable.Contains(name);
    }

    public bool SatisfiesFloor(string name)
    {
        return paintableFloor.Contains(name);
    }

    List<StickerData> GetStickers(Model m)
    {
        var someStore = SingletonPrefab<Backbone>.instance.store;
        // Takes the first spec under the "paint" menu tag that the player has unlocked; only
        // whether one exists matters.
        var unlockedPaint = someStore.specsByMenuTag["paint"].Where(spec => m.playerData.unlockableManager.IsUnlocked(spec)).FirstOrDefault();
        if (unlockedPaint != null)
        {
            List<StickerData> list = new List<StickerData>();
            list.Add(new StickerData("paintbrush", null, SS.Get("paintableSticker"), 100));
            return list;
        }
        // Returns null, not an empty list, when no paint is unlocked.
        return null;
    }
}
