/*
 * Shows a Texture2D. Texture first releases any previous texture through CleanUp. It then sizes
 * the image to the texture's native size, or to a fixed width with a height that keeps the aspect
 * ratio.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class RawImageWrapper : UIObject {
  public RawImage image;
  Texture2D tex;
  bool dontDestroyTexWhenFinished;

  public override void CreateUI () {
    Pivot (UIAnchor.Center);
    image = gameObject.AddComponent <RawImage> ();
    image.color = Color.white;
  }


  public override void Style () {
  }

  
  public RawImageWrapper Texture (Texture2D tex, float width = 0f, bool dontDestroyTextureWhenFinished = false) {
    CleanUp ();
    this.tex = tex;
    image.texture = tex;
    this.dontDestroyTexWhenFinished = dontDestroyTextureWhenFinished;

    // Example: a 200x100 texture with width 80 gets height 40.
    if(width == 0f) {
      PreferredWidth (tex.width);
      PreferredHeight (tex.height);
      FlexibleWidth (0f);
      FlexibleHeight (0f);
    } else {
      FixedWidth (width);
      FixedHeight ((tex.height / (float)tex.width) * width);
    }

    return this;
  }


  /// <summary>
  /// Does nothing unless a texture is assigned. Destroys it unless Texture was told not to.
  /// </summary>
  internal void CleanUp () {
    if (image.texture != null) {
      if (!dontDestroyTexWhenFinished) {
        UnityEngine.Object.Destroy (image.texture);
      }
      image.texture = null;
      tex = null;
    }
  }


  internal Texture2D GetTexture() {
    return tex;
  }
}
