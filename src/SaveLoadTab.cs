/*
 * The save/load panel, a scrolling vertical table of pooled SaveItem rows. SetForSave adds a "new
 * save" row for the running game and lists existing saves as overwritable. SetForLoad lists saves
 * as loadable. Both go through DisplaySaveGames, whose coroutine takes Model results from a
 * thread-pool job set and turns each one into a row, then runs the caller's setup action on it.
 * Dismiss stops the coroutines and returns every row to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadTab : LayoutPanel
{
    /// <summary>
    /// Autosave file names that the listing predicates use to leave autosaves out.
    /// </summary>
    public const string Autosave = "autosave";
    public const string AutosaveDotSav = "autosave.sav";
    public const string AutosaveNewDotSav = "autosave_new.sav";
    public const string AutosaveOldDotSav = "autosave_old.sav";
    private ObjectPoolContainer saveItemPool;
    private Layout table;
    /// <summary>
    /// Every row handed out since the last Dismiss, so that all of them can be cleaned up and
    /// returned to the pool.
    /// </summary>
    private List<SaveItem> currentSaveItems;

    private ScrollViewWrapperPanel scrollView;
    private TextWrapper title;
    private TextWrapper title2;
    public override void CreateUI()
    {
        base.CreateUI();
        Vertical();
        Offset(373, 0, 0, 0).Anchor(UIAnchor.WholeTallInside);

        Add(out saveItemPool).SetCreateMethod(CreateSaveItem).Finish();
        currentSaveItems = new List<SaveItem>();

        Add(out scrollView).AddScrollBar(18).Anchor(UIAnchor.WholeTallInside).Finish();
        Add(out table).Vertical().ScaledSpacing(20).Padding(20, 38, 20, 20).Anchor(UIAnchor.WholeWideInside).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        // MinSize lets the table grow with its rows, so the scroll view has something to scroll.
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        OpenStyle(StyleSheet.SaveLoadTitle);
        table.Add(out title).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66).Finish();
        table.Add(out title2).Text(SS.Get("overwrite")).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66).Finish();
        CloseStyle();

        // The "overwrite" heading is shown only in save mode.
        title2.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// The GameUI and SaveItem styles are opened so that new rows are styled by them. Each row is
    /// created inside the table.
    /// </summary>
    private SaveItem CreateSaveItem()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.SaveItem);
        SaveItem saveItem;
        table.Add(out saveItem).Finish();
        CloseStyle();
        CloseStyle();
        return saveItem;
    }

    public void DisplaySaveGames(Predicate<string> predicate, bool fromGameData, Action<SaveItem> callOnItem)
    {
        StartCoroutine(DisplaySaveGamesCo(predicate, fromGameData, callOnItem));
    }

    /// <summary>
    /// Waits one frame before starting. A null result adds no row but still updates the scroll
    /// speed.
    /// </summary>
    private IEnumerator DisplaySaveGamesCo(Predicate<string> predicate, bool fromGameData, Action<SaveItem> callOnItem)
    {
        yield return null;
        var jobSet = Model.GetSavesJobSet(predicate, fromGameData);
        StartCoroutine(jobSet.DoJobsOnThreadPoolSlow(5));
        while (jobSet.HasResults())
        {
            yield return jobSet.WaitUntilNextResult();

            Model model = jobSet.GetNextResult();
            if (model != null)
            {
                var saveItem = saveItemPool.GetInstance<SaveItem>();
                // The row stays hidden until LoadThumb finishes. Refresh shows any detail lines
                // left hidden by an earlier use of the pooled row.
                saveItem.gameObject.SetActive(false);
                saveItem.Refresh();
                saveItem.rectTransform.SetParent(table.rectTransform);
                currentSaveItems.Add(saveItem);
                saveItem.SetModel(model, false);
                saveItem.SetThumb(Model.GetThumbName(model.fileName, fromGameData), this);
                callOnItem(saveItem);
            }
            // Scroll speed is 3.3% of the taller of the table and the view, rounded and capped by
            // the parameter. For example, a 3000 px table gives 99.
            scrollView.SetScrollSpeed(Mathf.Min(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f), Parameters.values.maxSaveMenuScrollSpeed));
        }
    }

    internal void SetForSave()
    {
        title.Text(SS.Get("saveGame"));
        SaveItem newSaveItem = saveItemPool.GetInstance<SaveItem>();
        newSaveItem.gameObject.SetActive(true);
        newSaveItem.rectTransform.SetParent(table.rectTransform);
        currentSaveItems.Add(newSaveItem);
        // SetModel takes fileName from the running game, and then SetNewSave replaces the title.
        newSaveItem.SetModel(ModelThread.model, false);
        newSaveItem.SetNewSave();
        title2.gameObject.SetActive(true);
        // Moving the heading below the new-save row separates it from the existing saves listed
        // after it.
        title2.rectTransform.SetAsLastSibling();
        DisplaySaveGames((s) => !IsThisSave(s, AutosaveDotSav) && !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav), false, (i) => i.SetOverwritable());
    }

    /// <summary>
    /// Compares the end of s with saveName. If s is shorter, the whole of s is compared. For
    /// example, "saves/autosave.sav" matches "autosave.sav".
    /// </summary>
    private bool IsThisSave(string s, string saveName)
    {
        return (s.Substring(Mathf.Clamp(s.Length - saveName.Length, 0, s.Length))) == saveName;
    }
    internal void SetForLoad()
    {
        Predicate<string> predicate;
        // With a game running, autosave.sav is left out as well. From the menu with no game
        // running, it is listed.
        if (ModelThread.model != null)
        {
            predicate = (s) => !IsThisSave(s, AutosaveDotSav) && !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav);
        }
        else
        {
            predicate = (s) => !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav);
        }
        title.Text(SS.Get("loadGame"));
        DisplaySaveGames(predicate, false, (i) => i.SetLoadable());
        title2.gameObject.SetActive(false);
    }

    public override void Dismiss()
    {
        // This also stops the thumbnail loads, because DisplaySaveGamesCo starts them on this tab.
        // UnloadUnusedAssets then frees textures that are no longer used.
        StopAllCoroutines();
        foreach (SaveItem saveItem in currentSaveItems)
        {
            saveItem.CleanUp();
            saveItemPool.ReturnToPool(saveItem);
        }
        currentSaveItems.Clear();
        Resources.UnloadUnusedAssets();
    }
}
