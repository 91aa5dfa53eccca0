/*
 * Spec side of floor objects: gives each object a FloorData and, when the FBX spec has a mesh
 * selection, picks meshes for a visual object by the parity of its position coord.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloorSpec : AbstractObjectSpec
{
    private ObjectSpec spec;

    public bool rotatable;
    
    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
        if (o.floor == null)
        {
            o.floor = new FloorData();
        }
    }

    void EditVisualObject(VisualObject vo)
    {
        // Passes no object data, so no hidden-mesh or pattern lookup happens, and SelectMeshes
        // pads random numbers with zeros.
        Coord at = new Coord(vo.position);
        if (spec.fbx.selectMesh != null)
        {
            List<int> p = ListPool<int>.GetList();
            p.Add(Utility.Mod(at.m + at.n, 2));
            spec.fbx.selectMesh.SelectMeshes(vo, p);
        }
        
    }
}
