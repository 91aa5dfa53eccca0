/*
 * Shows one save game as a row in the save/load list, with its thumbnail, name, map, play time,
 * in-game date, difficulty and DLC tags, and runs an action when the row is clicked. CreateUI
 * builds the layout and Style caches the colours. SetModel fills the text from a Model, and
 * SetThumb loads the thumbnail in the background. Then SetNewSave, SetOverwritable or SetLoadable
 * decides what DoOnClick runs and whether the row reacts to the pointer. Saving, overwriting and
 * upgrading all end in AnimateSaveThenReturn, which plays a tween on the row and then returns
 * through the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class SaveItem : LayoutPanel, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Only one of thumb and thumbSpacer is active at a time. When there is no usable image, the
    /// 355x200 spacer takes the thumbnail's place.
    /// </summary>
    private RawImageWrapper thumb;
    private Spacer thumbSpacer;
    private TextWrapper title;
    private InputWrapper input;
    private TextWrapper map;
    private TextWrapper time;
    private TextWrapper dayTime;
    private TextWrapper difficulty;
    private TextWrapper dlc;
    private Layout textLayout;

    private FlatImageButton delete;
    private FlatImageButton upgrade;

    /// <summary>
    /// Set only by SetModel from a model that has a file name. Load, Overwrite, Delete and Upgrade
    /// use it to name the files they act on.
    /// </summary>
    private string fileName;
    private HashSet<string> dlcTags;

    /// <summary>
    /// A copy of the style's button colour block. Each mode rewrites its normalColor, so pointer
    /// exit and pointer up go back to that mode's colour.
    /// </summary>
    private ColorBlock backgroundBlock;
    private Color basicBackgroundColor;
    private Color pressedColor;
    private Color normalDetailsColor;
    private Color normalTitleColor;
    /// <summary>
    /// Set to false only by SetLoadable when the save needs DLC that is not installed. The pointer
    /// handlers then skip all recolouring.
    /// </summary>
    private bool interactable = true;
    static Color cannotLoadColor = Utility.ColorFromHex(0x872B1D5D);

    /// <summary>
    /// Set by SetNewSave, SetOverwritable or SetLoadable, and run by OnPointerClick.
    /// </summary>
    public Action DoOnClick;

    public override void CreateUI()
    {
        base.CreateUI();

        SoundId("save_item");

        Height(200);
        // The row lays out its children horizontally at a fixed height of 200, pivoted on its
        // right edge.
        Horizontal().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleCenter).Pivot(UIAnchor.MiddleRight);

        Add(out thumb).Anchor(UIAnchor.WholeWideInside).Finish()
        .Add(out thumbSpacer).Width(355).Height(200).Finish()
        .Add(out textLayout).Vertical().Padding(20, 20, 20, 20).DisableChildForceExpandHeight().FlexibleWidth(10000000f)
            .OpenStyle(StyleSheet.SaveTitleText)
            .Add(out input).SetCharLimit(90).SetValidation(TMP_InputField.CharacterValidation.Filename).OnFinished(OnSaveNameChosen).Margin(0, 0, 10, 24).Finish()
            .Add(out title).Margin(0, 0, 10, 24).Finish()
            .CloseStyle()
            .Add<Layout>().Horizontal().DisableChildForceExpandWidth().FlexibleWidth(0.7f)
                .Add<Layout>().Vertical().DisableChildForceExpandHeight().FlexibleWidth(1)
                    .OpenStyle(StyleSheet.SaveDetailsText)
                    .Add(out map).Margin(0, 0, 4, 4).FlexibleHeight(0).Finish()
                    .Add(out dayTime).Margin(0, 0, 4, 4).FlexibleHeight(0).Finish()
                    .Add(out time).Margin(0, 0, 4, 4).FlexibleHeight(0).Finish()
                    .CloseStyle()
                .Finish()
                .Add<Layout>().Vertical().DisableChildForceExpandHeight().FlexibleWidth(1)
                    .OpenStyle(StyleSheet.SaveDetailsText)
                    .Add(out difficulty).Margin(0, 0, 4, 4).FlexibleHeight(0).Finish()
                    .Add(out dlc).Margin(0, 0, 4, 4).FlexibleHeight(0).Finish()
                    .CloseStyle()
                .Finish()
            .Finish()
        .Finish()
        .Add(out textLayout).Vertical().ChildAlignment(TextAnchor.UpperRight).DisableChildForceExpandHeight().Width(50)
            .OpenStyle(StyleSheet.DeleteSaveButton)
            .Add(out delete).Image("exit", 0.5f).OnClick(Delete).Height(50).Width(50).Finish()
            .Add(out upgrade).Image("plus", 0.5f).OnClick(Upgrade).Height(50).Width(50).Finish()
            .CloseStyle()
        .Finish();

        // The input stays hidden until NewSave opens it. The spacer stays hidden until a thumbnail
        // turns out to be missing or fails to load.
        input.gameObject.SetActive(false);
        thumbSpacer.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();

        backgroundBlock = style.buttonColorBlock;
        basicBackgroundColor = backgroundBlock.normalColor;
        pressedColor = style.fontColorBlock.pressedColor;
        // Each style sheet is opened for a moment only to read its font colour, so the pointer
        // handlers can restore text colours later.
        OpenStyle(StyleSheet.SaveDetailsText);
        normalDetailsColor = style.fontColor;
        CloseStyle();
        OpenStyle(StyleSheet.SaveTitleText);
        normalTitleColor = style.fontColor;
        CloseStyle();
    }

    /// <summary>
    /// A null model is logged and nothing changes. With newSave true, the title and fileName are
    /// kept, so a refresh after saving does not rename the row.
    /// </summary>
    public void SetModel(Model model, bool newSave)
    {
        if (model == null)
        {
            Debug.LogException(new System.Exception("Model is null in SaveItem. Something has gone wrong."));
            return;
        }
        if (!newSave)
        {
            if (model.fileName != null)
            {
                fileName = model.fileName;
                title.Text(fileName);
            }
        }
        map.Text(SS.Get("mapColon", (model.mapName == null ? null : SS.Get(model.mapName))));
        time.Text(SS.Get("timeColon", (ConvertRealTime(model.realSeconds))));
        // The difficulty value with its first letter capitalised picks the localisation key. The
        // localised name is then lowercased and given a capital first letter.
        difficulty.Text(SS.Get("difficultyColon", SS.Get("difficulty" + model.gameParameters.difficulty.UppercaseFirst()).ToLowerInvariant().UppercaseFirst()));
        DayTick dayTick = model.dayTick;
        // The time of day is shown in bold, and dayNumber is shown counting from 1, so day 0
        // appears as day 1.
        dayTime.Text(SS.Get("dateColon", ("<b>{0}</b> - {1}").Insert(DateAndTimeControls.GetTime(dayTick.timeTickNumber), SS.Get("dayX", (dayTick.dayNumber + 1)))));
        dlcTags = model.dlcTags;
        if (dlcTags != null)
        {
            dlc.Text(SS.Get("dlcString", GetDLCString(dlcTags)));
        }
        else
        {
            dlc.Text(string.Empty);
        }
        upgrade.gameObject.SetActive(IsUpgradeable(model));
    }

    /// <summary>
    /// True only for scenario saves whose DLC tags are missing or do not include every currently
    /// installed DLC tag.
    /// </summary>
    private bool IsUpgradeable(Model model)
    {
        return model.scenarioSetup != null && // If this was a scenario that was upgradeable
               (model.dlcTags == null || !model.dlcTags.ContainsAllOf(ModInfo.GetAllCurrentlyInstalledDLCTags())); // and we don't have all the dlcs that we like we're missing some dlc
    }

    /// <summary>
    /// Joins the localised tag names with ", " and trims the last two characters, so {a, b} becomes
    /// "A, B". A null set gives an empty string.
    /// </summary>
    static string GetDLCString(HashSet<string> modelDLCTags)
    {
        if (modelDLCTags != null)
        {
            string dlcString = string.Empty;
            foreach (string dlc in modelDLCTags)
            {
                dlcString += SS.Get(dlc) + ", ";
            }
            dlcString = dlcString.TrimEnd(2);
            return dlcString;
        }
        return string.Empty;
    }
    /// <summary>
    /// Shows the detail lines again after HideInfo, because rows come from a pool and may have been
    /// hidden on earlier use.
    /// </summary>
    internal void Refresh()
    {
        map.gameObject.SetActive(true);
        dayTime.gameObject.SetActive(true);
        time.gameObject.SetActive(true);
    }

    /// <summary>
    /// The coroutine runs on the behaviour passed in, because the caller deactivates this row
    /// before loading, and an inactive object cannot run coroutines.
    /// </summary>
    public void SetThumb(string path, MonoBehaviour runCoroutineOn)
    {
        runCoroutineOn.StartCoroutine(LoadThumb(path));
    }

    private IEnumerator LoadThumb(string path)
    {
        bool fileExists = false;
        // An exception from the existence check counts as a missing file.
        try
        {
            fileExists = File.Exists(path);
        }
        catch (Exception) { }
        if (fileExists)
        {
            yield return Utility.GetTextureFromDisc(path, SetThumbTexture);
        }
        else
        {
            thumb.gameObject.SetActive(false);
            thumbSpacer.gameObject.SetActive(true);
        }
        // The row only becomes visible once the thumbnail attempt has finished.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// A null texture, or an exception while applying it, falls back to the spacer.
    /// </summary>
    private void SetThumbTexture(Texture2D tex)
    {
        if (tex != null)
        {
            try
            {
                thumb.Texture(tex);
                thumb.gameObject.SetActive(true);
                thumbSpacer.gameObject.SetActive(false);
                return;
            }
            catch (Exception) { }
        }
        thumb.gameObject.SetActive(false);
        thumbSpacer.gameObject.SetActive(true);
    }
        

    /// <summary>
    /// Truncates to whole hours and minutes. For example, 7384 s gives 2 hours, 184 s left over,
    /// and so 3 minutes.
    /// </summary>
    private string ConvertRealTime(float realSeconds)
    {
        int hours = Mathf.FloorToInt(realSeconds / 3600f);
        int minutes = Mathf.FloorToInt(realSeconds % 3600f / 60f);
        return SS.Get("hoursMinutes", hours, minutes);
    }

    /// <summary>
    /// Makes this row the "new save" entry. It is tinted, it has no delete or upgrade button, and
    /// clicking it opens the name input.
    /// </summary>
    public void SetNewSave()
    {
        title.Text(SS.Get("newSave"));
        DoOnClick = NewSave;
        backgroundBlock.normalColor = Utility.ColorFromHex(0x35C4FF28);
        background.color = backgroundBlock.normalColor;
        // Waits until the end of the frame, then shows the current screenshot thumbnail. On
        // failure it falls back to the spacer.
        StartCoroutine(UpdateThumbForNewSave());
        delete.gameObject.SetActive(false);
        upgrade.gameObject.SetActive(false);
        interactable = true;
    }

    private IEnumerator UpdateThumbForNewSave()
    {
        yield return new WaitForEndOfFrame();
        try
        {
            thumb.gameObject.SetActive(true);
            thumbSpacer.gameObject.SetActive(false);
            thumb.Texture(Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, 0f, true);
        }
        catch (Exception e)
        {
            thumb.gameObject.SetActive(false);
            thumbSpacer.gameObject.SetActive(true);
            Debug.LogException(new System.Exception("Error trying to show the screenshot for new save game.", e));
        }
    }

    private void NewSave()
    {
        // Setting alpha to zero hides the title but keeps its space in the layout while the input
        // is shown.
        title.canvasGroup.alpha = 0;
        input.gameObject.SetActive(true);
        input.Select();
        input.Text(string.Empty);
        delete.gameObject.SetActive(false);
    }

    /// <summary>
    /// An empty name cancels and brings the title back. Otherwise the game is saved under the typed
    /// name with the row's current thumbnail. No fade is needed because the title already shows the
    /// new name.
    /// </summary>
    private void OnSaveNameChosen(string saveName)
    {
        if (saveName == string.Empty)
        {
            title.canvasGroup.alpha = 1;
            input.gameObject.SetActive(false);
            return;
        }
        title.canvasGroup.alpha = 1;
        title.Text(saveName);
        input.gameObject.SetActive(false);
        ModelThread.model.SaveFromRenderThread(saveName, this.thumb.GetTexture(), () => AnimateSaveThenReturn(false));
    }

    public void SetOverwritable()
    {
        interactable = true;
        delete.gameObject.SetActive(true);
        upgrade.gameObject.SetActive(false);
        DoOnClick = Overwrite;
        backgroundBlock.normalColor = basicBackgroundColor;
        background.color = backgroundBlock.normalColor;
    }

    /// <summary>
    /// The three style sheets are opened in order before the dialog is built and closed three times
    /// afterwards. Confirming saves the current game over fileName with the current screenshot and
    /// then fades in the refreshed details.
    /// </summary>
    private void Overwrite()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog).Title(SS.Get("overwriteTitle")).Text(SS.Get("overwriteConfirmation")).
            FlatTextButton(SS.Get("cancel")).
            FlatTextButton(SS.Get("overwrite"), () => ModelThread.model.SaveFromRenderThread(fileName, Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, () => AnimateSaveThenReturn(true)), true).
            Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// With doFadeChange, the text column fades out, is refreshed through SetModel(newSave: true)
    /// and fades back in. The thumbnail is swapped for the current screenshot only when no model
    /// was given, so an upgrade keeps its old image.
    /// </summary>
    private void AnimateSaveThenReturn(bool doFadeChange, Model specifyModel = null)
    {
        if (doFadeChange)
        {
            UITransitions.FadeOut(textLayout.gameObject, 0.2f, () => {
                if (specifyModel != null) // Already know the model from the upgrade process
                    SetModel(specifyModel, true);
                else
                    SetModel(ModelThread.model, true);
                UITransitions.FadeIn(textLayout.gameObject, 0.2f);
            }, holdForInputCheck: true);

            if (specifyModel == null)
                UITransitions.FadeOut(thumb.gameObject, 0.2f, () => {
                    try
                    {
                        thumb.Texture(Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, 0f, true);
                        thumbSpacer.gameObject.SetActive(false);
                        UITransitions.FadeIn(thumb.gameObject, 0.2f);
                    }
                    catch (Exception)
                    {
                        thumb.gameObject.SetActive(false);
                        thumbSpacer.gameObject.SetActive(true);
                        Debug.LogException(new System.Exception("Error trying to show the screenshot on a new save game."));
                    }
                }, holdForInputCheck: true);
        }
        // The row shrinks to 0.95 over 1 s, grows to 1.02 over 0.1 s and settles at 1 over 0.07 s.
        // After 0.6 s more, ReturnClick runs on the main menu.
        Go.to(rectTransform, 1, new GoTweenConfig().scale(Vector3.one * 0.95f).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler((t) =>
        {
            Go.to(rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.02f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler((t2) =>
            {
                Go.to(rectTransform, 0.07f, new GoTweenConfig().scale(Vector3.one * 1).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler((t3) =>
                {
                    StartCoroutine(Utility.DoWithDelay(0.6f, () => Backbone.instance.mainMenu.ReturnClick()));
                });
            });
        });
        // The background tint and the save sound start at the same time as the scale tween.
        Go.to(background, 1, new GoTweenConfig().colorProp("color", Utility.ColorFromHex(0x1AB6DFFF)).setEaseType(GoEaseType.CubicOut));
        Backbone.instance.PlaySound(SoundData.Create("do_save"));
    }

    public void SetLoadable()
    {
        // A pooled row may have been the new-save row, which hides the delete button.
        delete.gameObject.SetActive(true);
        // When required DLC is missing, a click only shows the DLC warning and the row gets a
        // fixed tint that the pointer handlers leave alone.
        if (!Model.AreDLCInstalledForLoad(dlcTags))
        {
            DoOnClick = DLCWarning;
            interactable = false;
            background.color = cannotLoadColor;

            return;
        }

        interactable = true;
        DoOnClick = Load;
        backgroundBlock.normalColor = basicBackgroundColor;
        background.color = backgroundBlock.normalColor;
        
    }

    internal void HideInfo()
    {
        map.gameObject.SetActive(false);
        dayTime.gameObject.SetActive(false);
        time.gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks for confirmation only when a game is already running. Otherwise it loads at once.
    /// </summary>
    private void Load()
    {
        if (ModelThread.model != null) // Overwriting an existing game, need to confirm
        {
            OpenStyle(StyleSheet.Global);
            OpenStyle(StyleSheet.MainMenu);
            OpenStyle(StyleSheet.ConfirmationDialog);
            ConfirmationDialog dialog;
            Backbone.instance.mainMenu.Add(out dialog).Title(SS.Get("loadGame")).Text(SS.Get("loadGameConfirmation")).
                FlatTextButton(SS.Get("cancel")).
                FlatTextButton(SS.Get("loadGame"), () => { Backbone.instance.Load(fileName); Backbone.instance.PlaySound(SoundData.Create("do_load")); }, true).
                Finish();
            CloseStyle();
            CloseStyle();
            CloseStyle();
            UITransitions.FadeIn(dialog.gameObject);
        }
        else
        {
            Backbone.instance.Load(fileName);
            Backbone.instance.PlaySound(SoundData.Create("do_load"));
        }
    }

    private void DLCWarning()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog).Title(SS.Get("dlcDialogTitle")).Text(SS.Get("dlcDialogText", GetDLCString(dlcTags))).
            FlatTextButton(SS.Get("ok")).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// Hover shows the highlighted background and plays the hover sound for this row's sound id.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!interactable)
            return;
        Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
        background.color = backgroundBlock.highlightedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!interactable)
            return;
        background.color = backgroundBlock.normalColor;
        title.Color(normalTitleColor);
        map.Color(normalDetailsColor);
        time.Color(normalDetailsColor);
        dayTime.Color(normalDetailsColor);
    }

    /// <summary>
    /// Not gated by interactable, so a row that cannot be loaded still plays the click sound and
    /// opens its DLC warning.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
        DoOnClick?.Invoke();
    }

    /// <summary>
    /// While pressed, the background and the title, map, time and date text all use the pressed
    /// colours.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable)
            return;
        background.color = backgroundBlock.pressedColor;
        title.Color(pressedColor);
        map.Color(pressedColor);
        time.Color(pressedColor);
        dayTime.Color(pressedColor);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!interactable)
            return;
        background.color = backgroundBlock.highlightedColor;
        title.Color(normalTitleColor);
        map.Color(normalDetailsColor);
        time.Color(normalDetailsColor);
        dayTime.Color(normalDetailsColor);
    }

    /// <summary>
    /// SaveLoadTab.Dismiss calls this before the row goes back to the pool.
    /// </summary>
    public void CleanUp()
    {
        thumb.CleanUp();
    }

    private void Delete()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog).Title(SS.Get("confirmDelete")).Text(SS.Get("confirmDeleteText")).
            FlatTextButton(SS.Get("cancel")).
            FlatTextButton(SS.Get("confirmDelete"), () => 
             {
                 // If any step throws, the steps after it are skipped and the exception is logged.
                 // The local save is deleted first, then its thumbnail, then both cloud copies.
                 string saveName = Model.GetSaveName(fileName, false);
                 string thumbName = Model.GetThumbName(fileName, false);
                 try
                 {
                     SetNotReadOnly(saveName);
                     File.Delete(saveName);
                     SetNotReadOnly(thumbName);
                     File.Delete(thumbName);
                     Backbone.instance.storefront.DeleteFile(Model.GetCloudSavesPathDotSav(fileName));
                     Backbone.instance.storefront.DeleteFile(Model.GetCloudSavesPathDotPng(fileName));
                     // The row shrinks to nothing and is deactivated. Its scale is then reset to
                     // one so the pooled row looks normal when reused.
                     Go.to(rectTransform, 0.3f, new GoTweenConfig().scale(0).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(
                         (t) => { this.gameObject.SetActive(false); 
                             rectTransform.localScale = Vector3.one; 
                         });
                 }
                 catch (Exception e)
                 {
                     Debug.LogException(e);
                 }
             }, true).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// A null fileName means the row does not name a save, so nothing is upgraded.
    /// </summary>
    private void Upgrade()
    {
        if (fileName == null)
        {
            Debug.LogWarning("Trying to upgrade save file to include DLCs, but fileName was null.");
            return;
        }
        HashSet<string> dlcNames = HashSetPool<string>.GetHashSet();
        dlcNames.UnionWithNoAlloc(dlcTags);
        // The result holds tags found in only one of the two sets. For example, a save with {A}
        // and installed {A, B} gives {B}. The dialog text is built before the set is returned to
        // the pool below.
        dlcNames.SymmetricExceptWith(ModInfo.GetAllCurrentlyInstalledDLCTags());
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog).Title(SS.Get("upgradeSaveButtonTitle")).Text(SS.Get("upgradeSaveButtonText", GetDLCString(dlcNames))).
            FlatTextButton(SS.Get("cancel")).
            FlatTextButton(SS.Get("upgradeSaveButtonConfirm"), () => Backbone.instance.StartCoroutine(UpgradeModelToAllDLCs(fileName)), true).
            WidthAndHeight(500, 350).
            Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
        dlcNames.ReturnToHashSetPool();
    }

    /// <summary>
    /// A box shared by the worker job, which writes the model, and the coroutine, which polls it.
    /// </summary>
    public class ModelPointer
    {
        public Model model;
    }

    /// <summary>
    /// Loads the save on a worker thread and checks once per frame until the model arrives. It then
    /// adds every installed DLC tag and saves the result back under the same name with the row's
    /// thumbnail.
    /// </summary>
    private IEnumerator UpgradeModelToAllDLCs(string fileName)
    {
        ModelPointer saveUpgrader = new ModelPointer();
        Backbone.instance.workerThreadManager.AddUnmanagedJob(() =>
        {
            Debug.LogWarning("Loading file from disc: " + fileName);
            saveUpgrader.model = Model.Load(fileName, false, false);
        });
        while (saveUpgrader.model == null)
            yield return null;
        // A save with no tags gets an empty set so the installed tags can be added to it.
        if (saveUpgrader.model.dlcTags == null)
            saveUpgrader.model.dlcTags = new HashSet<string>();
        foreach (string dlc in ModInfo.GetAllCurrentlyInstalledDLCTags())
        {
            Debug.LogWarning("Adding dlc: " + dlc);
            saveUpgrader.model.dlcTags.Add(dlc);
        }

        Debug.LogWarning("Overwriting {0} with upgraded save file.".Insert(fileName));
        saveUpgrader.model.SaveNonCurrentSaveOnWorkerThread(fileName, thumb.GetTexture());
        Debug.LogWarning("Animate save item");
        // Passing the upgraded model refreshes the details from it and leaves the thumbnail as it
        // is.
        AnimateSaveThenReturn(true, saveUpgrader.model);
    }

    /// <summary>
    /// Clears the read-only flag so the file can be deleted. Failures are logged instead of thrown,
    /// so Delete still tries File.Delete afterwards.
    /// </summary>
    private void SetNotReadOnly(string path)
    {
        try
        {
            if (File.Exists(path))
                new FileInfo(path).IsReadOnly = false;
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Before deleting, unable to set read only flag to false on existing file: " + path, e));
        }
    }
}
