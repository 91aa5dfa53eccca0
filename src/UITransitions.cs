using System;
using UnityEngine;

/// <summary>
/// Fades a GameObject in or out through the alpha of its CanvasGroup, over frames. A fade in
/// activates the object first; a fade out stops it taking clicks at once and deactivates it at the
/// end. A new fade on the same object replaces the one running, whose callback is then dropped.
/// </summary>
public static class UITransitions {
	const float DefaultDuration = 0.2f;

	/// <summary>
	/// blocksRaycasts says whether the object takes clicks once faded in; a tooltip passes false.
	/// </summary>
	public static void FadeIn(GameObject go, float duration = DefaultDuration, Action onComplete = null, float delay = 0f, bool blocksRaycasts = true) {
		// A hidden object, or one never faded before (a dialog just built), starts from clear; one
		// already showing goes on from its alpha.
		bool fromClear = !go.activeSelf || go.GetComponent<Fade>() == null;
		go.SetActive(true);
		Fade fade = GetFade(go);
		if (fromClear) {
			fade.group.alpha = 0f;
		}
		fade.Begin(1f, duration, delay, blocksRaycasts, onComplete);
	}

	public static void FadeIn(GameObject go, Action onComplete, float delay = 0f) {
		FadeIn(go, DefaultDuration, onComplete, delay);
	}

	/// <summary>
	/// holdForInputCheck keeps the object taking clicks until the fade ends.
	/// </summary>
	public static void FadeOut(GameObject go, float duration = DefaultDuration, Action onComplete = null, float delay = 0f, bool holdForInputCheck = false) {
		Fade fade = GetFade(go);
		if (!holdForInputCheck) {
			fade.group.blocksRaycasts = false;
		}
		// An object that is not in the active hierarchy gets no frames, so it ends at once.
		if (!go.activeInHierarchy) {
			fade.enabled = false;
			fade.group.alpha = 0f;
			fade.group.blocksRaycasts = false;
			go.SetActive(false);
			if (onComplete != null) {
				onComplete();
			}
			return;
		}
		fade.Begin(0f, duration, delay, false, onComplete);
	}

	public static void FadeOut(GameObject go, Action onComplete) {
		FadeOut(go, DefaultDuration, onComplete);
	}

	static Fade GetFade(GameObject go) {
		Fade fade = go.GetComponent<Fade>();
		if (fade == null) {
			fade = go.AddComponent<Fade>();
			fade.group = go.GetComponent<CanvasGroup>();
			if (fade.group == null) {
				fade.group = go.AddComponent<CanvasGroup>();
			}
		}
		return fade;
	}

	/// <summary>
	/// Steps one fade a frame; disabled while no fade runs.
	/// </summary>
	class Fade : MonoBehaviour {
		public CanvasGroup group;
		float from;
		float to;
		float duration;
		float delay;
		float time;
		bool blocksRaycasts;
		Action onComplete;

		public void Begin(float to, float duration, float delay, bool blocksRaycasts, Action onComplete) {
			from = group.alpha;
			this.to = to;
			this.duration = duration;
			this.delay = delay;
			this.blocksRaycasts = blocksRaycasts;
			this.onComplete = onComplete;
			time = 0f;
			enabled = true;
		}

		void Update() {
			if (delay > 0f) {
				delay -= Time.deltaTime;
				return;
			}
			time += Time.deltaTime;
			if (time < duration) {
				group.alpha = Mathf.Lerp(from, to, time / duration);
				return;
			}
			group.alpha = to;
			enabled = false;
			group.blocksRaycasts = blocksRaycasts;
			if (to == 0f) {
				gameObject.SetActive(false);
			}
			Action done = onComplete;
			onComplete = null;
			if (done != null) {
				done();
			}
		}
	}
}
