/*
 * A two-tab panel, animals and decorations, that lists each thing guests thought about with its
 * share of good thoughts and net prestige. Data is summarised on the model thread, compared with
 * the last list, and only when changed handed to the render thread, where a coroutine on the game
 * UI fills pooled rows three per frame. currentlyUpdating blocks overlapping runs from the moment
 * render work is queued until the coroutine, or the fallback for an inactive UI, clears it back on
 * the model thread. Switching tabs stops any running coroutine and resets that state so the new
 * tab always redraws.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.ContentSizeFitter;

public class RecentThoughts : UIObject {

    ObjectPoolContainer logRowPool;

    Layout table;
    List<ThoughtRow> currentLogRows;

    ScrollViewWrapperPanel scrollView;

    /// <summary>
    /// The last list rendered; null forces the next update to redraw even if the contents are
    /// unchanged.
    /// </summary>
    List<ThoughtRow.Data> lastData;

    ColorBlock noBackground;
    ColorBlock withBackground;


    bool currentlyUpdating;
    Coroutine currentUpdate;

    private Layout toggleContainer;
    private ToggleGroup toggleGroup;

    private Tag currentToggle;
    private enum Tag {
        Animals,
        Decorations
    }

    const int AnimalOrder = 0;
    const int AquascapingOrder = 201;

    public override void CreateUI() {

        Add<ObjectPoolContainer>(out logRowPool).SetCreateMethod(CreateLogRow).Finish();
        currentLogRows = new List<ThoughtRow>();
        toggleGroup = gameObject.AddComponent<ToggleGroup>();

        OpenStyle(StyleSheet.DaySummaryTableBackground)
                .Add<ScrollViewWrapperPanel>(out scrollView).AddScrollBar(18)
                .Anchor(0f, 0.75f, 0, 1)
                .Offset(0, 0, 1, 0)
                .Finish()
                .CloseStyle()
            .OpenStyle(StyleSheet.ThoughtAnalysisToggles)
                .Add(out toggleContainer).Vertical().Spacing(1).PaddingFixed(1, 0, 0, 0)
                .Anchor(0.75f, 1f, 0, 1).Offset(0, 0, -1, 0)
                    .Add<FlatTextToggleButton>().Text(SS.Get("animalsHeading")).SetOn().SetToggleGroup(toggleGroup).OnValueChanged(b => SwitchList(Tag.Animals, b)).LeftBar(5).Height(50).Finish()
                    .Add<FlatTextToggleButton>().Text(SS.Get("decorationsHeading")).SetToggleGroup(toggleGroup).OnValueChanged(b => SwitchList(Tag.Decorations, b)).LeftBar(5).Height(50).Finish()
                    .Add<BackgroundImage>().FlexibleHeight().Finish()
                .Finish()
            .CloseStyle();

        // With switch-off disallowed one tab is always on; the animals tab starts on.
        toggleGroup.allowSwitchOff = false;

        toggleContainer.contentSizeFitter.enabled = false;

        Add(out table)
            .Vertical()
            .Anchor(0, 1, 0, 1)
            .Finish();

        scrollView.SetScrollableArea(table.rectTransform);

        table.contentSizeFitter.verticalFit = FitMode.PreferredSize;
        table.contentSizeFitter.horizontalFit = FitMode.Unconstrained;
    }

    void SwitchList(Tag tag, bool b) {
        if (b) {
            currentToggle = tag;
            // A stopped coroutine never reaches its own flag reset, so the reset is done here on
            // the model thread before updating.
            if (currentUpdate != null && SingletonPrefab<Backbone>.instance.gameUI != null)
                SingletonPrefab<Backbone>.instance.gameUI.StopCoroutine(currentUpdate);
            currentUpdate = null;
            ModelThread.Do(() => {
                currentlyUpdating = false;
                lastData = null;

                UpdateValuesModelThread();
            });
        }
    }

    public override void Style() {
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        withBackground = style.buttonColorBlock;
        CloseStyle();

        // A copy of the highlight block with a transparent normal colour; only normalColor of
        // either block is used, for row striping.
        noBackground = withBackground;
        noBackground.normalColor = new Color(0f, 0f, 0f, 0f);
    }


    private ThoughtRow CreateLogRow() {
        // Both styles are pushed so the pooled row is built with them, then popped in reverse
        // order.
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        table.Add(out ThoughtRow t);
        t.Finish();
        CloseStyle();
        CloseStyle();
        return t;
    }

    public void UpdateValuesModelThread() {
        if (currentlyUpdating)
            return;

        var newValues = GetSummarisedInsights();
        if (lastData == null || !newValues.ContentEquals(lastData)) {

            lastData = newValues;

            // Set before queuing so further calls on the model thread return early until this
            // render finishes.
            currentlyUpdating = true;
            RenderThread.Do(() => {
                // If the game UI is missing or inactive no coroutine can run, so the flag is
                // cleared on the model thread directly; lastData already holds the new list, so
                // the same data will not trigger a redraw later.
                if (SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.gameObject.activeInHierarchy)
                    currentUpdate = SingletonPrefab<Backbone>.instance.gameUI.StartCoroutine(UpdateThoughts(newValues));
                else {
                    currentUpdate = null;
                    ModelThread.Do(() => { currentlyUpdating = false; });
                }
            });
        }
    }

    IEnumerator UpdateThoughts(List<ThoughtRow.Data> data) {

        int counter = 0;
        // Runs to the larger of the data and row counts; rows beyond the data are deactivated
        // rather than returned to the pool and are reused on later passes.
        for (int i = 0; i < data.Count || i < currentLogRows.Count; i++) {

            if (i < data.Count) {
                var row = data[i];

                ThoughtRow userRow;
                if (i >= currentLogRows.Count) {
                    userRow = logRowPool.GetInstance<ThoughtRow>();
                    currentLogRows.Add(userRow);

                    userRow.rectTransform.SetParent(table.rectTransform);
                } else {
                    userRow = currentLogRows[i];
                    userRow.gameObject.SetActive(true);
                }

                // Stripes count from the end so the last row always has a background: with 4 rows,
                // i=0 gives odd false XOR even true, so transparent, and i=3 gets the background;
                // with 3 rows, i=0 and i=2 get it.
                if (((i % 2 != 0) ^ (data.Count % 2 == 0))) {
                    userRow.Color(noBackground.normalColor);
                } else {
                    userRow.Color(withBackground.normalColor);
                }

                userRow.SetData(row);
            } else {
                if (i < currentLogRows.Count)
                    currentLogRows[i].gameObject.SetActive(false);
            }




            if (++counter == 3) {
                counter = 0;
                yield return null;
            }
        }

        currentUpdate = null;
        ModelThread.Do(() => { currentlyUpdating = false; });
    }

    /// <summary>
    /// One row for each thing the guests thought about on the tab shown: the share of good thoughts
    /// and their net prestige, in order. A thing that is no object spec (a paint group) sorts first.
    /// </summary>
    private List<ThoughtRow.Data> GetSummarisedInsights() {
        var list = new List<ThoughtRow.Data>();
        HashSet<PrestigeData> thoughts;
        // With no thoughts in the category the empty list is returned, and the coroutine then
        // hides every row.
        if (!ModelThread.model.playerData.prestigeList.GetPrestigeByCategory().TryGetValue(currentToggle == Tag.Animals ? PrestigeData.Animal : PrestigeData.Decoration, out thoughts))
            return list;
        foreach (var bySpec in thoughts.GroupBy(pd => pd.spec)) {
            ObjectSpec spec;
            SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(bySpec.Key, out spec);
            int sum = bySpec.Sum(pd => pd.value);
            // Example: values +3, -1, +2 and 0 give 2 positive of 4, shown as 50%, and a sum of +4
            // in the positive colour.
            string text = SS.Get("thoughtSummary", SS.Get(bySpec.Key), ColorP(Mathf.RoundToInt(100f * bySpec.Count(pd => pd.value > 0) / bySpec.Count())), sum.ToStringWithSign().ColoriseText(Col(sum)) + Utility.PointSprite(PointType.Prestige));
            list.Add(new ThoughtRow.Data(text, spec == null ? AnimalOrder : GetSpecOrder(spec)));
        }
        return list.OrderBy(d => d.order).ThenBy(d => d.text).ToList();
    }

    static Color guestColor = Utility.ColorFromHex(0x71B8CEFF);
    static Color neutralColor = Utility.ColorFromHex(0xEFCB6EFF);
    static Color posColor = Utility.ColorFromHex(0x61D35BFF);
    static Color negColor = Utility.ColorFromHex(0xD3644EFF);
    private string ColorP(int p) {
        // 0% gets the negative colour; anything higher is blended from neutral to positive, so 50%
        // lies halfway.
        if (p == 0)
            return ExtensionMethods.ColoriseText(p + "%", negColor);
        return ExtensionMethods.ColoriseText(p + "%", Color.Lerp(neutralColor, posColor, p / 100f));
    }

    private int GetSpecOrder(ObjectSpec spec) {
        if (spec.aquascaping != null)
            return AquascapingOrder;
        return AnimalOrder;
    }

    /// <summary>
    /// Clears the last list so the next update redraws in full.
    /// </summary>
    public void OnDismiss() {
        lastData = null;
    }

    void ClearThoughts() {
        foreach (var r in currentLogRows) {
            r.PostDismiss();
            logRowPool.ReturnToPool(r);
        }
        currentLogRows.Clear();
    }

    internal static Color Col(int value) {
        if (value < 0)
            return negColor;
        if (value > 0)
            return posColor;
        return Color.white;
    }
}
