/*
 * Builds raised platforms and stairs from stacked extensions. PlatformData stores the extension
 * count and keeps the model's height map open at the platform's coordinate while it is in the
 * world, closing it on removal. It builds the visual by stacking copies of the extension mesh
 * under the raised platform mesh. For stairs, it also answers which adjacent coordinates may
 * connect and which side leads down.
 */
using System;
using UnityEngine;

public class PlatformData : ObjectDataChild
{
    public int nExtensions;
    PlatformSpec spec;
    /// <summary>
    /// Set once a count is given by SetExtensions or Load; AddedToGameWorld reapplies the height
    /// map only after that.
    /// </summary>
    bool extensionsAdded;

    public override void RegisterCallbacks()
    {
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Load, Load);
        spec = o.GetSpec().platform;
    }

    internal void SetExtensions(int nExtensions)
    {
        this.nExtensions = nExtensions;
        UpdateHeightMap();
        extensionsAdded = true;
    }

    void AddedToGameWorld()
    {
        if (extensionsAdded)
        {
            UpdateHeightMap();
        }
    }

    void Load()
    {
        // Clamps saved counts above PlatformTool.maxHeight.
        if (nExtensions > PlatformTool.maxHeight)
        {
            nExtensions = PlatformTool.maxHeight;
        }
        extensionsAdded = true;

        UpdateHeightMap();
    }

    void UpdateHeightMap()
    {
        o.model.OpenHeights(o.Get<Coord>(Events.GetPositionCoord), new int[] { CalculateHeight() }, true);
    }

    /// <summary>
    /// Two height units per extension, plus 1 for stairs or 2 otherwise: 3 extensions give 7 for
    /// stairs and 8 for a flat platform.
    /// </summary>
    int CalculateHeight()
    {
        return nExtensions * 2 + (IsStairs()?1:2);
    }

    void EditVisualObject(VisualObject vo)
    {
        if (vo.usingCanvasRenderer)
        {
            return;
        }
        // With 2 extensions, the copies sit at 0 and 1×PlatformExtensionHeight, and the original
        // mesh is raised to 2× that height.
        var originalMesh = vo.GetMesh();
        originalMesh.transform.position = originalMesh.transform.position.WithY(
            nExtensions * PlatformTool.PlatformExtensionHeight
        );

        for (int i = 0; i < nExtensions; i++)
        {
            var copy = VisualObject.CreateVOAt(
                SingletonPrefab<Backbone>.instance.store.allObjectSpecs["platform_extension"]
            );
            var mesh = copy.GetMesh();
            mesh.gameObject.name = "Extension" + i;
            // Reparenting the mesh before destroying the temporary visual's game object keeps the
            // mesh alive, since Unity's Destroy also removes children.
            mesh.transform.SetParent(vo.transform);
            mesh.transform.position = originalMesh.transform.position.WithY(
                i * PlatformTool.PlatformExtensionHeight
            );
            UnityEngine.Object.Destroy(copy.gameObject);
            vo.AddExtraMesh(mesh);
        }

        if (nExtensions > 0)
        {
            vo.RefreshMeshControllers();
        }
    }

    public bool IsStairs()
    {
        return spec.isStairs;
    }

    /// <summary>
    /// True when the platform's angle equals the direction from start to it minus 90 degrees, mod
    /// 360; for example, a direction of 180 needs angle 90. Non-stairs never lead down.
    /// </summary>
    public bool IsDownStairs(Coord start)
    {
        if (IsStairs())
        {
            int angle = o.Get<int>(Events.GetAngle);
            return ((start.AngleByAdjacent(o.Get<Coord>(Events.GetPositionCoord)) - 90).Mod(360)) == angle;
        }
        return false;
    }

    /// <summary>
    /// Stairs connect only from the two sides at ±90 degrees to the direction from start; with
    /// angle 90, directions 0 and 180 both match. Other platforms connect from any side.
    /// </summary>
    internal bool CanConnect(Coord start)
    {
        if (IsStairs())
        {
            int angle = o.Get<int>(Events.GetAngle);
            int angleConnected = start.AngleByAdjacent(o.Get<Coord>(Events.GetPositionCoord));
            return ((angleConnected + 90).Mod(360)) == angle || ((angleConnected - 90).Mod(360)) == angle;
        }
        return true;
    }

    void RemovedFromGameWorld()
    {
        // Closes the height given by the same formula, at the same coordinate, that
        // UpdateHeightMap opened.
        o.model.CloseHeights(o.Get<Coord>(Events.GetPositionCoord), new int[] { CalculateHeight() }, true);
    }

}

public class PlatformSpec : AbstractObjectSpec
{
    public bool isStairs;

    public override void Load(ObjectSpec spec)
    {
        // Leaves the spec with no walk heights of its own; PlatformData supplies height through
        // OpenHeights.
        spec.map.walkHeightMap.Clear();
    }

    public override void CreateData(ObjectData o)
    {
        if (o.platform == null)
        {
            o.platform = new PlatformData();
        }
    }
}
