/*
 * An ImageWrapper whose image is tinted with the style's background color.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel : ImageWrapper {

	public override void CreateUI () {
    base.CreateUI ();
	}


  public override void Style () {
    base.Style ();
    image.color = style.backgroundColor;
  }
}
