/*
 * Lays out the new-game area, offset from the left, and holds the campaign level select and the
 * sandbox panels. Both panels start hidden, and OnTabChanged shows or hides one of them as its tab
 * toggles. Dismiss and ClearMapMemory are forwarded to the campaign panel.
 */
using UnityEngine;using UnityEngine.UI;using System;

public class NewGameTab : Layout
{
    public ToggleGroup buttonGroup;
    public CampaignLevelSelect campaign;
    public SandBox sandbox;

    public override void CreateUI()
    {
        base.CreateUI();
        Vertical();
        Offset(373, 0, 0, 0).Anchor();
        
        buttonGroup = gameObject.AddComponent<ToggleGroup>();
        this.Add(out campaign).Finish();
        this.Add(out sandbox).Finish();

        campaign.gameObject.SetActive(false);
        sandbox.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    public void OnTabChanged(UIObject subTab, bool value)
    {
        subTab.gameObject.SetActive(value);
    }

    public override void Dismiss()
    {
        campaign.Dismiss();
    }

    internal void ClearMapMemory()
    {
        campaign.ClearMapMemory();
    }
}
