/*
 * Shows a scrollable three-column grid of level tiles for a list of map files and a bottom bar of
 * four difficulty toggles tied to the saved campaign difficulty. Each Load method empties the
 * grid, then starts LoadCo on the Backbone instance. LoadCo filters and loads the maps on the
 * thread pool and hands the results to DisplayLevels, which fills pooled LevelItem tiles.
 * loadGeneration, shared by ClearMapMemory and LoadCo, discards loads that finish after the grid
 * has been cleared again. difficultySetting is read by LevelItem when a level is started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CampaignLevelSelect : BackgroundImage
{
    /// <summary>
    /// Tiles currently in the grid. DisplayLevels fills this list, and ClearMapMemory empties it
    /// and returns the tiles to levelItemPool.
    /// </summary>
    private List<LevelItem> levelItems = new List<LevelItem>();
    private ObjectPoolContainer levelItemPool;
    private ScrollViewWrapper scrollView;
    private GridLayoutWrapper grid;
    private ToggleGroup difficultyToggle;

    public DifficultyPreset difficultySetting;

    private FlatTextToggleButton easyToggle;
    private FlatTextToggleButton normalToggle;
    private FlatTextToggleButton hardToggle;
    private FlatTextToggleButton brutalToggle;

    bool initialised = false;
    private bool showAllLevels = false;
    /// <summary>
    /// Raised by every ClearMapMemory. Each LoadCo keeps a copy and drops its results if the value
    /// has changed, so a slow load cannot fill a grid that was cleared for another map list.
    /// </summary>
    private int loadGeneration = 0;

    public override void CreateUI()
    {
        base.CreateUI();

        Add(out scrollView).AddScrollBar(18f).Anchor().Offset(0, 0, 0, 112f).Finish();

        // Three fixed columns of 280 by 210 cells, aligned to the top centre, act as the scroll
        // view's content.
        Add(out grid).CellSize(280, 210).ScaledSpacing(23f, 23f).Padding(46, 46, 46, 0).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 3).ChildAlignment(UnityEngine.TextAnchor.UpperCenter).Finish();
        scrollView.SetScrollableArea(grid.rectTransform);
        grid.X(-489);

        // The pool builds new tiles through CreateLevel, which adds them to the grid.
        Add(out levelItemPool).SetCreateMethod(CreateLevel).Finish();

        difficultyToggle = gameObject.AddComponent<ToggleGroup>();

        Add<Layout>().Horizontal().Spacing(1).ChildAlignment(UnityEngine.TextAnchor.MiddleCenter).DisableChildForceExpandWidth().Anchor(UIAnchor.BottomStretch).Pivot().Y(55).DisableContentSizeFitter().Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
                .Add<TextWrapperPanel>().Text(SS.Get("difficultyTitle")).Margin(5, 5, 5, 5).Alignment(TMPro.TextAlignmentOptions.Midline).Width(175).Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.DifficultyButtons)
                .Add(out easyToggle).Text(SS.Get("difficultyEasy")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged(delegate (bool b) { if (b) SetDifficulty(SandBox.easy); })
                    .SetOnPointerEnter(delegate { SandBox.ShowTooltip(SandBox.GetDifficultyTooltip("easyDifficulty"), easyToggle); })
                    .SetOnPointerExit(delegate { SandBox.HideTooltip(easyToggle); })
                    .Width(155).Finish()
                    .Add(out normalToggle).Text(SS.Get("difficultyNormal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged(delegate (bool b) { if (b) SetDifficulty(SandBox.normal); })
                    .SetOnPointerEnter(delegate { SandBox.ShowTooltip(SandBox.GetDifficultyTooltip("normalDifficulty"), normalToggle); })
                    .SetOnPointerExit(delegate { SandBox.HideTooltip(normalToggle); })
                    .Width(155).Finish()
                    .Add(out hardToggle).Text(SS.Get("difficultyHard")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged(delegate (bool b) { if (b) SetDifficulty(SandBox.hard); })
                    .SetOnPointerEnter(delegate { SandBox.ShowTooltip(SandBox.GetDifficultyTooltip("hardDifficulty"), hardToggle); })
                    .SetOnPointerExit(delegate { SandBox.HideTooltip(hardToggle); })
                    .Width(155).Finish()
                    .Add(out brutalToggle).Text(SS.Get("difficultyBrutal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged(delegate (bool b) { if (b) SetDifficulty(SandBox.brutal); })
                    .SetOnPointerEnter(delegate { SandBox.ShowTooltip(SandBox.GetDifficultyTooltip("brutalDifficulty"), brutalToggle); })
                    .SetOnPointerExit(delegate { SandBox.HideTooltip(brutalToggle); })
                    .Width(155).Finish()
            .CloseStyle()
            .Finish();

        // The user cannot switch the active difficulty off. The saved value is then pushed into
        // the toggles, and their handlers call SetDifficulty.
        difficultyToggle.allowSwitchOff = false;
        SetDifficultyBasedOnSavedValue();

        // difficultySetting is also assigned directly from the saved id, which defaults to
        // "normal" when nothing is saved.
        string currentDifficultyId = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");
        difficultySetting = SandBox.DifficultyById[currentDifficultyId];

        // Set last, so OnEnable only re-syncs toggles that already exist.
        initialised = true;
    }

    private void SetDifficultyBasedOnSavedValue()
    {
        // Clears the group with callbacks first, then turns on the toggle matching the saved id.
        // Any id other than easy, normal or hard selects brutal.
        difficultyToggle.SetAllTogglesOff(true);
        string currentDifficultyId = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");

        if (currentDifficultyId == "easy")
        {
            easyToggle.isOn = true;
            return;
        }

        if(currentDifficultyId == "normal")
        {
            normalToggle.isOn = true;
            return;
        }
        if(currentDifficultyId == "hard")
        {
            hardToggle.isOn = true;
            return;
        }
        brutalToggle.isOn = true;
    }

    private void SetDifficulty(DifficultyPreset difficulty)
    {
        // Keeps the preset for LevelItem.StartLevel and saves its id, so
        // SetDifficultyBasedOnSavedValue can restore it next time.
        difficultySetting = difficulty;
        GlobalSave.instance.SetGenericSetting<string>("currentCampaignDifficulty", difficulty.id);
    }

    public override void Style()
    {
        base.Style();
    }

    private LevelItem CreateLevel()
    {
        // Every OpenStyle needs its matching CloseStyle, or later UI built on this object picks up
        // the MainMenu style.
        OpenStyle(StyleSheet.MainMenu);
        LevelItem levelItem;
        grid.Add(out levelItem).Finish();
        CloseStyle();
        return levelItem;
    }
    #region Methods for loading level thumbnails
    internal void LoadCampaignMaps()
    {
        // Clearing first empties the grid and invalidates any LoadCo still running.
        ClearMapMemory();

        // Because the coroutine runs on the Backbone instance, it keeps going even if this panel's
        // GameObject is deactivated.
        SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(SingletonPrefab<Backbone>.instance.store.vanillaMaps));

    }

    internal void LoadCustomMaps()
    {
        ClearMapMemory();

        SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(SingletonPrefab<Backbone>.instance.store.customMaps));
    }

    internal void LoadDLCMaps(string campaignName)
    {
        ClearMapMemory();

        // The dialog appears only while the flag is unset and campaign-6 has not been reached.
        // Maps are cleared before it opens, so the grid stays empty until the player chooses.
        if(!GlobalSave.instance.alreadyRecommendedOriginalCampaign && !GlobalSave.instance.ReachedCampaignLevel("campaign-6"))
        {
            OpenStyle(StyleSheet.Global);
            OpenStyle(StyleSheet.MainMenu);
            OpenStyle(StyleSheet.ConfirmationDialog);

            ConfirmationDialog confirm;
            // "Go back" turns on the main menu's campaign toggle. "Continue" starts the same DLC
            // load as the else branch.
            SingletonPrefab<Backbone>.instance.mainMenu.Add(out confirm)
                .Title(SS.Get("recommendBaseCampaign.title"))
                .Text(SS.Get("recommendBaseCampaign.text", SS.Get(campaignName + "-campaign")))
                .FlatTextButton(SS.Get("recommendBaseCampaign.goback").ToUpperInvariant(), () => { SingletonPrefab<Backbone>.instance.mainMenu.campaign.isOn = true; })
                .FlatTextButton(SS.Get("recommendBaseCampaign.continue", SS.Get(campaignName + "-campaign")).ToUpperInvariant(), () => {
                    SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(ModInfo.GetDLCMod(campaignName).maps));
                }, isEnterCallback: true)
                .WidthAndHeight(600, 370)
                .Finish();

            CloseStyle();
            CloseStyle();
            CloseStyle();

            UITransitions.FadeIn(confirm.gameObject);

            // Saving the flag means the recommendation is shown only once.
            GlobalSave.instance.SetGenericSetting<bool>("alreadyRecommendedOriginalCampaign", true);
        }
        else
        {
            SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(ModInfo.GetDLCMod(campaignName).maps));
        }
    }

    private IEnumerator LoadCo(List<string> mapPaths)
    {
        int generation = loadGeneration;
        JobSet<Model> jobSet;

        // Debug mode or the control's showAllLevels flag lists every map without filtering.
        if(Parameters.values.showDebugInfo || SingletonPrefab<Backbone>.instance.control.showAllLevels)
        {
            jobSet = Model.GetMapsJobSet(mapPaths, m => true, true);
        }
        else
        {
            // A map whose trimmed name contains a hyphen, such as "campaign-3", is listed only if
            // GlobalSave reports that level as reached. Names without a hyphen always pass.
            jobSet = Model.GetMapsJobSet(mapPaths, m => { return m.TrimBeforeFinalSlash().TrimAfterFinalDot().Contains("-") ? GlobalSave.instance.ReachedCampaignLevel(m.TrimBeforeFinalSlash().TrimAfterFinalDot()) : true; }, true);
        }

        jobSet.DoJobsOnThreadPool();

        // Yields until every thread-pool job has finished, then resumes on the main thread.
        yield return jobSet.WaitUntilFinished();

        // A ClearMapMemory ran while the jobs were working, so these results belong to an
        // abandoned list.
        if (generation != loadGeneration)
            yield break;

        DisplayLevels(jobSet.GetResults());
    }

    private void DisplayLevels(List<Model> levels)
    {
        // Campaign order puts campaign-2 before campaign-10, which plain string order would not.
        levels.Sort( (m1, m2) => GetCampaignOrder(m1.fileName, m2.fileName));

        UnityEngine.Debug.Log("DisplayLevels()");
        foreach (Model m in levels)
        {
            LevelItem levelItem = levelItemPool.GetInstance<LevelItem>();
            levelItem.SetModel(m);
            levelItem.rectTransform.SetParent(grid.rectTransform);
            // The thumbnail is the map path with the length of ".sav" cut off and ".png" appended.
            // For example, "maps/campaign-1.sav" becomes "maps/campaign-1.png".
            levelItem.SetThumb(m.fullPath.TrimEnd(".sav".Length) + ".png");
            // The tile stays invisible until its thumbnail callback calls AnimateIn, which fades
            // it in.
            levelItem.canvasGroup.alpha = 0;
            levelItems.Add(levelItem);
        }
        // Resets the just-completed mark after 3 seconds, so the completion animation in AnimateIn
        // plays for this display only.
        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(3f, delegate { GlobalSave.instance.ResetJustCompleted(); }));
    }

    /// <summary>
    /// Splits each name on '-' and compares the parts in order. At the first part that differs, two
    /// integers compare by value and anything else compares by string. For example, "campaign-2"
    /// against "campaign-10" compares 2 with 10 and returns -1.
    /// </summary>
    private int GetCampaignOrder(string name1, string name2)
    {
        try
        {
            string[] array1 = name1.TrimBeforeFinalSlash().Split('-');
            string[] array2 = name2.TrimBeforeFinalSlash().Split('-');

            for (int i = 0; i < array1.Length && i < array2.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    int result1, result2;
                    if (int.TryParse(array1[i], out result1) && int.TryParse(array2[i], out result2))
                        return result1.CompareTo(result2);
                    else
                        return array1[i].CompareTo(array2[i]);
                }
            }
        }
        catch(Exception) { }
        // Reached when all shared parts match, such as "a" against "a-1", or when an exception was
        // swallowed. The pair then counts as equal.
        return 0;
    }
    #endregion

    public override void Dismiss()
    {
    }

    public void OnEnable()
    {
        base.OnEnable();
        // On first enable, CreateUI has already set the toggles. Later enables re-read the saved
        // difficulty one frame later.
        if(initialised)
            StartCoroutine(Utility.DoInOneFrame(delegate { SetDifficultyBasedOnSavedValue(); }));
    }

    /// <summary>
    /// Called from LevelItem.StartLevel, so no second tile can start a level while the chosen tile
    /// animates.
    /// </summary>
    public void DontAllowOtherLevelItemsToBeClicked()
    {
        foreach(LevelItem levelItem in levelItems)
        {
            levelItem.interactable = false;
        }
    }

    internal void ClearMapMemory()
    {
        foreach(LevelItem levelItem in levelItems)
        {
            levelItem.ClearMapMemory();
        }
        levelItems.Clear();
        // Invalidates every LoadCo in flight before the tiles go back to the pool.
        loadGeneration++;

        levelItemPool.ReturnAllToPool();
    }
}
