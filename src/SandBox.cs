/*
 * Builds and drives the sandbox setup menu: a row of difficulty toggles, a row of scenario
 * presets, and a column of ScenarioSetupRow rows, each a one-of-many toggle row over an integer
 * range. Picking a row button writes its value into the current ScenarioSetup by field name. If a
 * named preset was showing, a copy labelled "custom" is made first, selected and saved, so the
 * stored presets are never edited. DLC rows write nothing into the setup; they only change how
 * many start-rank buttons are shown. Starting a game builds a Model from the current setup,
 * difficulty, a seed derived from the seed field and the DLC rows, then loads it after a short
 * button animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Holds one difficulty level as four integer modifiers; the static presets in SandBox use -1 for
/// easy up to 2 for brutal in every field.
/// </summary>
public class DifficultyPreset
{
    public DifficultyPreset()
    {
    }

    public string id;
    public int costs;
    public int animalFragility;
    public int guestDifficulty;
    public int breakdowns;
    /// <summary>
    /// Matches the preset scale: Easy is -1, Regular 0, Challenging 1 and Hard 2.
    /// </summary>
    public enum CostLevel { Easy = -1, Regular, Challenging, Hard }
}



/// <summary>
/// Holds one sandbox scenario as plain int fields; SetSetting and GetSetting reach these fields by
/// name, so a settings row id must equal a public field name here.
/// </summary>
public class ScenarioSetup
{
    public string id;
    public int startRank;
    public int fishAvailability;
    public int equipmentAvailability;
    public int sideObjectives;
    public int trades;
    public int merchants;
    public int unlimitedMoney;
    public int careRequirements;
    public int equipmentBreakdowns;

    public enum FishAvailability { AvailableNextRank = 1, AlwaysAvailable }
    public ScenarioSetup() { }
    /// <summary>
    /// The copy always gets the id "custom", whatever the source id was, so any copy counts as the
    /// custom setup from then on.
    /// </summary>
    public ScenarioSetup(ScenarioSetup presetToCopy)
    {
        id = "custom";
        startRank = presetToCopy.startRank;
        fishAvailability = presetToCopy.fishAvailability;
        equipmentAvailability = presetToCopy.equipmentAvailability;
        sideObjectives = presetToCopy.sideObjectives;
        trades = presetToCopy.trades;
        merchants = presetToCopy.merchants;
        unlimitedMoney = presetToCopy.unlimitedMoney;
        careRequirements = presetToCopy.careRequirements;
        equipmentBreakdowns = presetToCopy.equipmentBreakdowns;
    }

    /// <summary>
    /// Clone goes through the copy constructor, so its result always has id "custom".
    /// </summary>
    internal ScenarioSetup Clone()
    {
        return new ScenarioSetup(this);
    }

    /// <summary>
    /// Looks up the public field whose name equals settingId by reflection; if no field has that
    /// name, GetField returns null and the call throws, and the field must be an int for the cast
    /// in GetSetting to work.
    /// </summary>
    internal void SetSetting(string settingId, int v)
    {
        GetType().GetField(settingId).SetValue(this, v);
    }

    internal int GetSetting(string settingId)
    {
        return (int)GetType().GetField(settingId).GetValue(this);
    }
}

/// <summary>
/// One labelled row of toggle buttons, one button per integer from min to max, where the id of each
/// button holds its integer as text.
/// </summary>
public class ScenarioSetupRow : Layout
{
    private ToggleGroup toggle;
    private ObjectPoolContainer buttonPool;
    private TextWrapperPanel label;
    private List<FlatTextToggleButton> buttons;
    private SandBox sandBox;
    private string settingId;
    /// <summary>
    /// Set while a button is switched on from code, so that the toggle callback does not send that
    /// value back as a user change.
    /// </summary>
    private bool dontSendSetting;
    private bool isDLCToggle;
    private int value;

    public override void CreateUI()
    {
        base.CreateUI();
        buttons = new List<FlatTextToggleButton>();
        toggle = gameObject.AddComponent<ToggleGroup>();
        Add(out buttonPool).SetCreateMethod(CreateButton).Finish();
        Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().Anchor(AnchorPresets.HorStretchTop).Pivot(PivotPresets.MiddleLeft).Y(50).DisableContentSizeFitter().Height(50)
            .OpenStyle(StyleSheet.DifficultyTitle)
                .Add(out label).Alignment(TextAlignmentOptions.Midline).Margin(8, 8, 0, 0).Width(175).Finish()
            .CloseStyle();

        // With switch-off disabled, the toggle group always keeps one button of the row selected
        // once any is on.
        toggle.allowSwitchOff = false;
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Reuses pooled buttons, so it can be called again to rebuild the row. For example, "trades"
    /// with -1 to 1 gives three buttons with ids "-1", "0" and "1". Labels come from the key
    /// id.value, or from defaultDifficultySetting.value when that key does not exist; when numbers
    /// is true the plain integer is shown instead.
    /// </summary>
    public ScenarioSetupRow SetScenarioSetting(SandBox sandBox, string id, int min, int max, bool numbers = false, float customWidth = 0, bool dlcToggle = false)
    {
        this.sandBox = sandBox;
        isDLCToggle = dlcToggle;
        buttonPool.ReturnAllToPool();
        buttons.Clear();
        settingId = id;
        label.Text(SS.Get(id));
        for(int i = min; i <= max; i++)
        {
            FlatTextToggleButton button = buttonPool.GetInstance<FlatTextToggleButton>();
            button.rectTransform.SetParent(rectTransform);
            if (customWidth != 0)
            {
                button.Width(customWidth);
            }
            string buttonText;
            if (numbers)
            {
                buttonText = i.ToString();
            }
            else
            {
                var key = id + "." + i;
                if(!SS.Exists(key))
                {
                    key = "defaultDifficultySetting." + i;
                }
                buttonText = SS.Get(key);
            }
            button.Text(buttonText);
            button.id = i.ToString();
            buttons.Add(button);
        }
        return this;
    }

    /// <summary>
    /// min and max are positions in the button list, not setting values; buttons outside that range
    /// are hidden, not removed.
    /// </summary>
    public ScenarioSetupRow ShowToggles(int min, int max)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if(i < min || i > max)
            {
                buttons[i].gameObject.SetActive(false);
            } else
            {
                buttons[i].gameObject.SetActive(true);
            }
        }
        return this;
    }

    /// <summary>
    /// Pool factory: each new button joins this row's toggle group, and switching it on passes its
    /// parsed id to SetSetting unless dontSendSetting is set.
    /// </summary>
    private FlatTextToggleButton CreateButton()
    {
        FlatTextToggleButton createdButton;
        OpenStyle(StyleSheet.DifficultyButtons);
        Add<FlatTextToggleButton>(out createdButton).Margin(5, 5, 5, 5).SetToggleGroup(toggle).
            SetOnPointerEnter(() => HoverOverButton(createdButton)).
            SetOnPointerExit(() => HoverOutButton(createdButton)).Width(155).Finish();
        createdButton.OnValueChanged((bool v) =>
        {
            if (v && !dontSendSetting)
            {
                SetSetting(int.Parse(createdButton.id));
            }
        });
        CloseStyle();
        createdButton.rectTransform.SetParent(rectTransform);
        return createdButton;
    }



    private void HoverOverButton(FlatTextToggleButton createdButton)
    {
        // The tooltip key is the setting id, the button value and ".tooltip", such as
        // "trades.-1.tooltip"; if the key does not exist, nothing is shown.
        var key = settingId + "." + createdButton.id + ".tooltip";
        if (SS.Exists(key))
        {
            SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(key), createdButton);
        }
    }

    private void HoverOutButton(FlatTextToggleButton createdButton)
    {
        SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.HideTooltip(createdButton);
    }

    /// <summary>
    /// Keeps the raw value first, because UpdateStartRank reads it back through GetRawValue from
    /// DLC rows.
    /// </summary>
    private void SetSetting(int v)
    {
        value = v;
        if (isDLCToggle)
        {
            sandBox.UpdateStartRank(false);
        } else
        {
            sandBox.SetSetting(settingId, v);
        }
    }

    /// <summary>
    /// Selects the visible button whose value matches the setup. DLC rows ignore the setup and
    /// always look for 0. While scanning, it records the list positions of the lowest and highest
    /// visible buttons; position counts every button, hidden or not.
    /// </summary>
    internal void UpdateValue(ScenarioSetup setup)
    {
        var value = 0;
        if (!isDLCToggle)
        {
            value = setup.GetSetting(settingId);
        }
        this.value = value;
        
        var lowestSetting = int.MaxValue;
        var highestSetting = int.MinValue;
        var number = 0;
        foreach(FlatTextToggleButton button in buttons)
        {
            if (button.gameObject.activeSelf)
            {
                var buttonValue = int.Parse(button.id);
                if (buttonValue == value)
                {
                    // The guard makes sure that showing the stored value does not count as a user
                    // edit, which would switch the menu to the custom preset.
                    dontSendSetting = true;
                    button.isOn = true;
                    dontSendSetting = false;
                    return;
                }
                lowestSetting = Mathf.Min(lowestSetting, number);
                highestSetting = Mathf.Max(highestSetting, number);
            }
            number++;
        }
        // No visible button matched, so the value is clamped to the nearest edge. For example, a
        // start rank of 5 with buttons 1 to 3 visible selects button 3. Unlike the exact match
        // above, these assignments are not wrapped in dontSendSetting.
        if (!isDLCToggle)
        {
            if (value < int.Parse(buttons[lowestSetting].id))
            {
                buttons[lowestSetting].isOn = true;
            }

            if (value > int.Parse(buttons[highestSetting].id))
            {
                buttons[highestSetting].isOn = true;
            }
        }
    }

    /// <summary>
    /// For a DLC row this is 0 until one of its buttons is picked, and UpdateValue sets it back to
    /// 0.
    /// </summary>
    public int GetRawValue()
    {
        return value;
    }
}

/// <summary>
/// The sandbox menu panel; see the opening comment for how its rows, presets and start button
/// connect.
/// </summary>
public class SandBox : BackgroundImage
{
    /// <summary>
    /// Shared difficulty presets; SetDifficulty stores the chosen preset itself, not a copy.
    /// </summary>
    public static DifficultyPreset easy = new DifficultyPreset { id = "easy", costs = -1, animalFragility = -1, guestDifficulty = -1, breakdowns = -1 };
    public static DifficultyPreset normal = new DifficultyPreset { id = "normal", costs = 0, animalFragility = 0, guestDifficulty = 0, breakdowns = 0 };
    public static DifficultyPreset hard = new DifficultyPreset { id = "hard", costs = 1, animalFragility = 1, guestDifficulty = 1, breakdowns = 1 };
    public static DifficultyPreset brutal = new DifficultyPreset { id = "brutal", costs = 2, animalFragility = 2, guestDifficulty = 2, breakdowns = 2 };
    public static Dictionary<string, DifficultyPreset> DifficultyById = new Dictionary<string, DifficultyPreset>() { { easy.id, easy }, { normal.id, normal }, { hard.id, hard }, { brutal.id, brutal } };

    private ObjectPoolContainer presetPool;
    /// <summary>
    /// Preset setups from the game parameters, keyed by id; "standard" must be among them, because
    /// it is the fallback for both the custom setup and the last used preset.
    /// </summary>
    private Dictionary<string, ScenarioSetup> presetById = new Dictionary<string, ScenarioSetup>();
    /// <summary>
    /// Holds one button per loaded preset plus "custom", keyed by preset id, so the saved last
    /// preset can be switched on by id.
    /// </summary>
    private Dictionary<string, PresetButton> presetButtonById = new Dictionary<string, PresetButton>();
    private ToggleGroup presetToggle;
    private ToggleGroup difficultyToggle;
    private Layout presetLayout;
    private PresetButton customPreset;
    private Layout settingsLayout;
    private ScenarioSetupRow startRankRow;
    /// <summary>
    /// Every settings row, in display order; UpdateSettings refreshes them in this order.
    /// </summary>
    List<ScenarioSetupRow> settingList;

    /// <summary>
    /// Maps a DLC tag to its toggle row; only installed DLCs get an entry, and this same dictionary
    /// is handed to the model when a game starts.
    /// </summary>
    private Dictionary<string, ScenarioSetupRow> dlcToggles = new Dictionary<string, ScenarioSetupRow>();


    public override void CreateUI()
    {
        base.CreateUI();
        // The preset pool must exist before CreateScenarioSetupUI, which takes preset buttons from
        // it.
        Add(out presetPool).SetCreateMethod(CreatePreset).Finish();
        CreateDifficultyUI();
        CreateScenarioSetupUI();
    }

    /// <summary>
    /// Joins the localised difficulty text with any add-on texts found under the keys made from the
    /// pattern with the difficulty id and an index from 0 to 9. Missing indices are skipped, and no
    /// separator is put between the parts.
    /// </summary>
    internal static string GetDifficultyTooltip(string difficultyId)
    {
        StringBuilder stringBuilder = new StringBuilder(SS.Get(difficultyId));
        for (int i = 0; i < 10; i++)
        {
            var id = Utility.Insert("{0}AddOn{1}", difficultyId, i);
            if (SS.Exists(id))
            {
                stringBuilder.Append(SS.Get(id));
            }
        }

        return stringBuilder.ToString();
    }

    private void CreateScenarioSetupUI()
    {
        Add<Layout>(out presetLayout)
            .Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(AnchorPresets.HorStretchTop)
            .Pivot(PivotPresets.TopCenter)
            .Y(-80)
            .DisableContentSizeFitter()
            .Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
                .Add<TextWrapperPanel>()
                    .Text(SS.Get("sandboxPresets"))
                    .Margin(5, 5, 5, 5)
                    .Alignment(TextAlignmentOptions.Midline)
                    .Width(175)
                .Finish()
            .CloseStyle()
            .Finish();

        // Keeps exactly one preset button selected at a time.
        presetToggle = presetLayout.gameObject.AddComponent<ToggleGroup>();
        presetToggle.allowSwitchOff = false;

        settingList = new List<ScenarioSetupRow>();
        Add<Layout>(out settingsLayout)
            .Vertical()
            .ScaledSpacing(8)
            .ChildAlignment(TextAnchor.UpperCenter)
            .DisableChildForceExpandWidth()
            .Anchor(AnchorPresets.HorStretchTop)
            .Pivot(PivotPresets.TopCenter)
            .Y(-132)
            .DisableContentSizeFitter()
            .Finish();
        // The start-rank row is only added here; UpdateStartRank(true) fills it in later, after
        // the DLC rows exist, because its button count depends on them.
        settingList.Add(settingsLayout.Add(out startRankRow));
        if (ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy))
        {
            var toggle = settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "includeFreshwater", -1, 0, false, 0, true);
            dlcToggles[ModInfo.DLCTagFreshwaterFrenzy] = toggle;
            settingList.Add(toggle);
        }
        if (ModInfo.IsDLCInstalled(ModInfo.DLCTagArchitectsCollection))
        {
            var toggle = settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "includeAC", -1, 0, false, 0, true);
            dlcToggles[ModInfo.DLCTagArchitectsCollection] = toggle;
            settingList.Add(toggle);
        }
        if (ModInfo.IsDLCInstalled(ModInfo.DLCTagDeepFreeze))
        {
            var toggle = settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "includeDF", -1, 0, false, 0, true);
            dlcToggles[ModInfo.DLCTagDeepFreeze] = toggle;
            settingList.Add(toggle);
        }
        // Each range gives one button per integer, such as four buttons for -1 to 2; which values
        // are visible can later be limited only for the start-rank row.
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "fishAvailability", -1, 2));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "equipmentAvailability", 0, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "sideObjectives", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "trades", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "merchants", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "unlimitedMoney", 0, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "careRequirements", -1, 0));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "equipmentBreakdowns", -1, 0));
        // Builds the start-rank buttons from 1 to the maximum rank the DLC rows allow, each
        // showing its number and 68 units wide.
        UpdateStartRank(true);

        foreach(ScenarioSetupRow row in settingList)
        {
            row.Finish();
        }

        OpenStyle(StyleSheet.SandboxButton);
        settingsLayout.Add<Spacer>().Height(18).Finish();
        settingsLayout.Add(out startGameButton).Text(SS.Get("startGame")).OnClick(ClickStartGame).Width(200).Height(62).Pivot(PivotPresets.TopCenter).Finish();
        CloseStyle();

        settingsLayout.Add<Layout>().Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().DisableContentSizeFitter().Height(55).OpenStyle(StyleSheet.DifficultyTitle)
            .Add<TextWrapperPanel>().Text(SS.Get("seedTitle")).Alignment(TextAlignmentOptions.Midline).Margin(5, 5, 5, 5).Width(175).Finish()
            .CloseStyle().OpenStyle(StyleSheet.DifficultyButtons)
                .Add<HoverBackgroundImage>().TooltipMainMenu("seed.tooltip").Width(175).Height(55)
                .Add(out seedText).SetValidation(TMP_InputField.CharacterValidation.Alphanumeric).SetCharLimit(15).Margin(5, 5, 5, 5).Alignment(TextAlignmentOptions.Midline).Anchor(AnchorPresets.StretchAll).Pivot(PivotPresets.TopCenter)
            .Finish().Finish().CloseStyle().Finish();
        // Fills the seed field with a random number from 0 to 99,999,999, which fits the
        // 15-character limit.
        RandomiseSeed();

        // Named presets are pooled buttons parented under the preset row; each is registered by id
        // in both dictionaries.
        foreach (var preset in Parameters.values.sandboxPresets)
        {
            presetById[preset.id] = preset;
            PresetButton presetButton = presetPool.GetInstance<PresetButton>();
            presetButton.rectTransform.SetParent(presetLayout.rectTransform);
            presetButton.SetPreset(this, preset).Text(SS.Get(preset.id));
            presetButtonById[preset.id] = presetButton;
        }

        // The custom setup is loaded from the global save, or else made from a clone of
        // "standard", which gives it the id "custom".
        var customSetup = GlobalSave.instance.GetGenericSetting<ScenarioSetup>("sandboxCustomSetup", presetById["standard"].Clone());
        OpenStyle(StyleSheet.DifficultyButtons);
        presetLayout.Add(out customPreset).SetPreset(this, customSetup).Text(SS.Get("custom")).SetToggleGroup(presetToggle).Width(155).Finish();
        CloseStyle();
        presetButtonById["custom"] = customPreset;
        var lastUsedPreset = GlobalSave.instance.GetGenericSetting<string>("sandboxLastPreset", "standard");
        // Only the custom branch refreshes the rows directly; for a named preset only currentSetup
        // is assigned here. The saved id must be "custom" or a loaded preset id, or the dictionary
        // lookups throw.
        if (lastUsedPreset == "custom")
        {
            currentSetup = customSetup;
            UpdateSettings();
        } else
        {
            currentSetup = presetById[lastUsedPreset];
        }
        presetButtonById[lastUsedPreset].isOn = true;

        // Set last, so OnEnable re-reads the saved difficulty only after the whole menu exists.
        initialised = true;
    }

    /// <summary>
    /// Collects the DLC tags whose row has a raw value of 0 into a pooled set and asks the game
    /// parameters for the highest start rank allowed without them. The first call builds the
    /// numbered buttons; later calls keep those buttons and only change how many are visible.
    /// </summary>
    public void UpdateStartRank(bool firstTime)
    {
        var disabledDLCTags = HashSetPool<string>.GetHashSet();
        foreach(KeyValuePair<string, ScenarioSetupRow> dlcTag in dlcToggles)
        {
            if (dlcTag.Value.GetRawValue() == 0)
            {
                disabledDLCTags.Add(dlcTag.Key);
            }
        }
        if (firstTime)
        {
            startRankRow.SetScenarioSetting(this, "startRank", 1, GameParameters.GetMaxRankBasedOnDLCs(disabledDLCTags), true, 68);
        } else
        {
            // Positions 0 to max-1 hold the values 1 to max, since the row was built from 1; with
            // a maximum of 4, positions 0 to 3 show ranks 1 to 4. UpdateValue then re-selects the
            // current rank or clamps it to the new edge.
            startRankRow.ShowToggles(0, GameParameters.GetMaxRankBasedOnDLCs(disabledDLCTags) - 1);
            startRankRow.UpdateValue(currentSetup);
        }
        // The set is returned to its pool here, so it must not be kept past this call.
        disabledDLCTags.ReturnToHashSetPool();
    }

    /// <summary>
    /// When a model already exists, a new game first asks for confirmation; cancel does nothing,
    /// and only the confirm button calls ActuallyStartGame.
    /// </summary>
    private void ClickStartGame()
    {
        if (ModelThread.model != null)
        {
            // The three styles opened here are closed by the three CloseStyle calls after the
            // dialog is built.
            OpenStyle(StyleSheet.Global);
            OpenStyle(StyleSheet.MainMenu);
            OpenStyle(StyleSheet.ConfirmationDialog);
            SingletonPrefab<Backbone>.instance.mainMenu.Add(out ConfirmationDialog confirmationDialog)
                .Title(SS.Get("newGame"))
                .Text(SS.Get("newGameConfirmation"))
                .FlatTextButton(SS.Get("cancel"), null, false)
                .FlatTextButton(SS.Get("newGameConfirmationButton"), () => ActuallyStartGame(), true)
                .Finish();
            CloseStyle();
            CloseStyle();
            CloseStyle();
            UITransitions.FadeIn(confirmationDialog.gameObject);

            return;
        }
        ActuallyStartGame();
    }

    /// <summary>
    /// The model is built before the animation, so the settings at the moment of the click are the
    /// ones used. The button stays disabled through a squash-and-bounce of 0.4, 0.1 and 0.07
    /// seconds plus a 0.2 second delay, about 0.77 seconds in all, which keeps a second click from
    /// starting another game.
    /// </summary>
    private void ActuallyStartGame()
    {
        SingletonPrefab<Backbone>.instance.PlaySound("click_level_item");
        startGameButton.interactable = false;
        var newGameModel = CreateGameWithCurrentSettings();
        Go.to(startGameButton.rectTransform, 0.4f, new GoTweenConfig().scale(Vector3.one * 0.95f).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(delegate (AbstractGoTween t)
        {
            Go.to(startGameButton.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.02f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(delegate (AbstractGoTween t2)
            {
                Go.to(startGameButton.rectTransform, 0.07f, new GoTweenConfig().scale(Vector3.one * 1f).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(delegate (AbstractGoTween t3)
                {
                    StartCoroutine(Utility.DoWithDelay(0.2f, () => { 
                        startGameButton.interactable = true;
                        SingletonPrefab<Backbone>.instance.Load(newGameModel);
                    }));
                });
            });
        });
    }

    /// <summary>
    /// Builds four difficulty buttons in one toggle group with switch-off disabled. Each acts only
    /// when it turns on, passing its shared preset to SetDifficulty, and shows its tooltip on
    /// hover. The saved choice is applied last, once all four buttons exist.
    /// </summary>
    private void CreateDifficultyUI()
    {
        Add(out Layout layout);
        difficultyToggle = layout.gameObject.AddComponent<ToggleGroup>();
        difficultyToggle.allowSwitchOff = false;
        layout
            .Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(AnchorPresets.HorStretchTop)
            .Pivot(PivotPresets.MiddleCenter)
            .Y(-55)
            .DisableContentSizeFitter()
            .Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
                .Add<TextWrapperPanel>()
                    .Margin(5, 5, 5, 5)
                    .Text(SS.Get("difficultyTitle"))
                    .Alignment(TextAlignmentOptions.Midline)
                    .Width(175)
            .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.DifficultyButtons)
                .Add(out easyDifficulty).Text(SS.Get("difficultyEasy")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle)
            .OnValueChanged((bool b) =>
            {
                if (b)
                {
                    SetDifficulty(easy);
                }
            })
            .SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("easyDifficulty"), easyDifficulty))
            .SetOnPointerExit(() => HideTooltip(easyDifficulty))
            .Width(155)
            .Finish()
            .Add(out normalDifficulty).Text(SS.Get("difficultyNormal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle)
            .OnValueChanged((bool b) =>
            {
                if (b)
                {
                    SetDifficulty(normal);
                }
            })
            .SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("normalDifficulty"), normalDifficulty))
            .SetOnPointerExit(() => HideTooltip(normalDifficulty))
            .Width(155)
            .Finish()
            .Add(out hardDifficulty).Text(SS.Get("difficultyHard")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle)
            .OnValueChanged((bool b) =>
            {
                if (b)
                {
                    SetDifficulty(hard);
                }
            })
            .SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("hardDifficulty"), hardDifficulty))
            .SetOnPointerExit(() => HideTooltip(hardDifficulty))
            .Width(155)
            .Finish()
            .Add(out brutalDifficulty).Text(SS.Get("difficultyBrutal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle)
            .OnValueChanged((bool b) =>
            {
                if (b)
                {
                    SetDifficulty(brutal);
                }
            })
            .SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("brutalDifficulty"), brutalDifficulty))
            .SetOnPointerExit(() => HideTooltip(brutalDifficulty))
            .Width(155)
            .Finish().CloseStyle().Finish();


        SetDifficultyBasedOnSavedValue();
    }

    public static void ShowTooltip(string v, object reference)
    {
        SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.SetTooltipNow(v, reference);
    }

    public static void HideTooltip(object reference)
    {
        SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.HideTooltip(reference);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Pool factory for preset buttons: each joins the preset toggle group, so selecting one clears
    /// the others.
    /// </summary>
    PresetButton CreatePreset()
    {
        OpenStyle(StyleSheet.DifficultyButtons);
        presetLayout.Add(out PresetButton presetButton).SetToggleGroup(presetToggle).Width(140).Finish();
        CloseStyle();
        presetButton.rectTransform.SetParent(presetLayout.rectTransform);
        return presetButton;
    }

    /// <summary>
    /// Saves the chosen preset id. Choosing custom clones the current setup, so later edits never
    /// change a named preset, and saves that clone; the rows are left as they are, since they
    /// already show those values. A named preset is used as the shared object itself, which is why
    /// SandBox.SetSetting clones before any edit.
    /// </summary>
    public void SetPreset(ScenarioSetup preset)
    {
        GlobalSave.instance.SetGenericSetting<string>("sandboxLastPreset", preset.id);
        if (preset.id == "custom")
        {
            currentSetup = currentSetup.Clone();
            GlobalSave.instance.SetGenericSetting<ScenarioSetup>("sandboxCustomSetup", currentSetup);
        }
        else
        {
            currentSetup = preset;
            UpdateSettings();
        }
    }

    private void UpdateSettings()
    {
        foreach(ScenarioSetupRow row in settingList)
        {
            row.UpdateValue(currentSetup);
        }
    }

    /// <summary>
    /// An edit while a named preset is active restarts from a fresh clone of the stored preset, not
    /// from currentSetup. Edits to a setup that is already custom change it in place. The custom
    /// button is then switched on and the custom setup is saved after every change.
    /// </summary>
    internal void SetSetting(string settingId, int v)
    {
        if (currentSetup.id != "custom")
        {
            currentSetup = presetById[currentSetup.id].Clone();
        }
        currentSetup.SetSetting(settingId, v);
        customPreset.isOn = true;
        GlobalSave.instance.SetGenericSetting<ScenarioSetup>("sandboxCustomSetup", currentSetup);
    }

    FlatTextToggleButton easyDifficulty;
    FlatTextToggleButton normalDifficulty;
    FlatTextToggleButton hardDifficulty;
    FlatTextToggleButton brutalDifficulty;
    FlatTextToggleButton customDifficulty;

    private DifficultyPreset currentDifficulty;
    /// <summary>
    /// Either a shared preset from presetById or a setup with id "custom"; only the custom one is
    /// ever changed.
    /// </summary>
    private ScenarioSetup currentSetup;
    private FlatTextButton startGameButton;
    private InputWrapper seedText;
    /// <summary>
    /// Stays false until CreateScenarioSetupUI has finished building the menu.
    /// </summary>
    private bool initialised;

    /// <summary>
    /// Clears every difficulty button, then switches on the saved one, "normal" by default. An
    /// unknown saved id leaves no button on and currentDifficulty unchanged.
    /// </summary>
    private void SetDifficultyBasedOnSavedValue()
    {
        difficultyToggle.SetAllTogglesOff(true);
        var difficulty = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");
        if (difficulty == "easy")
        {
            easyDifficulty.isOn = true;
        } else if (difficulty == "normal")
        {
            normalDifficulty.isOn = true;
        }
        else if (difficulty == "hard")
        {
            hardDifficulty.isOn = true;
        }
        else if (difficulty == "brutal")
        {
            brutalDifficulty.isOn = true;
        }
    }

    /// <summary>
    /// Stores the preset and saves its id under the shared campaign difficulty key, so the saved
    /// choice applies across menus.
    /// </summary>
    private void SetDifficulty(DifficultyPreset difficulty)
    {
        currentDifficulty = difficulty;
        GlobalSave.instance.SetGenericSetting<string>("currentCampaignDifficulty", difficulty.id);
        if (difficulty.id == "custom")
        {
            GlobalSave.instance.SetGenericSetting<DifficultyPreset>("sandboxCustomDifficulty", difficulty);
        }
    }

    /// <summary>
    /// On later enables the saved difficulty is re-applied one frame later; the first enable,
    /// before the menu is built, is skipped by the flag.
    /// </summary>
    new public void OnEnable()
    {
        base.OnEnable();
        if (initialised)
        {
            StartCoroutine(Utility.DoInOneFrame(() =>
            {
                SetDifficultyBasedOnSavedValue();
            }));
        }
    }
    private Model CreateGameWithCurrentSettings()
    {
        var model = Model.CreateSandBoxWithSettingsAndDifficulty(currentSetup, currentDifficulty, ConvertToASeed(seedText.GetText()), dlcToggles);
        return model;
    }
	

    /// <summary>
    /// Adds up the character codes, so "123" gives 49 + 50 + 51 = 150, "ab" and "ba" give the same
    /// seed, and an empty field gives 0. With at most 15 alphanumeric characters the sum stays far
    /// below the int limit.
    /// </summary>
    private int ConvertToASeed(string v)
    {
        int i = 0;
        foreach (char c in v)
        {
            i += c;
        }
        return i;
    }

    private void RandomiseSeed()
    {
        seedText.Text(Random.Range(0, 100000000).ToString());
    }
}
