// Stands in for the GoKit tween library: Go (the tween runner), GoTween, AbstractGoTween.
using System;
using System.Collections.Generic;
using UnityEngine;

// The runner lives on a GameObject made on first use; its Update steps every tween once a frame.
public class Go : MonoBehaviour {
	static Go _instance;
	List<GoTween> tweens = new List<GoTween>();

	static Go instance {
		get {
			if (_instance == null) {
				GameObject go = new GameObject("GoKit");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<Go>();
			}
			return _instance;
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config) {
		return add(new GoTween(target, duration, config, false));
	}

	public static GoTween from(object target, float duration, GoTweenConfig config) {
		return add(new GoTween(target, duration, config, true));
	}

	static GoTween add(GoTween tween) {
		instance.tweens.Add(tween);
		return tween;
	}

	void Update() {
		float dt = Time.deltaTime;
		foreach (GoTween tween in tweens.ToArray()) {
			if (!tween.IsAlive()) {
				tweens.Remove(tween);
				continue;
			}
			if (tween.Step(dt)) {
				tweens.Remove(tween);
				tween.Complete();
			}
		}
	}
}

public abstract class AbstractGoTween {
	protected Action<AbstractGoTween> onComplete;
	protected Action<AbstractGoTween> onUpdate;

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) {
		this.onComplete = onComplete;
	}

	public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate) {
		this.onUpdate = onUpdate;
	}
}

public class GoTween : AbstractGoTween {
	object target;
	float duration;
	float elapsed;
	GoEaseType easeType;
	List<GoTweenConfig.Property> properties;

	internal GoTween(object target, float duration, GoTweenConfig config, bool isFrom) {
		this.target = target;
		this.duration = duration;
		easeType = config.easeType;
		properties = config.properties;
		foreach (GoTweenConfig.Property p in properties) {
			p.Prepare(target, isFrom);
		}
		if (isFrom) {
			Apply(0);
		}
	}

	// A destroyed engine object as target ends the tween without its callbacks.
	internal bool IsAlive() {
		return !(target is UnityEngine.Object o) || o != null;
	}

	// Returns true once the end is reached.
	internal bool Step(float dt) {
		elapsed += dt;
		float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
		Apply(GoEase.Apply(easeType, t));
		if (onUpdate != null) {
			onUpdate(this);
		}
		return t >= 1;
	}

	void Apply(float t) {
		foreach (GoTweenConfig.Property p in properties) {
			p.Apply(target, t);
		}
	}

	internal void Complete() {
		if (onComplete != null) {
			onComplete(this);
		}
	}
}
