/*
 * Reveals text like a typewriter, showing one more character every 0.05 seconds. When done it
 * waits 2.5 seconds and, if FadeOut was requested, fades out, clears the text, restores alpha and
 * runs the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class RevealTextWrapper : TextWrapper {
  Action DoOnComplete;

  bool fadeOut;

  public override void CreateUI () {
    base.CreateUI ();
  }


  public override void Style () {
    base.Style ();
  }


  public RevealTextWrapper SetOnComplete (Action doOnComplete) {
    // Uses +=, so every callback added stays and each one runs.
    DoOnComplete += doOnComplete;
    return this;
  }

  public RevealTextWrapper Reveal (string t) {
    // Stops the coroutine by name so a new Reveal call cancels the one still running.
    StopCoroutine ("RevealOverTime");
    StartCoroutine ("RevealOverTime", t);
    return this;
  }


  IEnumerator RevealOverTime (string t) {
    text.text = t;
    int counter = 0;
    // Uses <= so the last step shows every character; a 3-character string takes 4 steps.
    while (counter <= t.Length) {
      text.maxVisibleCharacters = counter++;
      yield return new WaitForSeconds (.05f);
    }

    yield return new WaitForSeconds (2.5f);
    // The completion callbacks run only on this fade path.
    if (fadeOut) {
      UITransitions.FadeOut (gameObject, .4f, () => {
        text.text = string.Empty;
        canvasGroup.alpha = 1;
        if (DoOnComplete != null) {
          DoOnComplete ();
        }
      }, 0, false);
    }
  }


  public RevealTextWrapper FadeOut () {
    fadeOut = true;
    return this;
  }
}
