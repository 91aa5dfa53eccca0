/*
 * Adds a RectMask2D so children are clipped to this rect.
 */
using UnityEngine;
using UnityEngine.UI;


public class RectMask2DWrapper : UIObject {
  public override void CreateUI () {
    gameObject.AddComponent<RectMask2D> ();
  }


  public override void Style () {
  }
}
