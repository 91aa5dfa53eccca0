/*
 * Copies the text component and places the copy under the original, anchored from its right edge
 * at unit scale.
 */
using UnityEngine;
using TMPro;


public class ScrollingTextWrapper : TextWrapper {
  TextMeshProUGUI clone;

  public override void CreateUI () {
    clone = TextMeshProUGUI.Instantiate (text);
    var cloneRectTransform = clone.rectTransform;
    cloneRectTransform.SetParent (text.rectTransform);
    cloneRectTransform.anchorMin = new Vector2 (1, .5f);
    cloneRectTransform.localScale = Vector3.one;
  }


  public override void Style () {
  }
}
