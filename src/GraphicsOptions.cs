/*
 * Builds the graphics options page and keeps the static state for shadows, detail level and
 * anti-aliasing. Dropdowns for shadow quality, detail level and camera mode save to GlobalSave and
 * push the change to Unity's QualitySettings, the world camera or the loaded model objects.
 * Anti-aliasing and multithreaded rendering use a shared two-entry on/off dropdown. The static
 * Init applies the saved shadow, detail and anti-aliasing settings without the page, and needs
 * GlobalSave and Backbone's world camera to exist first.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class GraphicsOptions : Layout
{
    /// <summary>
    /// The stored shadow level -2 turns shadows off; it is also the first entry of the shadow
    /// dropdown.
    /// </summary>
    public static int DisabledShadowLevel = -2;
    public static int checkEveryXTicks = 20;
    public static int checkEveryXTicksLong = 60;
    /// <summary>
    /// Derived from the saved detail level by UpdateGeneralDetailLevel.
    /// </summary>
    public static float generalDetailLevelFloat;

    private DropdownWrapper shadowDropdown;
    private DropdownWrapper generalDetail;
    private DropdownWrapper cameraMode;
    private DropdownWrapper multiThreadedRendering;

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().ScaledSpacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("shadowQuality"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .Height(40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out shadowDropdown)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectShadowQuality)
            .Width(300)
            .Height(40, false)
            .Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("generalDetailLevel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .Height(40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out generalDetail)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectDetailLevel)
            .Width(300)
            .Height(40, false)
            .Finish();

        AddOnOffSetting("antialiasing", this, false, UpdateAntiAliasing);

        OpenStyle(StyleSheet.OptionsMenuLabels)
            .Add<TextWrapper>()
            .Text(SS.Get("cameraModeLabel"))
            .Alignment(TextAlignmentOptions.BottomLeft)
            .Height(40, false)
            .Finish()
            .CloseStyle()
            .Add<DropdownWrapper>(out cameraMode)
            .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(40)
            .SetOnSelected(OnSelectCameraMode)
            .Width(300)
            .Height(40, false)
            .Finish();

        // One entry per level from -2 to 2, so datas[0] through datas[4] hold ids -2, -1, 0, 1 and
        // 2 with their "defaultSetting." labels.
        List<DropdownData> datas = new List<DropdownData>();
        for (int i = -2; i <= 2; ++i)
        {
            datas.Add(new DropdownData(i, SS.Get("defaultSetting." + i)));
        }

        // Shadows offer -2 to 1, including the disabled level; the detail dropdown below offers
        // only -1 to 1.
        shadowDropdown.SetOptions(new List<DropdownData> { datas[0], datas[1], datas[2], datas[3] });
        var currentShadowLevel = GlobalSave.instance.GetGenericSetting<int>("shadowDetailLevel", defaultValue: 0);
        shadowDropdown.SetCurrentDropdownData(new DropdownData(currentShadowLevel, SS.Get("defaultSetting." + currentShadowLevel)));
        shadowDropdown.SetTooltipMainMenu("shadowQuality.tooltip");

        generalDetail.SetOptions(new List<DropdownData> { datas[1], datas[2], datas[3] });
        var currentGeneralDetailLevel = GlobalSave.instance.GetGenericSetting<int>("generalDetailLevel", defaultValue: 0);
        generalDetail.SetCurrentDropdownData(new DropdownData(currentGeneralDetailLevel, SS.Get("defaultSetting." + currentGeneralDetailLevel)));
        generalDetail.SetTooltipMainMenu("generalDetailLevel.tooltip");

        cameraMode.SetOptions(new List<DropdownData>
            {
                new DropdownData("orthographic", SS.Get("cameraMode.orthographic")),
                new DropdownData("perspective", SS.Get("cameraMode.perspective")),
            });
        var currentCameraMode = GlobalSave.instance.GetGenericSetting<string>("cameraMode", defaultValue: "perspective");
        cameraMode.SetCurrentDropdownData(new DropdownData(currentGeneralDetailLevel, SS.Get("cameraMode." + currentCameraMode)));

        AddOnOffSetting("multiThreadedRendering", this, defaultOff: true);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Adds a label and a two-entry dropdown whose choice goes to OptionsTab.OnSelectOnOffSetting
    /// with the id and the optional callback. The first entry always shows the
    /// "interfaceDefault.-1" label and the second "interfaceDefault.0"; defaultOff only changes the
    /// stored values, 0 and 1 instead of -1 and 0.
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
            dropdownData.Add(new DropdownData(1, SS.Get("interfaceDefault." + 0)));
        }
        else
        {
            dropdownData.Add(new DropdownData(-1, SS.Get("interfaceDefault.-1")));
            dropdownData.Add(new DropdownData(0, SS.Get("interfaceDefault." + 0)));
        }
        dropdown.SetOptions(dropdownData);
        var currentSetting = GlobalSave.instance.GetGenericSetting<int>(id);
        if (SS.Exists(id + ".tooltip"))
        {
            dropdown.SetTooltipMainMenu(id + ".tooltip");
        }
        // The label key is found by shifting the saved value back into the -1..0 range; for
        // example with defaultOff a saved 1 becomes 1 - 1 = 0 and shows "interfaceDefault.0",
        // while without it a saved -1 stays -1.
        dropdown.SetCurrentDropdownData(new DropdownData(currentSetting, SS.Get("interfaceDefault." + (currentSetting + (defaultOff ? -1 : 0)))));
    }

    internal static void Init()
    {
        // Only the disabled level is applied here; any other saved level leaves
        // QualitySettings.shadows as it is.
        if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel)
        {
            QualitySettings.shadows = ShadowQuality.Disable;
        }

        UpdateGeneralDetailLevel();
        UpdateAntiAliasing();
    }

    private static void UpdateGeneralDetailLevel()
    {
        // Each detail step doubles the value: level -1 gives 2^0 / 2 = 0.5, level 0 gives 1 and
        // level 1 gives 2.
        generalDetailLevelFloat = Mathf.Pow(2, GlobalSave.instance.generalDetailLevel + 1) / 2;
        Debug.Log("generalDetailLevel = " + GlobalSave.instance.generalDetailLevel);
        Debug.Log("generalDetailLevelFloat = " + generalDetailLevelFloat);
    }

    private static void UpdateAntiAliasing()
    {
        // The setting is built with defaultOff false, so 0 is the second entry and turns
        // anti-aliasing on, while -1 turns it off.
        Backbone.instance.worldCamera.antialiasing.enabled = GlobalSave.instance.antialiasing == 0;
    }

    private void OnSelectShadowQuality(DropdownData obj)
    {
        // Acts only when the level changes, so reselecting the same entry leaves shadows and
        // objects untouched.
        if (GlobalSave.instance.GetGenericSetting<int>("shadowDetailLevel") != obj.number)
        {
            GlobalSave.instance.SetGenericSetting<int>("shadowDetailLevel", obj.number);
            if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel)
            {
                QualitySettings.shadows = ShadowQuality.Disable;
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.All;

                // Objects are refreshed only while a game scene and a model exist; on the menu,
                // saving and QualitySettings are enough.
                if (Backbone.instance.gameScene != null && ModelThread.model != null)
                {
                    ModelThread.Do(() =>
                    {
                        // The object list is copied into a new set on the model thread, and the
                        // render thread then walks that copy rather than the model's own
                        // collection.
                        var objs = new HashSet<ObjectData>(ModelThread.model.objects);
                        RenderThread.Do(() =>
                        {
                            foreach (var data in objs)
                            {
                                data.Do(Events.ShadowSettingUpdate);
                            }
                        });
                    });

                    Backbone.instance.gameScene.voCollectionManager.ShadowSettingUpdated();
                }
            }
        }
    }

    private void OnSelectDetailLevel(DropdownData obj)
    {
        // Saves first, because UpdateGeneralDetailLevel reads the level back from GlobalSave.
        GlobalSave.instance.SetGenericSetting<int>("generalDetailLevel", obj.number);
        UpdateGeneralDetailLevel();
    }

    private void OnSelectCameraMode(DropdownData obj)
    {
        // The world camera reads the saved mode when it updates, so the save must come first.
        GlobalSave.instance.SetGenericSetting<string>("cameraMode", obj.id);
        Backbone.instance.worldCamera.UpdateCameraMode();
    }
}
