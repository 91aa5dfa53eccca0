/*
 * Shows the objectives of one scenario section in a fixed, non-dismissable window. SetSection
 * reads each objective's completion on the model thread. It then hands the results to the render
 * thread, which opens the window if needed, writes the title and reward, rebuilds the pooled rows
 * and resizes after layout. The objectiveRows map links later text and completion updates to the
 * right row. AnimateOut and FadeOut play a sound, fade out and dismiss. In sandbox, non-main
 * sections also get an abandon button that asks for confirmation.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ObjectivesWindow : UIObject, IWindow {

    /// <summary>
    /// Holds one entry per objective currently shown; it is rebuilt by SetSection, and a repeated
    /// objective keeps only its last row.
    /// </summary>
    private Dictionary<Objective, ObjectiveRow> objectiveRows = new Dictionary<Objective, ObjectiveRow>(); 
    private ObjectPoolContainer rowPool;
    private TitleBar titleBar;
    private Layout mainPanel;
    private LayoutPanel container;
    private FlatImageButton abandonObjective;

    public ScenarioSection currentSection;

    public bool dismissable {
        get {
            return false;
        }
    }

    public bool immobile {
        get {
            return true;
        }
    }

    #region IWindow implementation

    GameObject IWindow.gameObject {
        get {
            return base.gameObject;
        }
    }

    #endregion

    public override void CreateUI() {
        Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.BottomCenter).Width(295).Height(325);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        // Pooled rows are built by CreateRow, which adds them into container, so instances are
        // only requested after CreateUI has assigned container.
        Add(out rowPool).SetCreateMethod(CreateRow).Finish();

        OpenStyle(StyleSheet.Window);
        Add(out mainPanel).Vertical().DisableChildForceExpandHeight().Anchor(UIAnchor.BottomCenter).Pivot(UIAnchor.BottomCenter).Width(295).OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopCenter).Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.TitleBar).OpenStyle(StyleSheet.ObjectivesTitleBar)
        .Add(out titleBar).ShowDismiss(false).SetNotDraggable().Height(73)
            .OpenStyle(StyleSheet.ObjectiveAbandonButton)
            .Add(out abandonObjective).Image("exit", 0.4f)
            .OnClick(AbandonObjective).Anchor(UIAnchor.BottomCenter).Pivot(UIAnchor.BottomCenter).X(-15).Y(15)
            .Finish()
            .CloseStyle()
        .Finish()
        .CloseStyle()
        .CloseStyle()
        .Add(out container).Vertical().DisableChildForceExpandHeight()
            .Finish()
        .Finish()
        .CloseStyle();

        // The container's height follows its rows' preferred heights, while its width is left to
        // the parent layout.
        container.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        container.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        this.AddComponent<ContainChildrenFitter>();
    }

    public override void Style() {
    }

    internal void SetSection(ScenarioSection section) {
        Debug.Log("SetSection: " + section.sectionId);
        currentSection = section;
        // Completion flags are computed here on the model thread and passed as a snapshot list
        // into the render-thread callback.
        ModelThread.Do(() => {
            List<Tuple<Objective, bool>> objectives = new List<Tuple<Objective, bool>>();
            foreach(Objective objective in section.objectives) {
                objectives.Add(new Tuple<Objective, bool>(objective, objective.IsComplete(ModelThread.model)));
            }
            RenderThread.Do(() => {
                // If the window is already showing, it is reused without another open or fade-in.
                if(!canvasGroup.IsActive()) {
                    Backbone.instance.gameUI.windowManager.OpenWindow(this);
                    UITransitions.FadeIn(gameObject, 0.5f);
                }
                // Null inserts become an empty array, and a null titleId falls back to sectionId
                // as the text key.
                string[] inserts = section.inserts != null ? section.inserts.SSAll().ToArray() : new string[0];
                titleBar.Text(SS.Get(section.titleId == null ? section.sectionId : section.titleId, inserts) + "\n<size=80%>" + SS.Get("rewardColon", section.reward.GetString(inserts))+ "</size>");
                // All rows are returned and the map is cleared first, so no row from the previous
                // section stays visible or reachable.
                rowPool.ReturnAllToPool();
                objectiveRows.Clear();
                // Backgrounds alternate, starting highlighted: the rows of three objectives get
                // true, false, true.
                bool highlighted = false;
                foreach(Tuple<Objective, bool> objective in objectives) {
                    ObjectiveRow row = rowPool.GetInstance<ObjectiveRow>();
                    row.rectTransform.SetParent(container.rectTransform, false);
                    row.SetObjectiveRenderThread(objective.obj1, objective.obj2);
                    objectiveRows[objective.obj1] = row;
                    if(highlighted) {
                        row.SetBackgroundHighlight(false);
                    } else {
                        row.SetBackgroundHighlight(true);
                    }
                    highlighted = !highlighted;
                }
                Resize();
            });
        });
        // This runs directly on the calling thread, outside the queued callbacks, and reads the
        // model from there.
        abandonObjective.gameObject.SetActive(ModelThread.model.IsSandbox() && !section.mainSection);
    }

    void Resize() {
        Backbone.instance.StartCoroutine(ResizeCoroutine());
    }

    /// <summary>
    /// Polls once per frame until the canvas group is active, then waits one more frame before
    /// copying mainPanel's height onto this window.
    /// </summary>
    IEnumerator ResizeCoroutine() {
        while(true) {
            if(canvasGroup.IsActive()) {
                yield return null;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mainPanel.rectTransform.rect.height);
                break;
            } else {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The two styles are closed in reverse order of opening, so the style stack is left as it was
    /// found.
    /// </summary>
    ObjectiveRow CreateRow() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.Window);
        ObjectiveRow row;
        container.Add(out row).Finish();
        CloseStyle();
        CloseStyle();
        return row;
    }

    internal void UpdateObjectiveText() {
        foreach(var pair in objectiveRows) {
            pair.Value.UpdateText();
        }
    }  

    /// <summary>
    /// An objective with no row in the current section is ignored.
    /// </summary>
    internal void SetObjectiveComplete(Objective objective, bool value) {
        if(objectiveRows.ContainsKey(objective)) {
            objectiveRows[objective].SetComplete(value);
        }
    }

    /// <summary>
    /// Timeline: the fade starts after 0.65 s and lasts 0.2 s, so dismissal and
    /// PostAnimationSectionComplete happen about 0.85 s in. Meanwhile the window dips 25 scaled
    /// units over 0.3 s and returns over the next 0.3 s.
    /// </summary>
    internal void AnimateOut() {
        Backbone.instance.control.currentTool = NoTool.instance;

        Backbone.instance.PlaySound(SoundData.Create("section_complete"));
        UITransitions.FadeOut(gameObject, duration: 0.2f, onComplete: () => {
            Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
            ModelThread.Do(() => { currentSection.PostAnimationSectionComplete(); });
        }, delay: 0.65f);
        Go.to(rectTransform, 0.3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(t => {
            Go.to(rectTransform, 0.3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(t2 => {
            });
        });
    }

    /// <summary>
    /// Unlike AnimateOut, this notifies nothing on the model thread after dismissal.
    /// </summary>
    public void FadeOut() {
        Backbone.instance.PlaySound("decline_objective");
        UITransitions.FadeOut(gameObject, duration: 0.2f, onComplete: () => {
            Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
        });
    }

    /// <summary>
    /// The section is captured now, so a later SetSection does not change which section the confirm
    /// button abandons.
    /// </summary>
    void AbandonObjective() {
        ScenarioSection sectionToAbandon = currentSection;
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ConfirmationDialog);
        // Cancel passes a null callback. Confirm reports the abandoned section and clears the
        // dialog reference.
        Backbone.instance.gameUI.Add(out Backbone.instance.gameUI.dialog)
            .Title(SS.Get("confirmAbandonObjectiveTitle"))
            .Text(SS.Get("confirmAbandonObjectiveText"))
            .FlatTextButton(SS.Get("cancel"), null, false)
            .FlatTextButton(SS.Get("confirmAbandonObjective"), delegate {
                Backbone.instance.gameUI.objectiveToggles.SectionAbandoned(sectionToAbandon);
                Backbone.instance.gameUI.dialog = null;
            })
        .Finish();
        // The three closes match the three opens above, in reverse.
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(Backbone.instance.gameUI.dialog.gameObject);
    }

    #region IWindow implementation

    /// <summary>
    /// These IWindow members are intentionally empty for this window.
    /// </summary>
    public void UpdateValues() {
    }

    public void SetObject(ObjectData o) {
    }

    public void PostDismiss() {
    }

    public void OnOpen() {
    }

    #endregion
}
