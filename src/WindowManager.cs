using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the windows of the game screen: the single windows (staff, ledger, cashflow and any other
/// IWindow opened through it) and one ObjectWindow per selected object, pooled for reuse. Opening
/// what is already open closes it again when the "secondTimeSelected" setting is "closeWindow" (the
/// default). A window opened partly off screen is moved inside it.
/// </summary>
public class WindowManager : UIObject {
	/// <summary>
	/// Object windows line up leftwards from the bottom right, above the game bar.
	/// </summary>
	const float ObjectWindowMargin = 10f;
	const float ObjectWindowY = 94f;

	public StaffWindow staffWindow;
	public LedgerWindow ledgerWindow;
	public CashflowWindow cashflowWindow;

	List<IWindow> openWindows = new List<IWindow>();
	List<ObjectWindow> objectWindows = new List<ObjectWindow>();
	Stack<ObjectWindow> freeObjectWindows = new Stack<ObjectWindow>();
	List<GameObject> fadedOutWindows = new List<GameObject>();

	public override void CreateUI() {
		Anchor(UIAnchor.Stretch);
		OpenStyle(StyleSheet.Window)
			.Add(out staffWindow).Finish()
			.Add(out ledgerWindow).Finish()
			.Add(out cashflowWindow).Finish()
		.CloseStyle();
		staffWindow.gameObject.SetActive(false);
		ledgerWindow.gameObject.SetActive(false);
		cashflowWindow.gameObject.SetActive(false);
	}

	public override void Style() {
	}

	static bool IsSecondTimeCloses() {
		return GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow") == "closeWindow";
	}

	public void OpenWindow(IWindow window) {
		if (openWindows.Contains(window)) {
			if (window.dismissable && IsSecondTimeCloses()) {
				window.Dismiss();
				return;
			}
			if (!window.immobile) {
				window.gameObject.transform.SetAsLastSibling();
			}
			return;
		}
		openWindows.Add(window);
		UITransitions.FadeIn(window.gameObject);
		if (!window.immobile) {
			window.gameObject.transform.SetAsLastSibling();
			KeepOnScreen(window.gameObject.GetRectTransform());
		}
		window.OnOpen();
	}

	public void DismissSingleWindow(IWindow window) {
		bool wasOpen = openWindows.Remove(window);
		fadedOutWindows.Remove(window.gameObject);
		UITransitions.FadeOut(window.gameObject);
		if (wasOpen) {
			window.PostDismiss();
		}
	}

	/// <summary>
	/// Null when the object's window was open and this closed it.
	/// </summary>
	public ObjectWindow OpenWindow(ObjectData o) {
		ObjectWindow window = GetObjectWindowAssociatedWithObject(o);
		if (window != null) {
			if (IsSecondTimeCloses()) {
				DismissObjectWindow(window);
				return null;
			}
			window.rectTransform.SetAsLastSibling();
			return window;
		}
		window = freeObjectWindows.Count > 0 ? freeObjectWindows.Pop() : CreateObjectWindow();
		window.rectTransform.anchoredPosition = new Vector2(-UIKit.ScaleXDimension(ObjectWindowMargin + objectWindows.Count * (ObjectWindow.WindowWidth + ObjectWindowMargin)), UIKit.ScaleYDimension(ObjectWindowY));
		objectWindows.Add(window);
		window.rectTransform.SetAsLastSibling();
		UITransitions.FadeIn(window.gameObject);
		window.SetObject(o);
		KeepOnScreen(window.rectTransform);
		return window;
	}

	ObjectWindow CreateObjectWindow() {
		ObjectWindow window;
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.Window);
		Add(out window).Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return window;
	}

	internal void DismissObjectWindow(ObjectWindow window) {
		if (!objectWindows.Remove(window)) {
			return;
		}
		fadedOutWindows.Remove(window.gameObject);
		UITransitions.FadeOut(window.gameObject);
		window.PostDismiss();
		freeObjectWindows.Push(window);
	}

	public ObjectWindow GetObjectWindowAssociatedWithObject(ObjectData o) {
		foreach (ObjectWindow window in objectWindows) {
			if (window.currentObject == o) {
				return window;
			}
		}
		return null;
	}

	/// <summary>
	/// Leaves windows that cannot be dismissed, such as the objectives, open.
	/// </summary>
	public void CloseAllWindows() {
		foreach (ObjectWindow window in objectWindows.ToArray()) {
			DismissObjectWindow(window);
		}
		foreach (IWindow window in openWindows.ToArray()) {
			if (window.dismissable) {
				window.Dismiss();
			}
		}
	}

	/// <summary>
	/// Hides the open windows that can move, without closing them, until FadeInWindows.
	/// </summary>
	public void FadeOutWindows() {
		foreach (ObjectWindow window in objectWindows) {
			FadeOutWindow(window.gameObject);
		}
		foreach (IWindow window in openWindows) {
			if (!window.immobile) {
				FadeOutWindow(window.gameObject);
			}
		}
	}

	void FadeOutWindow(GameObject window) {
		if (!fadedOutWindows.Contains(window)) {
			fadedOutWindows.Add(window);
			UITransitions.FadeOut(window);
		}
	}

	public void FadeInWindows() {
		foreach (GameObject window in fadedOutWindows) {
			UITransitions.FadeIn(window);
		}
		fadedOutWindows.Clear();
	}

	public void UpdateValues() {
		foreach (IWindow window in openWindows.ToArray()) {
			window.UpdateValues();
		}
		foreach (ObjectWindow window in objectWindows) {
			window.UpdateValues();
		}
	}

	/// <summary>
	/// The frame after it opens, once the window has started and can be laid out to its size, moves
	/// it by the least amount that puts its rect inside this manager's.
	/// </summary>
	void KeepOnScreen(RectTransform window) {
		StartCoroutine(Utility.DoInOneFrame(() => MoveOnScreen(window)));
	}

	void MoveOnScreen(RectTransform window) {
		UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(window);
		Rect area = rectTransform.rect;
		Rect r = window.rect;
		Vector3 p = window.localPosition;
		Vector2 shift = Vector2.zero;
		if (p.x + r.xMax > area.xMax) {
			shift.x = area.xMax - (p.x + r.xMax);
		}
		if (p.x + r.xMin + shift.x < area.xMin) {
			shift.x = area.xMin - (p.x + r.xMin);
		}
		if (p.y + r.yMax > area.yMax) {
			shift.y = area.yMax - (p.y + r.yMax);
		}
		if (p.y + r.yMin + shift.y < area.yMin) {
			shift.y = area.yMin - (p.y + r.yMin);
		}
		window.anchoredPosition += shift;
	}
}
