/*
 * Object-side state of a floor object: the coord and angle where it sits. It registers its
 * handlers on the object, marks the model's cells as floor on load and on each placement, reports
 * position and angle, and picks meshes by the checkerboard parity of its coord.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloorData : ObjectDataChild
{
    public Coord coord;

    public int angle;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet(this, Events.GetPosition, GetPosition);
        o.RegisterGet(this, Events.GetAngle, GetAngle);
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterGet(this, Events.CanBeDeleted, CanBeDeleted);
    }

    /// <summary>
    /// Placement replaces coord and angle and marks the floor cells again.
    /// </summary>
    public void PlaceAtCoordWithAngle(Coord coord, int angle)
    {
        this.coord = coord;
        this.angle = angle;
        SetFloor();
    }

    void Init()
    {
       
    }

    void Load()
    {
        SetFloor();
    }

    void SetFloor()
    {
        // Marks as floor each world coord the object's map yields for 'x'.
        foreach (var worldCoord in o.map.CycleWorldCoords('x'))
        {
            o.model.SetCoordToFloor(worldCoord, o);
        }
    }

    void PostAssignToGameScene()
    {
        // Pushes the stored coord and angle to the view once the object is in the game scene.
        o.Do(Events.ViewPositionUpdated, this.coord.ToVector());
        o.Do(Events.ViewAngleUpdated, angle);
    }

    Coord GetPositionCoord()
    {
        return coord;
    }

    Vector3 GetPosition()
    {
        return coord.ToVector();
    }

    int GetAngle()
    {
        return angle;
    }

    void EditVisualObject(VisualObject vo)
    {
        // Passes the m+n parity as the only parameter together with the object, so hidden meshes
        // and per-mesh patterns are consulted; SelectMeshes takes over the list.
        if (o.GetSpec().fbx.selectMesh != null)
        {
            List<int> parameters = ListPool<int>.GetList();
            parameters.Add(Utility.Mod(coord.m + coord.n, 2));
            o.GetSpec().fbx.selectMesh.SelectMeshes(vo, parameters, null, null, o);
        }
    }

    bool CanBeDeleted()
    {
        // Floors always refuse deletion.
        return false;
    }
}
