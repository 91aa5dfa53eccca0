/*
 * Toggle button that applies one sandbox ScenarioSetup when switched on, with a hover tooltip.
 * SetPreset must supply the sandbox and the preset before the button is toggled or hovered,
 * because both handlers read them. The tooltip appears only if a localized "<id>.tooltip" string
 * exists. Its tooltip is shown and hidden through the main menu's tooltip.
 */
using UnityEngine;using UnityEngine.UI;using TweenConfig = GoTweenConfig;using System.Collections;

public class PresetButton : FlatTextToggleButton
{
    private ScenarioSetup preset;
    private SandBox sandbox;

    public override void CreateUI()
    {
        base.CreateUI();
        OnValueChanged(OnValueChanged);
        SetOnPointerEnter(ShowTooltip);
        SetOnPointerExit(HideTooltip);
    }

    public override void Style()
    {
        base.Style();
    }

    void OnValueChanged(bool b)
    {
        // Only the switch to on applies the preset. Switching off does nothing.
        if(b)
            sandbox.SetPreset(preset);
    }

    internal PresetButton SetPreset(SandBox sandbox ,ScenarioSetup preset)
    {
        this.sandbox = sandbox;
        this.preset = preset;
        return this;
    }

    private void ShowTooltip()
    {
        if( SS.Exists(preset.id + ".tooltip"))
            SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(preset.id + ".tooltip"), this);
    }

    private void HideTooltip()
    {
        SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.HideTooltip(this);
    }
}
