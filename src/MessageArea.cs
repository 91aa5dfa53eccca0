using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads one message: its text, the objectives of the side objective it offers, the level-up
/// choice of a staff member's promotion, the trade, the enclosed objects (click to pick one up)
/// and the replies. The message log and the new-message pop-up each have one; NewMessage() marks
/// the pop-up's, so replies and trades reload the pop-up instead of the log.
/// </summary>
public class MessageArea : UIObject {
	ScrollViewWrapper scrollView;
	Layout content;
	TextWrapper messageText;
	TextWrapper objectivesText;
	LevelUp levelUp;
	Trade trade;
	ObjectGrid enclosedGrid;
	Reply reply;

	MessageData currentMessage;
	bool newMessage;

	public override void CreateUI() {
		id = GetInstanceID().ToString();
		OpenStyle(StyleSheet.MessageAreaBackground)
			.Add<BackgroundImage>().Anchor(UIAnchor.Stretch).Finish()
			.Add(out scrollView).AddScrollBar(14).Anchor(UIAnchor.Stretch).Finish()
		.CloseStyle();

		Add(out content).Vertical().ScaledSpacing(20).Padding(0, 0, 25, 25).DisableChildForceExpandHeight().Anchor(UIAnchor.TopStretch).Pivot(UIAnchor.TopCenter)
			.OpenStyle(StyleSheet.MessageText)
				.Add(out messageText).Alignment(TextAlignmentOptions.TopLeft).Margin(30, 30, 0, 0).Finish()
				.Add(out objectivesText).Alignment(TextAlignmentOptions.TopLeft).Margin(30, 30, 0, 0).Finish()
			.CloseStyle()
			.Add(out levelUp).Finish()
			.Add(out trade).Finish()
			.Add(out enclosedGrid).SetNoText().OnClick(PickUpEnclosed).OnHoverOver(HoverOverEnclosed).OnHoverOut(HoverOutEnclosed).CellSize(90, 90).Contraint(GridLayoutGroup.Constraint.FixedRowCount, 1).Finish()
			.Add(out reply).Finish()
		.Finish();
		messageText.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		objectivesText.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		content.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		scrollView.SetScrollableArea(content.rectTransform);

		levelUp.gameObject.SetActive(false);
		enclosedGrid.gameObject.SetActive(false);
		content.gameObject.SetActive(false);
	}

	public override void Style() {
	}

	public MessageArea NewMessage() {
		newMessage = true;
		trade.NewMessage();
		reply.NewMessage();
		return this;
	}

	/// <summary>
	/// Runs on the render thread. Opening a message marks it read; null shows nothing.
	/// </summary>
	public void SetMessage(MessageData mData) {
		currentMessage = mData;
		if (mData == null) {
			content.gameObject.SetActive(false);
			return;
		}
		ModelThread.Do(id, () => {
			if (currentMessage != mData) {
				return;
			}
			mData.isNew = false;
			string[] inserts = mData.inserts != null ? mData.inserts.SSAll().ToArray() : new string[0];
			string text = SS.Get(mData.id, inserts);
			string objectives = GetObjectivesText(mData);
			ObjectData staff = mData.levelUp != 0 ? ModelThread.model.GetObjectByUID(mData.levelUp) : null;
			RenderThread.Do(id, () => {
				if (currentMessage != mData) {
					return;
				}
				content.gameObject.SetActive(true);
				messageText.Text(text);
				objectivesText.gameObject.SetActive(objectives != null);
				objectivesText.Text(objectives ?? string.Empty);
				if (staff != null) {
					levelUp.gameObject.SetActive(true);
					levelUp.SetStaffRenderThread(staff, mData.uid, newMessage);
				} else {
					levelUp.gameObject.SetActive(false);
				}
				trade.SetTrade(mData);
				reply.SetReplies(mData);
				ReloadContentsGrid();
				scrollView.ScrollToTop();
			});
		});
	}

	/// <summary>
	/// The objectives and reward of the section a side-objective message offers, on the model
	/// thread; null when the message lists none.
	/// </summary>
	static string GetObjectivesText(MessageData mData) {
		ScenarioData scenario = ModelThread.model.playerData.scenario;
		ScenarioSection section;
		if (mData.dontListObjectives || mData.objectiveId == null || scenario == null || !scenario.sectionById.TryGetValue(mData.objectiveId, out section) || section.objectives == null) {
			return null;
		}
		string[] sectionInserts = section.inserts != null ? section.inserts.SSAll().ToArray() : new string[0];
		string result = SS.Get("objectivesColon");
		foreach (Objective objective in section.objectives) {
			result += Utility.NewLineBulletPoint(SS.Get(objective.id, objective.GetInserts(ModelThread.model)));
		}
		if (section.reward != null) {
			result += "\n\n" + SS.Get("rewardColon", section.reward.GetString(sectionInserts));
		}
		return result;
	}

	/// <summary>
	/// -1 reloads the message shown; another UID shows that message (0, none, clears the area).
	/// </summary>
	public void Reload(int messageUID) {
		MessageData shown = currentMessage;
		ModelThread.Do(() => {
			MessageData mData = messageUID == -1 ? shown : ModelThread.model.playerData.logManager.GetMessage(messageUID);
			RenderThread.Do(() => SetMessage(mData));
		});
	}

	/// <summary>
	/// The enclosed objects can be taken once the trade is complete or a reply chosen.
	/// </summary>
	public void ReloadContentsGrid() {
		MessageData mData = currentMessage;
		if (mData == null) {
			enclosedGrid.gameObject.SetActive(false);
			return;
		}
		ModelThread.Do(() => {
			List<ObjectData> enclosed = mData.GetEnclosed(ModelThread.model);
			List<ObjectButton.Data> buttons = new List<ObjectButton.Data>();
			if (enclosed != null) {
				foreach (ObjectData o in enclosed) {
					buttons.Add(new ObjectButton.Data(o));
				}
			}
			RenderThread.Do(() => {
				if (currentMessage != mData) {
					return;
				}
				enclosedGrid.gameObject.SetActive(buttons.Count > 0);
				enclosedGrid.SetObjectsAndNames(buttons);
			});
		});
	}

	void PickUpEnclosed(ObjectData o) {
		ModelThread.Do(() => {
			if (ModelThread.model.playerData.handData.AttemptPickUp(o, NoTool.instance)) {
				RenderThread.Do(() => {
					Backbone.instance.gameUI.tooltip.HideTooltip(o);
					ReloadContentsGrid();
				});
			}
		});
	}

	void HoverOverEnclosed(ObjectData o) {
		Backbone.instance.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(o.name, SS.Get("clickToPickUp")), o);
	}

	void HoverOutEnclosed(ObjectData o) {
		Backbone.instance.gameUI.tooltip.HideTooltip(o);
	}
}
