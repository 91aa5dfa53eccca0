/*
 * Builds the general options page as a stack of labelled dropdowns, each tied to a handler that
 * writes one setting into GlobalSave and, where needed, applies it at once. CreateUI first lays
 * out every label and dropdown, keeping each dropdown in a field through its out parameter. Only
 * after the whole layout exists does it fill each dropdown's options and show the value read back
 * from GlobalSave, usually with a default. Resolution and screen mode are applied together through
 * Backbone, so each of their handlers pairs its new value with the other's saved value. The detect
 * button feeds the native resolution through the same resolution handler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GeneralOptions : OnceLayout
{
    /// <summary>
    /// Maps the screen-mode ids saved under "screenMode" to Unity's FullScreenMode; the keys must
    /// match the ids given to screenModeDropdownDatas below, or a saved mode has no entry here.
    /// </summary>
    public static Dictionary<string, FullScreenMode> screenModeByString = new Dictionary<string, FullScreenMode>()
    {
        { "fullscreenWindow", FullScreenMode.FullScreenWindow },
        { "window", FullScreenMode.Windowed },
        { "exclusiveFullscreen", FullScreenMode.ExclusiveFullScreen },
    };

    /// <summary>
    /// Each dropdown field is assigned by an out parameter during layout in CreateUI, so it stays
    /// null until CreateUI has run; options and the current value are set later in the same method.
    /// </summary>
    private DropdownWrapper languageDropdown;
    private DropdownWrapper resolutionDropdown;
    private DropdownWrapper screenModeDropdown;
    private DropdownWrapper cursorModeDropdown;
    private DropdownWrapper limitSimulationSpeedDropdown;
    private DropdownWrapper autosaveDropdown;
    private FlatTextButton detectNativeResolution;

    public override void CreateUI()
    {
        base.CreateUI();

        Spacing(10).Padding(100, 100, 100, 100);

        // Each setting is a 40-high label row followed by a 300-wide, 40-high dropdown row; the
        // label style is closed before the dropdown is added so it applies only to the label.
        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("languageLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out languageDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectLanguage)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("resolutionLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out resolutionDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectResolution)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();
        // These two negative spaces match the 40-unit row height and the Spacing(10) set above,
        // pulling the detect button back up level with the resolution dropdown; X(155 + 300) then
        // shifts it off to the side.
        AddSpace(-40);
        AddSpace(-10);
        // Three styles are opened for the button and closed again in reverse order, so the rows
        // after it are not affected.
        OpenStyle(StyleSheet.MainMenu)
            .OpenStyle(StyleSheet.MainMenuButtons)
            .OpenStyle(StyleSheet.BestFit)
            .Add<FlatTextButton>(out detectNativeResolution)
            .Margin(5)
            .Text(SS.Get("resolutionDetectNative"))
            .OnClick(DetectNativeResolution)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .X(155 + 300)
            .Finish()
            .CloseStyle()
            .CloseStyle()
            .CloseStyle();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("screenModeLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out screenModeDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectScreenMode)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("cursorModeLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out cursorModeDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectCursorMode)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("limitSimulationSpeedLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out limitSimulationSpeedDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectLimitSimulation)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("autosavePeriodLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .AddToOnceLayout(this, 40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out autosaveDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectAutosave)
            .AddToOnceLayout(this, 40)
            .Width(300)
            .Anchor(UIAnchor.HorStretchMiddle)
            .Pivot(UIAnchor.HorStretchMiddle)
            .Finish();

        // Options come from SS; the current entry is built by hand from the saved id, so it needs
        // no match in the option list to be shown.
        languageDropdown.SetOptions(SS.GetAvailableLanguagesForDropdown());

        string currentLanguage = GlobalSave.instance.GetGenericSetting<string>("language");
        // The saved language's name and font are looked up for that language itself, so the entry
        // is shown with that language's own name and font.
        languageDropdown.SetCurrentDropdownData(new DropdownData(currentLanguage, SS.GetForLanguage("languageName", currentLanguage), SS.GetForLanguage("font", currentLanguage)));

        // Resolutions are plain strings, used both as the id and as the visible label.
        resolutionDropdown.SetOptions(Parameters.values.GetResolutions());
        var currentResolution = GlobalSave.instance.GetGenericSetting<string>("resolution");
        resolutionDropdown.SetCurrentDropdownData(new DropdownData(currentResolution, currentResolution));


        List<DropdownData> screenModeDropdownDatas = new List<DropdownData>
        {
            new DropdownData("fullscreenWindow", SS.Get("fullscreenWindow")),
            new DropdownData("window", SS.Get("window")),
            new DropdownData("exclusiveFullscreen", SS.Get("exclusiveFullscreen"))
        };
        screenModeDropdown.SetOptions(screenModeDropdownDatas);

        // Missing settings fall back to "fullscreenWindow" here, "cursorModeConfined" for the
        // cursor and "unlimited" for simulation speed; the saved id is also the SS key for its
        // label.
        var currentScreenMode = GlobalSave.instance.GetGenericSetting<string>("screenMode", defaultValue: "fullscreenWindow");
        screenModeDropdown.SetCurrentDropdownData(new DropdownData(currentScreenMode, SS.Get(currentScreenMode)));


        List<DropdownData> cursorModeDropdownDatas = new List<DropdownData>
        {
            new DropdownData("cursorModeUnconfined", SS.Get("cursorModeUnconfined")),
            new DropdownData("cursorModeConfined", SS.Get("cursorModeConfined"))
        };
        cursorModeDropdown.SetOptions(cursorModeDropdownDatas);

        var currentCursorMode = GlobalSave.instance.GetGenericSetting<string>("cursorMode", defaultValue: "cursorModeConfined");
        cursorModeDropdown.SetCurrentDropdownData(new DropdownData(currentCursorMode, SS.Get(currentCursorMode)));


        List<DropdownData> speedModeDropdownDatas = new List<DropdownData>
        {
            new DropdownData("limited", SS.Get("limited")),
            new DropdownData("unlimited", SS.Get("unlimited"))
        };
        limitSimulationSpeedDropdown.SetOptions(speedModeDropdownDatas);

        var currentSpeed = GlobalSave.instance.GetGenericSetting<string>("simulationSpeed", defaultValue: "unlimited");
        limitSimulationSpeedDropdown.SetCurrentDropdownData(new DropdownData(currentSpeed, SS.Get(currentSpeed)));

        // Autosave entries carry numeric ids, which are what gets saved; -1 has its own label and
        // every other value shares one text formatted with its number.
        List<DropdownData> autosaveDropdownDatas = new List<DropdownData>
        {
            new DropdownData(-1, SS.Get("interfaceDefault.-1")),
            new DropdownData(1, SS.Get("autosavePeriodValue", 1)),
            new DropdownData(3, SS.Get("autosavePeriodValue", 3)),
            new DropdownData(5, SS.Get("autosavePeriodValue", 5)),
            new DropdownData(10, SS.Get("autosavePeriodValue", 10))
        };
        autosaveDropdown.SetOptions(autosaveDropdownDatas);

        // A negative saved value shows the -1 label; for example a saved 5 shows
        // SS.Get("autosavePeriodValue", 5), and a missing setting defaults to 1.
        var currentAutosave = GlobalSave.instance.GetGenericSetting<int>("autosavePeriod", defaultValue: 1);
        string currentAutosaveString;
        if (currentAutosave < 0)
        {
            currentAutosaveString = SS.Get("interfaceDefault.-1");
        }
        else
        {
            currentAutosaveString = SS.Get("autosavePeriodValue", currentAutosave);
        }
        autosaveDropdown.SetCurrentDropdownData(new DropdownData(currentAutosave, currentAutosaveString));
        autosaveDropdown.SetTooltipMainMenu("autosavePeriod.tooltip");
    }

    /// <summary>
    /// Goes through OnSelectResolution rather than changing the screen directly, so the native
    /// resolution is also saved and paired with the saved screen mode.
    /// </summary>
    private void DetectNativeResolution()
    {
        string nativeResolution = Backbone.instance.GetNativeResolutionAsString();
        OnSelectResolution(new DropdownData(nativeResolution, nativeResolution));
    }

    /// <summary>
    /// The stored language is compared first so that picking the language already in use does
    /// nothing.
    /// </summary>
    private void OnSelectLanguage(DropdownData obj)
    {
        var currentLanguage = GlobalSave.instance.GetGenericSetting<string>("language", defaultValue: "en");

        if (currentLanguage != obj.id)
        {
            // SS switches first with its search tags refreshed, then the id is saved,
            // SetupFrenchDefaults runs and Backbone updates the language last, after SS and the
            // save both hold the new id.
            SS.SetLanguage(obj.id, updateSearchTags: true);
            GlobalSave.instance.SetGenericSetting<string>("language", obj.id);
            GlobalSave.instance.SetupFrenchDefaults();
            Backbone.instance.UpdateLanguage();
        }
    }

    /// <summary>
    /// Saves the new resolution before applying it, together with the saved screen mode, which
    /// falls back to "fullscreenWindow".
    /// </summary>
    private void OnSelectResolution(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("resolution", obj.id);
        Backbone.instance.ChangeResolutionAndScreenMode(
            obj.id,
            GlobalSave.instance.GetGenericSetting<string>("screenMode", "fullscreenWindow")
        );
    }

    /// <summary>
    /// Saves the new mode and reapplies it with the saved resolution, since Backbone always takes
    /// both values together.
    /// </summary>
    private void OnSelectScreenMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("screenMode", obj.id);
        Backbone.instance.ChangeResolutionAndScreenMode(
            GlobalSave.instance.GetGenericSetting<string>("resolution"),
            obj.id
        );
    }

    /// <summary>
    /// Only "cursorModeUnconfined" frees the cursor; any other id confines it to the window.
    /// </summary>
    private void OnSelectCursorMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("cursorMode", obj.id);
        if (obj.id == "cursorModeUnconfined")
        {
            Cursor.lockState = CursorLockMode.None;
            return;
        }
        Cursor.lockState = CursorLockMode.Confined;
    }

    /// <summary>
    /// The setting must be saved first, because GetLimitModelThread reads it back from GlobalSave
    /// to give the model thread's new limit.
    /// </summary>
    private void OnSelectLimitSimulation(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("simulationSpeed", obj.id);
        ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
    }

    /// <summary>
    /// Saves the numeric id, so -1 is stored as it is for the default entry.
    /// </summary>
    private void OnSelectAutosave(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<int>("autosavePeriod", obj.number);
    }

    public override void Style()
    {
        base.Style();
    }
}
