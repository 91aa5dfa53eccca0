/*
 * Holds placement settings for held items and attaches a HeldData to the contained part if absent.
 */
using UnityEngine;

public class HeldSpec : AbstractObjectSpec
{
    public Vector3 offset;

    public Vector3 walkInsideOffset;

    public bool doBob = false;

    public override void CreateData(ObjectData o)
    {
        if (o.contained.held == null)
        {
            o.contained.held = new HeldData();
        }
    }
}
