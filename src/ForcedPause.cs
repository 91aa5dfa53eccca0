using System;

/// <summary>
/// A pause the game makes itself until the player deals with something: a research choice
/// (researchWindow Ecology or Science), a rank-up (Prestige) or a message. While it is first in
/// line, the clock button shows statementCode and image, and clicking it opens that window.
/// </summary>
public class ForcedPause {
	public string statementCode;
	public string image;
	public bool ignoreColorBlock;
	public MessageData message;
	public PointType? researchWindow;

	/// <summary>
	/// Render thread.
	/// </summary>
	public Action GetCallback() {
		GameUI gameUI = SingletonPrefab<Backbone>.instance.gameUI;
		if (researchWindow == PointType.Prestige) {
			return () => gameUI.prestigeWindow.Open(true);
		}
		if (researchWindow != null) {
			PointType type = researchWindow.Value;
			return () => gameUI.researchWindowByPointType[type].Open(true);
		}
		MessageData m = message;
		return () => gameUI.newMessage.Open(m);
	}
}
