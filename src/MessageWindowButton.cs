using TMPro;

/// <summary>
/// The game bar's message button, with the number of unread messages in its corner (hidden at 0).
/// </summary>
public class MessageWindowButton : FlatImageButton {
	TextWrapper count;

	public override void CreateUI() {
		base.CreateUI();
		Add(out count).Alignment(TextAlignmentOptions.MidlineRight).Margin(0, 8, 0, 0).Anchor(UIAnchor.Stretch).Finish();
		count.RaycastTarget(false);
		count.gameObject.SetActive(false);
	}

	public override void Style() {
		base.Style();
	}

	public void SetNumberOfNewMessages(int n) {
		count.gameObject.SetActive(n > 0);
		count.Text(n.ToString());
	}
}
