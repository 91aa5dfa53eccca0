/*
 * Builds the interface options page as two vertical columns of labelled dropdowns, each tied to a
 * string setting or a numeric on/off setting in GlobalSave. The left column holds the window-click
 * and mod-button choices, filter toggles and the Breeder DLC messages; the right column holds the
 * other message settings and two permission switches. Some rows appear only when ModInfo reports
 * the Breeder DLC as installed. Two toggles also refresh the build menu's top toggles when a game
 * UI exists.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class InterfaceOptions : Layout
{
    private DropdownWrapper secondTimeSelectedDropdown;
    private DropdownWrapper moddersMode;

    private Layout left;
    private Layout right;

    public override void CreateUI()
    {
        base.CreateUI();
        // The left column is built inline with its first two dropdowns; the right column is added
        // empty after it, and both are filled by the AddOnOffSetting calls below.
        Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight()
            // left column
            .Add<Layout>(out left).Vertical().ScaledSpacing(10).Padding(100, 100, 50, 50).DisableChildForceExpandWidth().DisableChildForceExpandHeight()
                .OpenStyle(StyleSheet.OptionsMenuLabels)
                    .Add<TextWrapper>()
                    .Text(SS.Get("clickAgainToClose").ToUpperInvariant())
                    .Alignment(TextAlignmentOptions.BottomLeft)
                    .Height(40, false)
                    .Finish()
                .CloseStyle()
                .Add<DropdownWrapper>(out secondTimeSelectedDropdown)
                    .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
                    .SetItemStyle(StyleSheet.OptionsDropdown)
                    .SetItemHeight(40)
                    .SetOnSelected(OnSelectCursorMode)
                    .Width(300)
                    .Height(40, false)
                .Finish()

                .OpenStyle(StyleSheet.OptionsMenuLabels)
                    .Add<TextWrapper>()
                        .Text(SS.Get("reloadModsButton").ToUpperInvariant())
                        .Alignment(TextAlignmentOptions.BottomLeft)
                        .Height(40, false)
                        .Finish()
                    .CloseStyle()
                    .Add<DropdownWrapper>(out moddersMode)
                        .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
                        .SetItemStyle(StyleSheet.OptionsDropdown)
                        .SetItemHeight(40)
                        .SetOnSelected(OnSelectModdersMode)
                        .Width(300)
                        .Height(40, false)
                .Finish()
            .Finish();
        // Right column
        Add<Layout>(out right).Vertical().ScaledSpacing(10).Padding(100, 100, 50, 50).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Finish();

        var clickOptions = new List<DropdownData>();
        clickOptions.Add(new DropdownData("closeWindow", SS.Get("closeWindow")));
        clickOptions.Add(new DropdownData("keepOpen", SS.Get("keepOpen")));

        secondTimeSelectedDropdown.SetOptions(clickOptions);
        // Saved ids double as SS keys for their labels; a missing setting falls back to
        // "closeWindow" here and "hiddenUnlessSettingsChange" for the mod button.
        var currentClickOption = GlobalSave.instance.GetGenericSetting<string>("secondTimeSelected", defaultValue: "closeWindow");
        secondTimeSelectedDropdown.SetCurrentDropdownData(new DropdownData(currentClickOption, SS.Get(currentClickOption)));

        var modOptions = new List<DropdownData>();
        modOptions.Add(new DropdownData("hiddenUnlessSettingsChange", SS.Get("hiddenUnlessSettingsChange")));
        modOptions.Add(new DropdownData("alwaysVisible", SS.Get("alwaysVisible")));

        moddersMode.SetOptions(modOptions);
        currentClickOption = GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange");
        moddersMode.SetCurrentDropdownData(new DropdownData(currentClickOption, SS.Get(currentClickOption)));

        // These two toggles pass RefreshTogglesInBuildMenu so a change also redraws the build
        // menu's toggles.
        AddOnOffSetting("coldwaterToggleSetting", left, false, RefreshTogglesInBuildMenu);
        AddOnOffSetting("notInAquariumToggleSetting", left, false, RefreshTogglesInBuildMenu);
        AddOnOffSetting("alwaysShowCountSetting", left, true);
        
        left.Add<Spacer>().Height(40, false).Finish();

        // Breeder DLC messages
        if(ModInfo.IsBreederDLCInstalled())
        {
            // These four message settings are added only when the Breeder DLC is installed, so
            // without it their rows never appear.
            AddOnOffSetting("spawnMessageSetting", left);
            AddOnOffSetting("eggHatchMessageSetting", left);
            AddOnOffSetting("fryGrowMessageSetting", left);
            AddOnOffSetting("pregnancyMessageSetting", left);
        }

        AddOnOffSetting("growthMessageSetting", right);
        AddOnOffSetting("cannotGrowMessageSetting", right);
        
        right.Add<Spacer>().Height(40, false).Finish();

        AddOnOffSetting("staffLevelMessageSetting", right);
        
        right.Add<Spacer>().Height(40, false).Finish();

        AddOnOffSetting("autopsyMessageSetting", right); 
        if (ModInfo.IsBreederDLCInstalled())
        {
            AddOnOffSetting("eggFryAutopsyMessageSetting", right);
        }
        AddOnOffSetting("destructionMessageSetting", right);
        
        right.Add<Spacer>().Height(40, false).Finish();
        
        // Both use defaultOff, so they store 0 and 1 instead of -1 and 0.
        AddOnOffSetting("allowZonesToOverlap", right, true);
        AddOnOffSetting("allowNoResearchSetting", right, true);
    }

    /// <summary>
    /// Adds a label and a two-entry dropdown whose choice goes to OptionsTab.OnSelectOnOffSetting
    /// with the id and optional callback; defaultOff switches the stored values from -1 and 0 to 0
    /// and 1, keeping the same two labels.
    /// </summary>
    private void AddOnOffSetting(string id, Layout layout, bool defaultOff = false, System.Action optionalCallBack = null)
    {
        layout
            .OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get(id + ".label").ToUpperInvariant())
            .Alignment(TextAlignmentOptions.BottomLeft)
            .Height(40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out DropdownWrapper dropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(data => OptionsTab.OnSelectOnOffSetting(id, data, optionalCallBack))
            .Width(300)
            .Height(40, false)
            .Finish();

        var dropdownData = new List<DropdownData>();
        if (defaultOff)
        {
            dropdownData.Add(new DropdownData(0, SS.Get("interfaceDefault.-1")));
            dropdownData.Add(new DropdownData(1, SS.Get("interfaceDefault.0")));
        }
        else
        {
            dropdownData.Add(new DropdownData(-1, SS.Get("interfaceDefault.-1")));
            dropdownData.Add(new DropdownData(0, SS.Get("interfaceDefault.0")));
        }
        dropdown.SetOptions(dropdownData);
        var currentSetting = GlobalSave.instance.GetGenericSetting<int>(id);
        // A saved value is shifted back into -1..0 to pick its label: with defaultOff a saved 0
        // becomes -1 and shows "interfaceDefault.-1".
        dropdown.SetCurrentDropdownData(new DropdownData(currentSetting, SS.Get("interfaceDefault." + (currentSetting + (defaultOff ? -1 : 0)))));
        if (SS.Exists(id + ".tooltip"))
        {
            dropdown.SetTooltipMainMenu(id + ".tooltip");
        }
    }

    /// <summary>
    /// Saves the chosen id under "secondTimeSelected".
    /// </summary>
    private void OnSelectCursorMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("secondTimeSelected", obj.id);
    }

    private void OnSelectModdersMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting<string>("reloadModsButton", obj.id);
    }

    /// <summary>
    /// gameUI is checked for null first, so changing these toggles from the menu with no game
    /// loaded skips the refresh.
    /// </summary>
    private void RefreshTogglesInBuildMenu()
    {
        if(Backbone.instance.gameUI != null)
            Backbone.instance.gameUI.buildWindow.placeButtonGrid.CreateTopTogglesIfReq(false);
    }

    public override void Style()
    {
        base.Style();
    }
}
