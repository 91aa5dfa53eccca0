/*
 * Builds a side-docked ledger window with a row of tab toggles (tanks, animals) and a row of
 * filter toggles (all, problems, and breeding when the breeder DLC is installed). Each toggle
 * selection forwards one of the public int constants to the embedded LedgerTable through SetTab or
 * SetFilter. The table is deactivated when the UI is built and again after dismissal, and
 * reactivated in OnOpen. OnOpen also re-decides whether the breeding filter is visible.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LedgerWindow : LayoutPanel, IWindow
{
    /// <summary>
    /// Tab ids passed to LedgerTable.SetTab; they share the 0/1 range with the filter ids, so the
    /// two sets must not be mixed.
    /// </summary>
    public const int TankTab = 0;
    public const int AnimalTab = 1;

    /// <summary>
    /// Filter ids passed to LedgerTable.SetFilter; BreedingFilter is reachable only when the
    /// breeding toggle exists.
    /// </summary>
    public const int AllFilter = 0;
    public const int ProblemFilter = 1;
    public const int BreedingFilter = 2;

    private ToggleGroup tabGroup;
    private FlatTextToggleButton tankToggle;
    private FlatTextToggleButton animalToggle;
    private Layout criteriaLayout;
    private ToggleGroup filterGroup;
    private FlatTextToggleButton allToggle;
    private FlatTextToggleButton problemsToggle;
    private FlatTextToggleButton breedingToggle;
    private LedgerTable table;

    public override void CreateUI()
    {
        base.CreateUI();

        Anchor(UIAnchor.MIDDLE_RIGHT).Pivot(UIAnchor.MIDDLE_LEFT);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Vertical().Spacing(1).DisableChildForceExpandHeight().DisableChildForceExpandWidth().
            Width(500).Height(833).
            OpenStyle(StyleSheet.WindowTopLine).
                Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.BOTTOM_CENTER).
            Finish().CloseStyle().
            OpenStyle(StyleSheet.TitleBar).
                Add<TitleBar>().Text(SS.Get("ledgerWindowTitle")).OnDismiss(Dismiss).
                    Height(55).
                Finish().
            CloseStyle().
            OpenStyle(StyleSheet.LedgerToggles).Add<Layout>().
                Horizontal().Spacing(1).
                Height(40).FlexibleHeight(0).
                AddComponent(out tabGroup).
                Add(out tankToggle).Text(SS.Get("ledgerTankTab")).SetToggleGroup(tabGroup).OnToggleSelected(SwitchToTanks).FlexibleWidth(1).Finish().
                Add(out animalToggle).Text(SS.Get("ledgerAnimalTab")).SetToggleGroup(tabGroup).OnToggleSelected(SwitchToAnimals).FlexibleWidth(1).Finish().
                Finish().
                Add(out criteriaLayout).
                    Horizontal().Spacing(1).
                    Height(40).FlexibleHeight(0).
                    AddComponent(out filterGroup).
                    Add(out allToggle).Text(SS.Get("ledgerAllFilter")).SetToggleGroup(filterGroup).OnToggleSelected(SetFilterAll).FlexibleWidth(1).Finish().
                    Add(out problemsToggle).Text(SS.Get("ledgerProblemsFilter")).SetToggleGroup(filterGroup).OnToggleSelected(SetFilterProblems).FlexibleWidth(1).Finish().
                Finish().
            CloseStyle().
            Add(out table).FlexibleHeight(1).Finish().
            Finish();

        // The breeding toggle is appended to criteriaLayout after the main build, so it sits to
        // the right of All and Problems. It is wrapped in the same LedgerToggles style so it looks
        // like its siblings. Without the DLC, breedingToggle stays null.
        if (ModInfo.IsBreederDLCInstalled())
        {
            OpenStyle(StyleSheet.LedgerToggles);
            {
                criteriaLayout.Add(out breedingToggle).Text(SS.Get("ledgerBreedingFilter")).SetToggleGroup(filterGroup).OnToggleSelected(SetFilterBreeding).FlexibleWidth(1).Finish();
            }
            CloseStyle();
        }

        // With switch-off disabled, clicking the selected toggle cannot leave a group with nothing
        // selected.
        tabGroup.allowSwitchOff = false;
        filterGroup.allowSwitchOff = false;

        // Defaults to the tank tab and the All filter.
        tankToggle.isOn = true;
        allToggle.isOn = true;
        table.gameObject.SetActive(false);
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.LedgerWindowStyle);

        base.Style();

        CloseStyle();
    }

    private void SwitchToTanks()
    {
        table.SetTab(TankTab);
    }

    private void SwitchToAnimals()
    {
        table.SetTab(AnimalTab);
    }

    private void SetFilterAll()
    {
        table.SetFilter(AllFilter);
    }

    private void SetFilterProblems()
    {
        table.SetFilter(ProblemFilter);
    }

    private void SetFilterBreeding()
    {
        table.SetFilter(BreedingFilter);
    }

    public override void Dismiss()
    {
        // Closing goes through the window manager rather than hiding the object here.
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable { get { return true; } }

    public bool immobile { get { return false; } }

    public void UpdateValues()
    {
    }

    public void PostDismiss()
    {
        table.gameObject.SetActive(false);
    }

    public void OnOpen()
    {
        table.gameObject.SetActive(true);
        // Null when the breeder DLC is absent, because the toggle was never created.
        if (breedingToggle != null)
        {
            // Re-evaluated on every open, so the toggle appears only while the model reports
            // breeding and care requirements are enabled.
            breedingToggle.gameObject.SetActive(ModelThread.model.IsBreedingPresent() && !AnimalStats.IsCareRequirementsDisabled());
        }

        SingletonPrefab<Backbone>.instance.PlaySound("click_staff_button");
    }
}
