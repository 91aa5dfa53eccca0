using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One row of the message list: the message's icon and title, and a delete button while hovered.
/// The list tints it through SetColorBlock (read, new or open) and keeps its message UID in id.
/// </summary>
public class LogRow : BasicButton {
	const float RowHeight = 50f;

	ImageWrapper icon;
	TextWrapper title;
	public FlatImageButton delete;

	Data data;
	bool deleting;

	public override void CreateUI() {
		base.CreateUI();
		Anchor(UIAnchor.TopStretch).Pivot(UIAnchor.TopCenter).Height(RowHeight);
		Add(out icon).Anchor(UIAnchor.MiddleLeft).Pivot(UIAnchor.MiddleLeft).X(8).Width(34).Height(34).Finish();
		OpenStyle(StyleSheet.MessageText)
			.Add(out title).Alignment(TextAlignmentOptions.MidlineLeft).Truncate().Margin(50, 40, 0, 0).Anchor(UIAnchor.Stretch)
			.Finish()
		.CloseStyle();
		OpenStyle(StyleSheet.MessageDeleteButton)
			.Add(out delete).Image("delete", 0.5f).OnClick(DeleteClicked).Tooltip("deleteMessageTooltip")
				.Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).X(-4).Width(32).Height(32)
			.Finish()
		.CloseStyle();
		icon.image.raycastTarget = false;
		title.RaycastTarget(false);
		delete.gameObject.SetActive(false);
	}

	public override void Style() {
		base.Style();
	}

	public void SetData(Data data) {
		this.data = data;
		deleting = false;
		title.Text(data.text);
		if (data.icon != null) {
			icon.Image(data.icon);
			icon.gameObject.SetActive(true);
		} else {
			icon.gameObject.SetActive(false);
		}
	}

	public bool IsMessage(int uid) {
		return data != null && data.isMessage && data.messageUID == uid;
	}

	public override void OnPointerEnter(PointerEventData eventData) {
		base.OnPointerEnter(eventData);
		if (data != null && data.isMessage && !deleting) {
			delete.gameObject.SetActive(true);
		}
	}

	public override void OnPointerExit(PointerEventData eventData) {
		base.OnPointerExit(eventData);
		delete.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only a message the log may tidy away (or a level-up message) is deleted; the row then shrinks
	/// away and the list reloads.
	/// </summary>
	void DeleteClicked() {
		int uid = data.messageUID;
		ModelThread.Do(() => {
			var logManager = ModelThread.model.playerData.logManager;
			logManager.DeleteMessage(uid);
			if (logManager.IsMessageExists(uid)) {
				RenderThread.Do(() => Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("cannotDeleteMessage")));
				return;
			}
			logManager.RefreshNewMessageCountModel();
			RenderThread.Do(() => AnimateDelete(true));
		});
	}

	/// <summary>
	/// Shrinks the row to nothing. With refresh, the message window reloads afterwards, by when the
	/// message should be gone from the log.
	/// </summary>
	public void AnimateDelete(bool refresh) {
		deleting = true;
		delete.gameObject.SetActive(false);
		Go.to(rectTransform, 0.3f, new GoTweenConfig().scale(new Vector3(1f, 0f, 1f)).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(t => {
			if (refresh) {
				Backbone.instance.gameUI.messageWindow.Reload();
			}
		});
	}

	public void AnimateDeleteIfType(string type) {
		if (data != null && data.type != null && data.type == type) {
			AnimateDelete(false);
		}
	}

	public void PostDismiss() {
		deleting = false;
		delete.gameObject.SetActive(false);
	}

	public class Data {
		public string text;
		public int messageUID;
		public bool isMessage;
		public string type;
		public int value;
		public string icon;
		public bool isNew;
		public bool isCurrent;

		public Data(string text, int messageUID, bool isMessage, string type, int value, string icon, bool isNew) {
			this.text = text;
			this.messageUID = messageUID;
			this.isMessage = isMessage;
			this.type = type;
			this.value = value;
			this.icon = icon;
			this.isNew = isNew;
		}
	}
}
