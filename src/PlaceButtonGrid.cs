/*
 * Shows the build menu's object grid: unlocked object specs for one menu button or one search
 * string, grouped under collapsible category headings. Each heading is followed by a three-column
 * grid of object buttons. ShowSpecs rebuilds headings and empty grids at once, then a coroutine on
 * the build window fills the grids one button per frame while headings are not interactable.
 * Buttons are made once per spec and cached, and buttons leaving view are parked under a hidden
 * container instead of being destroyed. Optional top toggles filter specs before display, and
 * search runs on the model thread with results shown on the render thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlaceButtonGrid : UIObject
{
    /// <summary>
    /// Vertical layout holding, in order, the collapse-all row and then each heading followed by
    /// its grid, each placed with AddUIObject at an explicit height.
    /// </summary>
    OnceLayout placeButtonGrid;
    ObjectPoolContainer placeButtonPool;
    /// <summary>
    /// Inactive parking parent: reparenting a button here hides it while infoButtonBySpec keeps it
    /// for reuse.
    /// </summary>
    Spacer cachedInfoButtonContainer;

    HoverBackgroundImage inputWrapperPanel;
    FlatImageButton searchTooltip;
    InputWrapper inputWrapper;

    List<BuildCircleToggle> topToggles;
    List<CollapsibleHeading> headingList;
    CollapsibleHeading collapseAll;
    /// <summary>
    /// Category names the player collapsed; this set is not cleared by ShowSpecs, so collapse state
    /// survives toggles, searches and rebuilds.
    /// </summary>
    HashSet<string> collapsedHeadings = new HashSet<string>();
    /// <summary>
    /// Buttons currently placed in a grid; Update, Refresh and ReturnPlaceButtonsToPool act only on
    /// these.
    /// </summary>
    public HashSet<ObjectInfoButton> infoButtons = new HashSet<ObjectInfoButton>();
    /// <summary>
    /// One button per spec, made on first use by GetButton and cleared only by RefreshPlaceButtons.
    /// </summary>
    Dictionary<ObjectSpec, ObjectInfoButton> infoButtonBySpec = new Dictionary<ObjectSpec, ObjectInfoButton>();

    ObjectPoolContainer categoryButtonPool;
    ObjectPoolContainer horizontalLayoutPool;

    ScrollViewWrapper scrollView;

    SpecSearch specSearch;
    /// <summary>
    /// Lowercased last query; an identical query is ignored, and SwitchToSearch(false) resets this
    /// to null so the same text runs again later.
    /// </summary>
    string lastSearch;

    public override void CreateUI()
    {
        Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);

        // Each pool builds new items on demand through its create method.
        Add(out placeButtonPool).SetCreateMethod(CreatePlaceButton).Finish();
        Add(out categoryButtonPool).SetCreateMethod(CreateCategoryLabel).Finish();
        Add(out horizontalLayoutPool).SetCreateMethod(CreateHorizontalLayout).Finish();
        Add(out cachedInfoButtonContainer).Finish();
        cachedInfoButtonContainer.gameObject.SetActive(false);

        OpenStyle(StyleSheet.PlaceButtonGridBackground)
            .Add<LayoutPanel>()
                .Vertical().DisableChildForceExpandHeight()
                .Padding(60, 42, 60, 60).Height(875).Width(1045)
                .OpenStyle(StyleSheet.Search)
                    .Add(out inputWrapperPanel)
                        .FlexibleWidth(1).Height(39)
                        .Add(out inputWrapper)
                            .SetCharLimit(110)
                            .SetValidation(TMP_InputField.CharacterValidation.NoControlChars)
                            .Placeholder(SS.Get("searchPlaceholder")).OnSelect(OnSearchChanged)
                            .OnValueChanged(OnSearchChanged)
                            .Anchor(UIAnchor.Center).Width(903).Height(25).X(7).Y(-11)
                        .Finish()
                        .OpenStyle(StyleSheet.InfoButton)
                            .Add(out searchTooltip).Image("info", 0.7f).Tooltip("searchTooltip")
                            .Width(50).Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).Height(39)
                            .Finish()
                        .CloseStyle()
                    .Finish()
                .CloseStyle()
                .Add<Spacer>().Height(6).Finish()
                .OpenStyle(StyleSheet.PlaceButtonGridScrollView)
                    .Add(out scrollView)
                    .AddScrollBar(18).SetMovementType(ScrollRect.MovementType.Clamped)
                    .PreferredHeight(734)
                    .Finish()
                .CloseStyle()
            .Finish()
        .CloseStyle();

        Add(out placeButtonGrid);
        placeButtonGrid.Spacing(10).Anchor(UIAnchor.Top).Finish();
        // The grid becomes the scroll view's content, so its overridden height sets the scroll
        // range.
        scrollView.SetScrollableArea(placeButtonGrid.rectTransform);

        OpenStyle(StyleSheet.BuildGridButtons);
        OpenStyle(StyleSheet.CategoryButtons);

        placeButtonGrid.Add(out collapseAll);
        collapseAll.SetDoAfterChange(CollapseAllHeadings).Text(SS.Get("collapseAllLabel")).Alignment(TextAlignmentOptions.MidlineLeft).PreferredHeight(20).Finish();

        CloseStyle();
        CloseStyle();

        // The collapse-all row is placed first, and every rebuild cuts the grid height back to
        // just below it.
        placeButtonGrid.AddUIObject(collapseAll, 24f, false, false);

        headingList = new List<CollapsibleHeading>();
        topToggles = new List<BuildCircleToggle>();

        CreateTopTogglesIfReq(true);

        specSearch = new SpecSearch();
    }

    /// <summary>
    /// Spreads the active toggles evenly over 1045 plus twice the negative padding, or 1245 units.
    /// With two active toggles the spacing is 1245/3 = 415, giving x = 315 and 730. Inactive
    /// toggles keep their old position.
    /// </summary>
    void PositionTopToggles()
    {
        var activeCount = 0;
        foreach (var toggle in topToggles)
        {
            if (toggle.gameObject.activeSelf)
            {
                activeCount++;
            }
        }
        const float edgePadding = -100;
        var spacing = (1045f - 2 * edgePadding) / (activeCount + 1);
        var i = 1;
        foreach (var toggle in topToggles)
        {
            if (toggle.gameObject.activeSelf)
            {
                toggle.X(edgePadding + spacing * i);
                i++;
            }
        }
    }

    /// <summary>
    /// Builds the temperature, salinity and not-in-aquarium toggles, each depending on game
    /// parameters, saved settings or freshwater being present. On a rebuild it first destroys the
    /// old toggles and clears the build window's last selected button, so ReloadWithLastButton does
    /// nothing until a button is picked again.
    /// </summary>
    internal void CreateTopTogglesIfReq(bool firstTime)
    {
        if (!firstTime)
        {
            foreach (var toggle in topToggles)
            {
                Destroy(toggle.gameObject);
            }
            topToggles.Clear();
            Backbone.instance.gameUI.buildWindow.lastSelectedButton = null;
        }

        if (!ModelThread.model.gameParameters.disableColdwaterToggle && GlobalSave.instance.coldwaterToggleSetting == 0)
        {
            OpenStyle(StyleSheet.WhiteCircleToggle);
            {
                BuildCircleToggle buildCircleToggle;
                Add(out buildCircleToggle).LeftLabel(SS.Get("tropicalToggle")).RightLabel(SS.Get("coldwaterToggle")).OnValueChanged(ReloadWithLastButton);
                buildCircleToggle.Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterRight).Y(-34).Width(60).Height(27).Finish();

                // The predicate is true for specs with no animal; for animals it is false when on
                // with tropical stats, or off with coldwater stats.
                buildCircleToggle
                    .SetButtonThatNeedToggle("livestock",
                    (isOn, spec) => spec.animal == null || !((isOn == true && spec.animal.stats.isTropical != null) || (isOn == false && spec.animal.stats.isColdwater != null))
                    );

                buildCircleToggle.name = "toggleTemperature";
                topToggles.Add(buildCircleToggle);
            }
            CloseStyle();
        }

        if (ModelThread.model.IsFreshwaterPresent())
        {
            OpenStyle(StyleSheet.WhiteCircleToggle);
            {
                BuildCircleToggle buildCircleToggle;
                Add(out buildCircleToggle).LeftLabel(SS.Get("saltwater")).RightLabel(SS.Get("freshwater")).OnValueChanged(ReloadWithLastButton);
                buildCircleToggle.Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterRight).Y(-34).Width(60).Height(27).Finish();
                var buttonsWithFreshwaterCategories = new HashSet<string>();
                // Only menu tags with a salinity-carrying spec, under the tag itself or its
                // "freshwater"-suffixed button, get this toggle.
                foreach (var kv in Parameters.values.tagCategories)
                {
                    var spec = kv.Key;
                    if (!Backbone.instance.store.GetSpecsWithMenuButton(spec).Any(s => s.salinity != null) && !Backbone.instance.store.GetSpecsWithMenuButton(spec + "freshwater").Any(s => s.salinity != null))
                        continue;
                    buttonsWithFreshwaterCategories.Add(spec);
                }

                buildCircleToggle
                    .SetButtonsThatNeedToggle(buttonsWithFreshwaterCategories, (isOn, spec) => spec.salinity == null || (!(isOn == true && !spec.salinity.canGoInFreshwater) && !(isOn == false && !spec.salinity.canGoInSaltwater)));

                buildCircleToggle.name = "toggleSalinity";
                topToggles.Add(buildCircleToggle);
            }
            CloseStyle();
        }

        if (GlobalSave.instance.notInAquariumToggleSetting == 0)
        {
            BuildCircleToggle buildCircleToggle;
            OpenStyle(StyleSheet.WhiteCircleToggle);
            Add(out buildCircleToggle).LeftLabel(SS.Get("InAquariumToggle")).RightLabel(SS.Get("NotInAquariumToggle")).OnValueChanged(ReloadWithLastButton);
            buildCircleToggle.Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterRight).Y(-34).Width(60).Height(27).Finish();
            CloseStyle();
            buildCircleToggle
                .SetButtonsThatNeedToggle(new HashSet<string> { "livestock", "scenery" },
                    (isOn, spec) => !isOn || (isOn && ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] == 0)
                    );

            buildCircleToggle.name = "toggleNotInAquarium";
            topToggles.Add(buildCircleToggle);
        }

        PositionTopToggles();
    }

    /// <summary>
    /// Rebuilds the last selected category whenever a toggle flips; the bool is ignored.
    /// </summary>
    private void ReloadWithLastButton(bool _)
    {
        if (Backbone.instance.gameUI.buildWindow.lastSelectedButton != null)
        {
            SetUpCategories(Backbone.instance.gameUI.buildWindow.lastSelectedButton, true);
        }
    }

    internal bool IsSearchMode()
    {
        // Search mode needs both the search panel active and the grid visible with nonzero alpha.
        return inputWrapperPanel.gameObject.activeSelf && IsOpen();
    }

    public override void Style()
    {
    }

    void Update()
    {
        // Runs each frame, but parked buttons are not in infoButtons and are skipped.
        foreach (var button in infoButtons)
        {
            button.ShowIfOnScreen();
        }
    }

    /// <summary>
    /// Creates a pooled object button; the handlers read its id at click time, so a button reused
    /// for another spec acts for that spec.
    /// </summary>
    ObjectInfoButton CreatePlaceButton()
    {
        ObjectInfoButton infoButton;

        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildGridButtons);
        {
            placeButtonPool.Add(out infoButton);
            infoButton.SetMaskable().OnClick(() =>
            {
                var spec = Backbone.instance.store.allObjectSpecs[infoButton.id];
                Backbone.instance.gameUI.buildWindow.DeselectAllTools();

                // Non-paint specs arm the place tool with the spec; paint specs arm the paint tool
                // with their theme.
                if (spec.paint == null)
                {
                    Backbone.instance.gameUI.buildWindow.SetToolOnOff(PlaceTool.instance, true);
                    PlaceTool.instance.SetCurrentSpec(Backbone.instance.store.allObjectSpecs[infoButton.id]);
                }
                else
                {
                    Backbone.instance.gameUI.buildWindow.SetToolOnOff(PaintTool.instance, true);
                    PaintTool.instance.SetTheme(spec.paint.theme);
                }
            }).OnRightClick(() =>
            {
                var spec = Backbone.instance.store.allObjectSpecs[infoButton.id];
                if (spec.paint != null)
                {
                    // Right-clicking a paint spec makes its theme the model default, then re-runs
                    // Spec on every cached paint button.
                    ModelThread.model.defaultTheme = spec.paint.theme;

                    foreach (var paintSpec in Backbone.instance.store.GetSpecsWithTag("paint"))
                    {
                        if (infoButtonBySpec.TryGetValue(paintSpec, out var paintButton))
                        {
                            paintButton.Spec(paintSpec, false, true, true, true);
                        }
                    }
                }
            }).Finish();
        }
        CloseStyle();
        CloseStyle();

        return infoButton;
    }

    /// <summary>
    /// Every heading shares RepositionAllCategoriesAndButtons as its change callback; the three
    /// styles are closed in reverse of opening.
    /// </summary>
    CollapsibleHeading CreateCategoryLabel()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildGridButtons);
        OpenStyle(StyleSheet.CategoryButtons);
        CollapsibleHeading collapsibleHeading;
        categoryButtonPool.Add(out collapsibleHeading);
        collapsibleHeading.SetDoAfterChange(RepositionAllCategoriesAndButtons).Alignment(TextAlignmentOptions.MidlineLeft).PreferredHeight(20).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return collapsibleHeading;
    }

    /// <summary>
    /// Example of the height cut: a heading at y -300 with height 24 cuts the grid to 324, its own
    /// bottom edge. That must happen before its grid is re-created and later headings are re-added
    /// below it. Opening a heading starts a coroutine that fills only that heading, replacing any
    /// running fill.
    /// </summary>
    void RepositionAllCategoriesAndButtons(CollapsibleHeading heading, bool isNowOpen)
    {
        placeButtonGrid.OverrideHeight(-heading.rectTransform.anchoredPosition.y + heading.rectTransform.rect.height, true);

        CollapseSingleHeading(heading, !isNowOpen);
        if (isNowOpen)
        {
            Backbone.instance.gameUI.buildWindow.ReplaceAnyRunningCoroutineWith(AddButtonsForSingleHeading(heading));
        }
        RepositionAllHeadingsAndGridsStartingAt(heading.index + 1);

        UpdateCollapseAllState();
    }

    /// <summary>
    /// Collapsing parks the heading's buttons, drops them from infoButtons, returns the grid and
    /// clears the link. Expanding only makes an empty grid, which a coroutine fills later.
    /// </summary>
    void CollapseSingleHeading(CollapsibleHeading heading, bool value)
    {
        if (value)
        {
            collapsedHeadings.Add(heading.category);
            foreach (var spec in heading.GetAssociatedSpecs())
            {
                var infoButton = GetButton(spec);
                infoButton.rectTransform.SetParent(cachedInfoButtonContainer.rectTransform); // unnecesary but used to keep consistent with all the removal
                infoButtons.Remove(infoButton);
            }
            horizontalLayoutPool.ReturnToPool(heading.associatedGrid);
            heading.associatedGrid = null;
        }
        else
        {
            collapsedHeadings.Remove(heading.category);
            SetupGridForHeading(heading);
        }
    }

    /// <summary>
    /// Headings are disabled during the fill because they share one callback. Open headings are
    /// then filled one after another, one button per frame, before the build window is told the
    /// coroutine has ended.
    /// </summary>
    IEnumerator AddButtonsForAllHeadings()
    {
        foreach (var heading in headingList)
        {
            heading.Interactable(false);
        }
        foreach (var heading in headingList)
        {
            if (!collapsedHeadings.Contains(heading.category))
            {
                yield return SetupButtonsForHeading(heading);
            }
        }
        foreach (var heading in headingList)
        {
            heading.Interactable(true);
        }
        Backbone.instance.gameUI.buildWindow.SetCoroutineToNull();
    }

    IEnumerator AddButtonsForSingleHeading(CollapsibleHeading heading)
    {
        // A heading collapsed again before this runs gets no buttons; only the coroutine reference
        // is cleared.
        if (!collapsedHeadings.Contains(heading.category))
        {
            foreach (var abilityController in headingList)
            {
                abilityController.Interactable(false);// this is because all heading have the same delegate, and need to all be changed at once to prevent while heading are incosistent with each other
            }

            yield return SetupButtonsForHeading(heading);
            foreach (var abilityController in headingList)
            {
                abilityController.Interactable(true);
            }
        }
        Backbone.instance.gameUI.buildWindow.SetCoroutineToNull();
    }

    /// <summary>
    /// isNowOpen true means expand all. The check picks collapsed headings when expanding and open
    /// ones when collapsing, so headings already in the target state are untouched. The grid is
    /// then rebuilt from index 0 below the collapse-all row, and all open grids are refilled.
    /// </summary>
    void CollapseAllHeadings(CollapsibleHeading collapseAll, bool isNowOpen)
    {
        foreach (var heading in headingList)
        {
            if (collapsedHeadings.Contains(heading.category) == isNowOpen)
            {
                CollapseSingleHeading(heading, !isNowOpen);
                heading.SetCollapsed(!isNowOpen, true);
            }
        }

        placeButtonGrid.OverrideHeight(-collapseAll.rectTransform.anchoredPosition.y + collapseAll.rectTransform.rect.height, true);
        RepositionAllHeadingsAndGridsStartingAt(0);
        UpdateCollapseAllState();
        // Scroll speed is 3.3% of the larger of content and viewport height, rounded, then clamped
        // between the min and max parameters; content 3000 high gives 99 before clamping.
        scrollView.SetScrollSpeed(Mathf.Min(
            Mathf.Max(Parameters.values.minBuildMenuScrollSpeed, Mathf.RoundToInt(Mathf.Max(placeButtonGrid.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f))
        , Parameters.values.maxBuildMenuScrollSpeed));

        Backbone.instance.gameUI.buildWindow.ReplaceAnyRunningCoroutineWith(AddButtonsForAllHeadings());
    }

    void RepositionAllHeadingsAndGridsStartingAt(int index)
    {
        // The caller has already cut the grid height, so headings from index onward are re-added
        // in list order beneath it.
        for (int i = index; i < headingList.Count; i++)
        {
            var heading = headingList[i];
            placeButtonGrid.AddUIObject(heading, 24f, false, false);
            if (!collapsedHeadings.Contains(heading.category))
            {
                // Height uses integer division: 1 to 3 specs give 176, 4 to 6 give 344 and 7 give
                // 512, so that is one 176 row plus 168 per extra row of three.
                placeButtonGrid.AddUIObject(heading.associatedGrid, ((Mathf.Max(1, heading.GetAssociatedSpecs().Count - 1) / 3) * 168 + 176), false, false);
            }
        }
    }

    internal bool IsOpen()
    {
        return gameObject.activeInHierarchy && canvasGroup.alpha > 0;
    }

    /// <summary>
    /// Grids have three columns of 307 by 166 cells with spacing 2, matching the 168-per-row height
    /// step.
    /// </summary>
    OnceGridLayout CreateHorizontalLayout()
    {
        OpenStyle(StyleSheet.GameUI);
        OnceGridLayout layout;
        horizontalLayoutPool.Add(out layout);
        layout.FixedSpacing(2).CellSize(307, 166).Columns(3).Finish();
        CloseStyle();
        return layout;
    }

    public void SetUpCategories(string buttonName, bool scrollToTop = false)
    {
        IEnumerable<ObjectSpec> specs = Backbone.instance.store.GetSpecsWithMenuButton(buttonName);
        foreach (var toggle in topToggles)
        {
            // Each toggle decides its own visibility for this button, and only visible toggles
            // narrow the specs.
            toggle.ShowToggleBasedOnButton(buttonName);
            if (toggle.gameObject.activeSelf)
            {
                specs = toggle.AddFilter(specs);
            }
        }

        PositionTopToggles();
        ShowSpecs(specs);
    }

    /// <summary>
    /// Top toggles are hidden for any search, even a repeated one. The query is lowercased and
    /// deduplicated before it runs on the model thread, and results return to the render thread to
    /// be shown.
    /// </summary>
    void OnSearchChanged(string search)
    {
        foreach (var toggle in topToggles)
        {
            if (toggle != null)
                toggle.gameObject.SetActive(false);
        }

        if (search != null)
            search = search.ToLowerInvariant();
        if (search == lastSearch)
            return;
        lastSearch = search;
        ModelThread.Do(() =>
        {
            var searchResults = specSearch.Search(search);
            RenderThread.Do(() =>
            {
                ShowSpecs(searchResults);
            });
        });
    }

    public void ShowSpecs(IEnumerable<ObjectSpec> specs)
    {
        // Nothing is rebuilt while there is no model.
        if (ModelThread.model != null)
        {
            scrollView.ScrollToTop();
            // Headings and grids go back to their pools, buttons are parked, and the height is cut
            // to just below the collapse-all row.
            ReturnCategoryButtonsToPool();
            ReturnPlaceButtonsToPool();

            placeButtonGrid.OverrideHeight(-collapseAll.rectTransform.anchoredPosition.y + collapseAll.rectTransform.rect.height, true);

            headingList.Clear();

            var isTryingToDisplay = false;
            // Sorting by tag order brings each category's specs together, so a new heading starts
            // whenever the tag changes. With tags A, A, B, heading A collects two specs and gets
            // its grid when B appears; B is finished after the loop.
            specs = specs.OrderBy(s => Backbone.instance.store.GetMenuTagOrder(s.menuTag));

            string lastSeenCategory = null;
            CollapsibleHeading categoryLabel = null;
            var categorySpecs = ListPool<ObjectSpec>.GetList();

            foreach (var tuple in specs)
            {
                // Locked specs are skipped and start no heading.
                if (ModelThread.model.playerData.unlockableManager.IsUnlocked(tuple))
                {
                    isTryingToDisplay = true;
                    var category = tuple.GetMenuTag();
                    if (lastSeenCategory == null || category != lastSeenCategory) // first or new category
                    {
                        if (categorySpecs.Count > 0) // setup spechelper when having the entire category set, including when we hit first
                        {
                            categoryLabel.SetAssociatedSpecs(categorySpecs);
                            if (!collapsedHeadings.Contains(lastSeenCategory))
                            {
                                SetupGridForHeading(categoryLabel);
                            }

                            categorySpecs.Clear();
                        }

                        categoryLabel = categoryButtonPool.GetInstance<CollapsibleHeading>();
                        categoryLabel.Text(SS.Get(category));
                        // The index is this heading's position in headingList, and a toggle
                        // re-adds only the headings after it.
                        categoryLabel.index = headingList.Count;
                        categoryLabel.category = category;
                        categoryLabel.associatedGrid = null;
                        headingList.Add(categoryLabel);
                        // Collapse state comes from the remembered set, so a category collapsed
                        // earlier comes back collapsed.
                        categoryLabel.SetCollapsed(collapsedHeadings.Contains(category), true);
                        placeButtonGrid.AddUIObject(categoryLabel, 24f, false, false);

                        lastSeenCategory = category;
                    }
                    categorySpecs.Add(tuple);
                }
            }

            if (categorySpecs.Count > 0)
            {
                categoryLabel.SetAssociatedSpecs(categorySpecs);
                if (!collapsedHeadings.Contains(lastSeenCategory))
                {
                    SetupGridForHeading(categoryLabel);
                }
                categorySpecs.Clear();
            }

            // The collapse-all row shows only when at least one unlocked spec is displayed.
            ShowCollapseAll(isTryingToDisplay);
            scrollView.SetScrollSpeed(Mathf.Min(
                Mathf.Max(Parameters.values.minBuildMenuScrollSpeed, Mathf.RoundToInt(Mathf.Max(placeButtonGrid.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f))
            , Parameters.values.maxBuildMenuScrollSpeed));
            // Grids are still empty here; this coroutine adds their buttons frame by frame.
            Backbone.instance.gameUI.buildWindow.ReplaceAnyRunningCoroutineWith(AddButtonsForAllHeadings());
        }
    }

    private void ShowCollapseAll(bool isVisible)
    {
        collapseAll.gameObject.SetActive(isVisible);
        UpdateCollapseAllState();
    }

    /// <summary>
    /// While visible, collapse-all shows collapsed with the "expand all" label only when every
    /// current heading's category is in collapsedHeadings.
    /// </summary>
    void UpdateCollapseAllState()
    {
        if (collapseAll.gameObject.activeSelf)
        {
            var allHeadingsAreCollapsed = Utility.ContainsAllOf(collapsedHeadings, headingList.Select(h => h.category));
            collapseAll.SetCollapsed(allHeadingsAreCollapsed, true);
            collapseAll.Text(SS.Get(allHeadingsAreCollapsed ? "expandAllLabel" : "collapseAllLabel"));
        }
    }

    /// <summary>
    /// Updates counts on the placed buttons, yielding a frame after every five, then clears the
    /// build window's coroutine reference.
    /// </summary>
    internal IEnumerator Refresh()
    {
        int yieldCount = 0;
        foreach (var b in infoButtons)
        {
            b.UpdateCount();
            yieldCount++;
            if (yieldCount >= 5)
            {
                yieldCount = 0;
                yield return null;
            }
        }
        Backbone.instance.gameUI.buildWindow.SetCoroutineToNull();
    }

    /// <summary>
    /// Takes and resets a pooled grid, links it to the heading and appends it at the row-based
    /// height; it stays empty until SetupButtonsForHeading fills it.
    /// </summary>
    void SetupGridForHeading(CollapsibleHeading heading)
    {
        var targetHorizontalLayout = horizontalLayoutPool.GetInstance<OnceGridLayout>();
        targetHorizontalLayout.ResetLayout();
        heading.associatedGrid = targetHorizontalLayout;

        placeButtonGrid.AddUIObject(targetHorizontalLayout, ((Mathf.Max(1, heading.GetAssociatedSpecs().Count - 1) / 3) * 168 + 176), false, false);
    }

    IEnumerator SetupButtonsForHeading(CollapsibleHeading heading)
    {
        var specs = heading.GetAssociatedSpecs();
        var headingGrid = heading.associatedGrid;

        // Specs without an unlockable sort by the order value of their id, the rest by fractional
        // cost, all in one ordering.
        var orderedSpecs = specs.OrderBy(spec => spec.unlockable == null ? spec.id.ToOrderInt() : ModelThread.model.costData.GetFractionalCost(spec));
        foreach (var spec in orderedSpecs)
        {
            var infoButton = GetButton(spec);
            infoButtons.Add(infoButton);

            headingGrid.AddUIObject(infoButton);
            // One button is added per frame to the grid captured at the start.
            yield return null;
        }
    }

    /// <summary>
    /// Does the same work as SetupGridForHeading and SetupButtonsForHeading in one pass without
    /// yielding, adding each button inactive.
    /// </summary>
    void SetupPlaceButtonsForGridInstant(ICollection<ObjectSpec> objectSpecIds, CollapsibleHeading heading)
    {
        var targetHorizontalLayout = horizontalLayoutPool.GetInstance<OnceGridLayout>();
        targetHorizontalLayout.ResetLayout();
        heading.associatedGrid = targetHorizontalLayout;

        placeButtonGrid.AddUIObject(targetHorizontalLayout, ((Mathf.Max(1, objectSpecIds.Count - 1) / 3) * 168 + 176), false, false);

        var orderedSpecs = objectSpecIds.OrderBy(spec => spec.unlockable == null ? spec.id.ToOrderInt() : ModelThread.model.costData.GetFractionalCost(spec));
        foreach (var spec in orderedSpecs)
        {
            var infoButton = GetButton(spec);
            infoButtons.Add(infoButton);

            infoButton.gameObject.SetActive(false);

            targetHorizontalLayout.AddUIObject(infoButton);
        }
    }

    /// <summary>
    /// Makes a button once per spec from the pool and refreshes its count on every call, cached or
    /// new.
    /// </summary>
    ObjectInfoButton GetButton(ObjectSpec spec)
    {
        ObjectInfoButton infoButton;
        if (!infoButtonBySpec.TryGetValue(spec, out infoButton))
        {
            infoButton = placeButtonPool.GetInstance<ObjectInfoButton>();
            infoButton.background.fillCenter = true;
            infoButton.Spec(spec);
            infoButton.id = spec.id;
            infoButtonBySpec[spec] = infoButton;
        }
        infoButton.UpdateCount();
        return infoButton;
    }

    /// <summary>
    /// Buttons are reparented under the hidden container rather than pooled, so infoButtonBySpec
    /// can hand them back later.
    /// </summary>
    public void ReturnPlaceButtonsToPool()
    {
        foreach (var placeButton in infoButtons)
        {
            placeButton.rectTransform.SetParent(cachedInfoButtonContainer.rectTransform);// better version of foreach return to pool
        }
        infoButtons.Clear();
    }

    void ReturnCategoryButtonsToPool()
    {
        categoryButtonPool.ReturnAllToPool();
        horizontalLayoutPool.ReturnAllToPool();
    }

    /// <summary>
    /// Entering search shows the panel and tooltip and focuses the input; leaving resets
    /// lastSearch.
    /// </summary>
    internal void SwitchToSearch(bool value)
    {
        inputWrapperPanel.gameObject.SetActive(value);
        searchTooltip.gameObject.SetActive(value);
        if (value)
        {
            inputWrapper.Select();
        }
        else
        {
            lastSearch = null;
        }
    }

    /// <summary>
    /// Clearing the cache makes GetButton build new buttons with fresh Spec data, then the last
    /// selected category is reloaded.
    /// </summary>
    internal void RefreshPlaceButtons()
    {
        ReturnPlaceButtonsToPool();
        infoButtonBySpec.Clear();
        ReloadWithLastButton(true);
    }

    internal void UpdateOnRankUp()
    {
        // Includes parked buttons, since it walks the whole cache rather than infoButtons.
        foreach (var infoButton in infoButtonBySpec.Values)
        {
            if (infoButton.spec.Get<bool>(EventsSpec.IsNeedsInfoButtonUpdateOnRankUp))
            {
                infoButton.Spec(infoButton.spec);
            }
        }
    }
}
