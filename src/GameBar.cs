/*
 * Builds the bottom HUD strip and the research bars inside it. GameBar lays out the message
 * button, a resource panel holding money and the ecology, science and prestige bars, a context
 * text area, date and time controls, and fast forward, ledger, staff and menu buttons. Its
 * handlers open windows through Backbone.instance.gameUI or queue speed changes on ModelThread.
 * ResearchBar needs SetPointType and SetWindow before use; Init and the setters then show or hide
 * its model, progress and income from the player's research state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GameBar : Layout
{
    /// <summary>
    /// Each Add is closed by a Finish and each OpenStyle by a CloseStyle. An element takes the
    /// styles that are open when it is added, so moving either call changes the parent or style of
    /// every element after it.
    /// </summary>
    public override void CreateUI()
    {
        OpenStyle(StyleSheet.GameBar);
        base.CreateUI();
        // The resource panel's width is the sum of its children: 18 for the divider, 131 for money
        // and 157 for each of three bar spacers, so 18 + 131 + 3 × 157 = 620. Each bar sits inside
        // its own Spacer, which is why every bar block ends with two Finish calls.
        Horizontal().Height(84)
            .Anchor(UIAnchor.StretchBottom).Pivot(UIAnchor.BottomLeft)
            .OpenStyle(StyleSheet.GameBarButtons)
            .OpenStyle(StyleSheet.MessageButton)
                .Add(out messageButton)
                .Image("message", 0.5f)
                .OnClick(OnMessageWindowClick)
                .Tooltip("messageWindowTooltip")
                .Width(83)
            .Finish()
            .CloseStyle()
            .CloseStyle()
            .OpenStyle(StyleSheet.ResourcesBackground)
                .Add<LayoutPanel>()
                .Horizontal()
                .ChildAlignment(TextAnchor.MiddleLeft)
                .DisableChildForceExpandWidth()
                .DisableChildForceExpandHeight()
                .Width(620)
                .OpenStyle(StyleSheet.ResourceDivider)
                    .Add<Spacer>()
                    .Width(18)
                .Finish()
                .OpenStyle(StyleSheet.MoneyButton)
                    .Add(out money)
                    .OnClick(OnCashflowWindowClick)
                    .Height(84)
                    .Width(131)
                .Finish()
                .CloseStyle()
                .Add<Spacer>()
                    .Height(84).Width(157)
                    .Add(out ecologyBar)
                    .SetPointType(PointType.Ecology)
                    .Anchor(UIAnchor.Stretch)
                .Finish()
                .Finish()
                .Add<Spacer>()
                    .Height(84).Width(157)
                    .Add(out scienceBar)
                    .SetPointType(PointType.Science)
                    .Anchor(UIAnchor.Stretch)
                .Finish()
                .Finish()
                .Add<Spacer>()
                    .Height(84).Width(157)
                    .Add(out prestigeBar)
                    .Anchor(UIAnchor.Stretch)
                .Finish()
                .Finish()
            .CloseStyle()
            .Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.ContextPanel)
            .Add<Panel>()
                .FlexibleWidth()
                .Add(out context)
                .Alignment(TextAlignmentOptions.MidlineLeft)
                .Anchor(UIAnchor.Stretch)
                .Offset(20, 0, 0, 0)
            .Finish()
            .Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.DateAndTimeControls)
            .Add(out dateAndTimeControls)
            .Width(236)
        .Finish()
        .CloseStyle()
        .Add<Spacer>().FixedWidth(1).Finish()
        .OpenStyle(StyleSheet.GameBarButtons)
            .Add(out fastForwardButton)
            .Image("fast_forward", 0.5f)
            .OnValueChanged(FastForward).Tooltip("fastForwardTooltip").SoundId("fast_forward")
            .Width(83)
        .Finish()
        .Add<Spacer>().FixedWidth(1).Finish()
        .Add<FlatImageButton>()
            .Image("animal_window", 0.5f).OnClick(OnLedgerWindowClick).Tooltip("ledgerWindowTooltip")
            .Width(83)
        .Finish()
        .Add<Spacer>().FixedWidth(1).Finish()
        .Add<FlatImageButton>()
            .Image("staff", 0.5f).OnClick(OnStaffWindowClick).Tooltip("staffWindowTooltip")
            .Width(83)
        .Finish()
        .Add<Spacer>().FixedWidth(1).Finish()
        .Add(out menuButton)
            .Image("menu", 0.5f).OnClick(BringUpMenu)
            .Tooltip("menuButtonTooltip").SoundId("menu_button").Width(83)
        .Finish()
        .CloseStyle();

        // Runs after the chain has created money, so the balance shows before any later update.
        UpdateMoney(ModelThread.model.playerData.resources.money);

        CloseStyle();

        // Built after the bars exist. Only ecology and science are mapped; prestigeBar is a
        // PrestigeBar, not a ResearchBar, so it is reached through its own field.
        barByPoint = new Dictionary
        <
            PointType,
            ResearchBar
        >()
        {{ PointType.Ecology, ecologyBar }, { PointType.Science, scienceBar }};
        // In dev mode, a right-click on the menu button opens a debug menu that can unlock
        // everything or reload scenario data.
        if (ContextMenu.isDevModeEnabled)
        {
            menuButton.OnRightClick(() =>
            {
                ContextMenu.devContextMenu.OpenMenu
                (
                    new List<ContextMenu.Data>()
                    .And("Set Everything Unlocked", () =>
                    {
                        ModelThread.model.playerData.unlockableManager.everythingUnlocked = true;
                    })
                    .And("Reload scenario data", () =>
                    {
                        LevelEditor.ReloadScenarioData();
                    })
                );
            });
        }
    }

    /// <summary>
    /// Clicks do nothing while the newMessage popup is active in the hierarchy.
    /// </summary>
    void OnMessageWindowClick()
    {
        if (!Backbone.instance.gameUI.newMessage.gameObject.activeInHierarchy)
        {
            Backbone.instance.gameUI.messageWindow.Open();
        }
    }

    void SelectDeleteTool(bool isOn)
    {
        Backbone.instance.gameUI.buildWindow.SetToolOnOff(DeleteTool.instance, isOn);
    }
    /// <summary>
    /// The model changes are queued on ModelThread while the sound plays at once. Turning on
    /// unpauses only if the pause is not forced and the object tagged "entrance" is open; otherwise
    /// only the speed changes. Speed is 3 when on and 1 when off, and turning off never pauses.
    /// </summary>
    void FastForward(bool onOff)
    {
        ModelThread.Do(() =>
        {
            if
            (
                onOff &&
                !ModelThread.model.dateAndTimeData.IsForcedPaused() &&
                ModelThread.model.GetObjectByTag("entrance").entrance.open
            )
            {
                ModelThread.SetPaused(false);
            }

            ModelThread.SetSpeed(onOff ? 3 : 1);
        });

        Backbone.instance.PlaySound(SoundData.Create(onOff ? "fast_forward" : "return_to_normal_speed"));
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Exactly 10000000 shows the infinity text sprite. Other values use N0 in the store's culture,
    /// so 1234567 becomes "1,234,567" under an English culture.
    /// </summary>
    public void UpdateMoney(int value)
    {
        if (value == 10000000)
        {
            money.Text(SS.Get("money", Utility.TextSprite("infinity")));
        }
        else
        {
            money.Text(SS.Get("money", value.ToString("N0", Backbone.instance.store.GetCulture())));
        }
    }

    public void Context(string value)
    {
        context.Text(value);
    }

    /// <summary>
    /// Also swaps the zone tool, and only that tool, for NoTool. The ledger handler does the same,
    /// while the cashflow handler leaves the tool alone.
    /// </summary>
    void OnStaffWindowClick()
    {
        Backbone.instance.gameUI.windowManager.OpenWindow(Backbone.instance.gameUI.windowManager.staffWindow);
        if (Backbone.instance.control.currentTool == ZoneTool.instance)
        {
            Backbone.instance.control.currentTool = NoTool.instance;
        }
    }

    void OnLedgerWindowClick()
    {
        Backbone.instance.gameUI.windowManager.OpenWindow(Backbone.instance.gameUI.windowManager.ledgerWindow);
        if (Backbone.instance.control.currentTool == ZoneTool.instance)
        {
            Backbone.instance.control.currentTool = NoTool.instance;
        }
    }

    void OnCashflowWindowClick()
    {
        Backbone.instance.gameUI.windowManager.OpenWindow(Backbone.instance.gameUI.windowManager.cashflowWindow);
    }

    /// <summary>
    /// Clears the build window's selection and the current tool before autosaving, so no tool stays
    /// active when leaving for the menu.
    /// </summary>
    private void BringUpMenu()
    {
        Backbone.instance.gameUI.buildWindow.DeselectAllTools();
        Backbone.instance.control.currentTool = NoTool.instance;
        Backbone.instance.AutosaveThenGotoMenu(true);
    }

    public void SetNumberOfNewMessages(int n)
    {
        messageButton.SetNumberOfNewMessages(n);
    }

    FlatTextButton money;
    TextWrapper ecology;
    TextWrapper science;
    TextWrapper prestige;
    MessageWindowButton messageButton;
    public ResearchBar ecologyBar;
    public ResearchBar scienceBar;
    public PrestigeBar prestigeBar;
    public FlatImageToggleButton deleteToolButton;
    public FlatImageToggleButton fastForwardButton;

    public Dictionary<PointType, ResearchBar> barByPoint;
    TextWrapper context;
    public DateAndTimeControls dateAndTimeControls;

    FlatImageButton menuButton;
}

/// <summary>
/// A clickable bar for one point type. SetPointType must run before Init or SetIncome, since both
/// read the type and the income key it sets, and SetWindow must run before the first click.
/// </summary>
public class ResearchBar : BasicButton
{

    /// <summary>
    /// A point type without an entry here makes SetPointType throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<PointType, Color> ColorByType = new Dictionary<PointType, Color>
    {
        { PointType.Ecology, Utility.ColorFromHex(0xaadb47ff) },
        { PointType.Science, Utility.ColorFromHex(0x00baffff) },
        { PointType.Prestige, Utility.ColorFromHex(0xffd800ff) }
    };

    /// <summary>
    /// Anchors are fractions of the bar, with y measured from the bottom. Progress spans x 0.08 to
    /// 1 at y 0.16 to 0.22. Above it, up to y 0.84, the model fills x 0.08 to 0.4 and the income
    /// text fills x 0.4 to 1. On a 157-wide bar the model spans about 12.6 to 62.8.
    /// </summary>
    public override void CreateUI()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.CreateUI();
        Add(out progress).Anchor(new Vector2(StartModelX, StartBarY), new Vector2(1, EndBarY)).Finish();
        Add(out model).Anchor(new Vector2(StartModelX, EndBarY), new Vector2(EndModelX, EndModelY)).Finish();
        Add(out income).Alignment(TextAlignmentOptions.Midline).Anchor(new Vector2(EndModelX, EndBarY), new Vector2(1, EndModelY)).Finish();
        CloseStyle();
        OnClick(OpenResearchWindow);
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// The progress background uses the same colour at alpha 0.1.
    /// </summary>
    public ResearchBar Color(Color color)
    {
        income.Color(color);
        progress.Color(color);
        progress.ColorBackground(color.SetAlpha(0.1f));
        return this;
    }

    TextWrapper income;
    ModelWrapper model;
    ProgressBar progress;

    PointType pointType;
    string incomeString;

    const float StartModelX = 0.08f, EndModelX = 0.4f, EndTextX = 1;
    const float StartBarY = 0.16f, EndBarY = 0.22f, EndModelY = 0.84f;

    /// <summary>
    /// The key is the enum name lower-cased plus "Income", so PointType.Science gives
    /// "scienceIncome".
    /// </summary>
    public ResearchBar SetPointType(PointType pointType)
    {
        this.pointType = pointType;
        incomeString = pointType.ToString().ToLowerInvariant() + "Income";
        Color(ColorByType[pointType]);
        return this;
    }

    /// <summary>
    /// With current research, the model and progress are shown. Without it the bar is hidden,
    /// unless the player values hold a "&lt;type&gt;Earned" key such as "ecologyEarned". In that
    /// case only the model and progress are hidden, and the bar's own active state is left as it
    /// was.
    /// </summary>
    internal void Init()
    {
        ObjectSpec spec = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
        if (spec != null)
        {
            gameObject.SetActive(true);
            model.Model(spec);
            SetProgress(ModelThread.model.playerData.unlockableManager.GetCurrentProgress(pointType));
        }
        else
        {
            if (ModelThread.model.playerData.values.ContainsKey(pointType.ToString().ToLowerInvariant() + "Earned"))
            {
                NothingResearching();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    public ResearchBar SetIncome(int i)
    {
        income.Text(SS.Get(incomeString, i.AddThousandSeparatorsWithSign()));
        return this;
    }

    public ResearchBar SetWindow(ResearchWindow w)
    {
        window = w;
        return this;
    }

    ResearchWindow window;

    void OpenResearchWindow()
    {
        window.Open(false);
    }

    /// <summary>
    /// Re-shows the strip that NothingResearching may have hidden.
    /// </summary>
    internal void SetProgress(float p)
    {
        progress.gameObject.SetActive(true);
        progress.SetProgress(p);
    }

    /// <summary>
    /// Leaves the progress strip as it is, so after NothingResearching it stays hidden until
    /// SetProgress runs.
    /// </summary>
    internal void SetModel(ObjectSpec spec)
    {
        gameObject.SetActive(true);
        model.gameObject.SetActive(true);
        model.Model(spec);
    }

    internal void NothingResearching()
    {
        model.gameObject.SetActive(false);
        progress.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlike NothingResearching alone, this also makes a hidden bar visible.
    /// </summary>
    internal void Show()
    {
        gameObject.SetActive(true);
        NothingResearching();
    }
}
