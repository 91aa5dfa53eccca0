using UnityEngine;

/// <summary>
/// A window that the WindowManager opens and dismisses whole. A dismissable window closes with
/// CloseAllWindows; an immobile one keeps its place and stays out of the fade of FadeOutWindows.
/// </summary>
public interface IWindow {
	GameObject gameObject { get; }
	bool dismissable { get; }
	bool immobile { get; }
	void Dismiss();
	void PostDismiss();
	void UpdateValues();
	void OnOpen();
}
