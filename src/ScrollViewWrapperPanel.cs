/*
 * Adds an Image to the scroll view and tints it with the style's background color after the base
 * class styles the scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;


public class ScrollViewWrapperPanel : ScrollViewWrapper {
  Image background;

  public override void CreateUI () {
    base.CreateUI ();
    background = gameObject.AddComponent <Image> ();
  }


  public override void Style () {
    base.Style ();
    background.color = style.backgroundColor;
  }
}
