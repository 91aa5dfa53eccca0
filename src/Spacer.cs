/*
 * UI object that only sets a lower-center pivot and applies no style.
 */
using UnityEngine;

public class Spacer : UIObject
{
    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerCenter);
    }

    public override void Style()
    {

    }
}
