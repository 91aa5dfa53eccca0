using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The window of one selected object: its name in the title bar, its type below, then one of each
/// window component. Every component is built once and shows itself only for an object it applies
/// to, so a pooled window serves any object. UpdateValues reads the object on the model thread and
/// dismisses the window once the object is gone.
/// </summary>
public class ObjectWindow : LayoutPanel {
	public const float WindowWidth = 295f;

	TitleBar titleBar;
	TextWrapper typeText;
	List<IWindowComponent> components = new List<IWindowComponent>();
	Dictionary<string, Action> doByEvent = new Dictionary<string, Action>();

	public ObjectData currentObject;

	public override void CreateUI() {
		base.CreateUI();
		id = GetInstanceID().ToString();
		Anchor(UIAnchor.BottomRight).Pivot(UIAnchor.BottomRight);
		Vertical().DisableChildForceExpandHeight().Width(WindowWidth);
		contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

		OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2).Finish().CloseStyle();
		OpenStyle(StyleSheet.TitleBar).OpenStyle(StyleSheet.ObjectWindowName)
			.Add(out titleBar).OnDismiss(Dismiss).Height(55)
			.Finish()
		.CloseStyle().CloseStyle();
		OpenStyle(StyleSheet.ObjectWindowType)
			.Add(out typeText).Alignment(TextAlignmentOptions.Midline).Height(25)
			.Finish()
		.CloseStyle();

		AddWindowComponent<WindowComponents.ContentsGrid>();
		AddWindowComponent<WindowComponents.ConnectTo>();
		AddWindowComponent<WindowComponents.Entrance>();
		AddWindowComponent<WindowComponents.VendingMachine>();
		AddWindowComponent<WindowComponents.Autofeeder>();
		AddWindowComponent<WindowComponents.Podium>();
		AddWindowComponent<WindowComponents.Guest>();
		AddWindowComponent<WindowComponents.Animal>();
		AddWindowComponent<WindowComponents.Chemistry>();
		AddWindowComponent<WindowComponents.StickerGridSpec>();
		AddWindowComponent<WindowComponents.Staff>();
	}

	void AddWindowComponent<T>() where T : UIObject, IWindowComponent {
		T component;
		Add(out component).Finish();
		component.gameObject.SetActive(false);
		components.Add(component);
	}

	public override void Style() {
		base.Style();
	}

	/// <summary>
	/// Runs on the render thread; the components fill in once the model thread has read the object.
	/// </summary>
	internal void SetObject(ObjectData o) {
		currentObject = o;
		titleBar.Text(o.name);
		typeText.Text(string.Empty);
		UpdateValues();
	}

	internal void UpdateValues() {
		ObjectData o = currentObject;
		if (o == null) {
			return;
		}
		ModelThread.Do(id, () => {
			if (currentObject != o) {
				return;
			}
			if (!o.isAlive) {
				RenderThread.Do(id, Dismiss);
				return;
			}
			string name = o.name;
			string type = o.GetSpecDisplayName();
			foreach (IWindowComponent component in components) {
				component.UpdateValues(o);
			}
			RenderThread.Do(id, () => {
				titleBar.Text(name);
				typeText.Text(type);
			});
		});
	}

	public override void Dismiss() {
		Backbone.instance.gameUI.windowManager.DismissObjectWindow(this);
	}

	internal void PostDismiss() {
		currentObject = null;
		foreach (IWindowComponent component in components) {
			component.PostDismiss();
		}
	}

	/// <summary>
	/// A component asks to hear about an event sent to its window, e.g. Events.OpenOnAdvanced.
	/// </summary>
	public void RegisterDo(object listener, string eventName, Action handler) {
		Action existing;
		doByEvent.TryGetValue(eventName, out existing);
		doByEvent[eventName] = existing + handler;
	}

	public void Do(string eventName) {
		Action handler;
		if (doByEvent.TryGetValue(eventName, out handler)) {
			handler();
		}
	}
}
