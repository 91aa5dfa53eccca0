/*
 * Sets up staff at the spec level. Load registers a visual-edit handler and keeps the spec,
 * CreateData gives each object a StaffData if it has none, and EditVisualObject shows a fixed
 * default look, with both body slots at 1 and every clothing and texture slot at 0.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class StaffSpec : AbstractObjectSpec
{
    private ObjectSpec spec;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        // Kept so that EditVisualObject can reach the spec's fbx mesh selector.
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
        if (o.staff == null)
        {
            o.staff = new StaffData();
        }
    }

    private void EditVisualObject(VisualObject vo)
    {
        List<int> bodyAppearances = ListPool<int>.GetList();
        bodyAppearances.Add(1); // gender
        bodyAppearances.Add(1); // skin

        List<int> clothesAppearances = ListPool<int>.GetList();
        clothesAppearances.Add(0); // cap
        clothesAppearances.Add(0);
        clothesAppearances.Add(0);
        clothesAppearances.Add(0);
        clothesAppearances.Add(0);
        clothesAppearances.Add(0); //glasses

        List<int> textureAppearances =
            ListPool<int>.GetList();
        textureAppearances.Add(0); // cap
        textureAppearances.Add(0);
        textureAppearances.Add(0);
        textureAppearances.Add(0);
        textureAppearances.Add(0);
        textureAppearances.Add(0);

        // Unlike StaffData.EditVisualObject, no object is passed here.
        spec.fbx.selectMesh.SelectMeshes(vo, bodyAppearances, clothesAppearances, textureAppearances, null);
    }
}
