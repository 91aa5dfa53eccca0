/*
 * Tab that shows one hireable staff candidate at a time: name, salary, description, model preview,
 * talent and skill bars, a hire button and previous/next arrows. Each selection change runs
 * SetStaffModelThread on the model thread. That method reads and copies the candidate's data
 * there, then queues all widget updates on the render thread. currentStaffNumber is the only
 * selection state and is folded into range against the current available count on each refresh.
 * Talent and skill bars are created lazily, reused across candidates, and hidden when there are
 * too many.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HireStaffTab : Layout
{
    const float BottomBarHeight = 62f;

    /// <summary>
    /// 3D preview of the selected candidate; deactivated when nobody is available.
    /// </summary>
    ModelWrapper model;
    
    TextWrapper nameText;
    TextWrapper salaryText;
    TextWrapper desc;

    /// <summary>
    /// Shows "current/total", or the no-staff message, between the arrow buttons.
    /// </summary>
    TextWrapper staffCount;

    /// <summary>
    /// Right column: talents, skills and the hire button. Its alpha is set to 0 when nobody is
    /// available.
    /// </summary>
    Layout staffDetails;

    /// <summary>
    /// Left column: name, salary, description and model. It is faded together with staffDetails.
    /// </summary>
    Layout staffDetails2;

    Layout talentsContainer;
    Layout skillBarContainer;

    /// <summary>
    /// Bars grow on demand in SetStaffModelThread and are never removed; bars beyond the
    /// candidate's count are just deactivated.
    /// </summary>
    List<SkillBar> talentBars;
    List<SkillBar> skillBars;


    /// <summary>
    /// Index into the available-staff list as of the last refresh. The list can change afterwards,
    /// so Hire checks the bound again.
    /// </summary>
    int currentStaffNumber = 0;

    public override void CreateUI()
    {
        base.CreateUI();

        // A vertical root holding a 589-high panel with the two 539-high columns side by side,
        // then a bottom bar with the arrows and counter.
        Vertical()
            .DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth()
            .FlexibleHeight()
            .OpenStyle(StyleSheet.StaffContentBackground)
            .Add<LayoutPanel>()
                .Horizontal()
                .DisableChildForceExpandHeight()
                .DisableChildForceExpandWidth()
                .ChildAlignment(TextAnchor.MiddleCenter)
                .Padding(55f, 55f, 55f, 55f)
                .Height(589)
                .Add(out staffDetails2)
                    .Vertical()
                    .DisableChildForceExpandHeight()
                    .DisableChildForceExpandWidth()
                    .Padding(0f, 22f, 22f, 0f)
                    .ChildAlignment(TextAnchor.UpperCenter)
                    .Height(539)
                    .Width(256f)
                    .Add<Layout>()
                        .Horizontal()
                        .ChildAlignment(TextAnchor.MiddleLeft)
                        .DisableChildForceExpandHeight()
                        .DisableChildForceExpandWidth()
                        .Height(49)
                        .OpenStyle(StyleSheet.StaffTitle)
                        .Add(out nameText)
                            .Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
                            .FlexibleHeight()
                            .Finish()
                        .CloseStyle()
                        .OpenStyle(StyleSheet.StaffSalary)
                        .Add(out salaryText)
                            .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                            .FlexibleHeight()
                            .Finish()
                        .CloseStyle()
                        .Finish()
                    .OpenStyle(StyleSheet.MiniTitle)
                    .Add<BackgroundImage>()
                        .FixedHeight(1f)
                        .Finish()
                    .CloseStyle()
                    .OpenStyle(StyleSheet.StaffDesc)
                    .Add(out desc)
                        .Alignment(TMPro.TextAlignmentOptions.TopJustified)
                        .Margin(0, 0, 21, 0)
                        .Height(116)
                        .Finish()
                    .CloseStyle()
                    .Add(out model)
                        .SetEulerAngles(Vector3.zero)
                        .Width(299)
                        .Height(321)
                        .Finish()
                    .Finish()
                .Add(out staffDetails)
                    .Vertical()
                    .DisableChildForceExpandHeight()
                    .DisableChildForceExpandWidth()
                    .ChildAlignment(TextAnchor.UpperCenter)
                    .Padding(22f, 0f, 22f, 0f)
                    .Height(539)
                    .Width(256f)
                    .OpenStyle(StyleSheet.StaffTitle)
                    .OpenStyle(StyleSheet.StaffSubTitle)
                    .Add<TextWrapper>()
                        .Text(SS.Get("talents"))
                        .Alignment(TMPro.TextAlignmentOptions.Bottom)
                        .Margin(0, 0, 0, 2)
                        .Height(49)
                        .Finish()
                    .CloseStyle()
                    .CloseStyle()
                    .OpenStyle(StyleSheet.MiniTitle)
                    .Add<BackgroundImage>()
                        .FixedHeight(1f)
                        .Finish()
                    .CloseStyle()
                    .Add(out talentsContainer)
                        .Vertical()
                        .DisableChildForceExpandHeight()
                        .DisableChildForceExpandWidth()
                        .Padding(0f, 0f, 11f, 0f)
                        .FlexibleHeight()
                        .Finish()
                    .OpenStyle(StyleSheet.StaffTitle)
                    .OpenStyle(StyleSheet.StaffSubTitle)
                    .Add<TextWrapper>()
                        .Text(SS.Get("skills"))
                        .Alignment(TMPro.TextAlignmentOptions.Midline)
                        .Margin(0, 0, 22, 2)
                        .FlexibleHeight()
                        .Finish()
                    .CloseStyle()
                    .CloseStyle()
                    .OpenStyle(StyleSheet.MiniTitle)
                    .Add<BackgroundImage>()
                        .FixedHeight(1f)
                        .Finish()
                    .CloseStyle()
                    .Add(out skillBarContainer)
                        .Vertical()
                        .DisableChildForceExpandHeight()
                        .DisableChildForceExpandWidth()
                        .Padding(0f, 0f, 11f, 22f)
                        .Height(185)
                        .Finish()
                    .OpenStyle(StyleSheet.HireButton)
                    .Add<FlatTextButton>()
                        .Text(SS.Get("hire"))
                        .OnClick(Hire)
                        .Height(50)
                        .Finish()
                    .CloseStyle()
                    .Finish()
                .Finish()
            .CloseStyle()

            // Staff Select

            .OpenStyle(StyleSheet.HireTabBottomBar)
            .Add<LayoutPanel>()
                .Horizontal()
                .DisableChildForceExpandWidth()
                .DisableChildForceExpandHeight()
                .ChildAlignment(TextAnchor.MiddleCenter)
                .Height(BottomBarHeight)
                .Add<FlatImageButton>()
                    .Image("arrow_button", 0.5f)
                    .Rotate(180)
                    .OnClick(PreviousStaff)
                    .Width(30)
                    .SoundId("cycle_staff")
                    .Finish()
                .Add(out staffCount)
                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                    .Width(110)
                    .Height(30)
                    .Finish()
                .Add<FlatImageButton>()
                    .Image("arrow_button", 0.5f)
                    .OnClick(NextStaff)
                    .Width(30)
                    .SoundId("cycle_staff")
                    .Finish()
                .Finish()
            .CloseStyle();


        // Empty until the first SetStaffModelThread fills them.
        talentBars = new List<SkillBar>();
        skillBars = new List<SkillBar>();
    }

    public override void Style()
    {
        base.Style();
    }

    void PreviousStaff()
    {
        // May pass -1 or one past the end; SetStaffModelThread folds the index back into range.
        SetStaff(currentStaffNumber - 1);
    }

    void NextStaff()
    {
        SetStaff(currentStaffNumber + 1);
    }

    public void RefreshFromModel()
    {
        // Runs on the calling thread rather than queuing on the model thread the way SetStaff
        // does.
        SetStaffModelThread(currentStaffNumber);
    }

    public void SetStaff(int i)
    {
        ModelThread.Do(() => SetStaffModelThread(i));
    }

    void SetStaffModelThread(int i)
    {
        // Check how many staff are available for hire
        List<ObjectData> availableStaff = ModelThread.model.staffManager.GetAvailableStaff();

        int availableCount = availableStaff.Count;

        // If there are one or more staff, show the player details about the currently selected staff
        if(availableCount > 0)
        {
            // The folded value is used directly as a list index below, so it has to land in
            // 0..availableCount-1.
            currentStaffNumber = Utility.Mod(i, availableCount);

            // The render closure captures this copy, so later changes to currentStaffNumber do not
            // alter an update already queued.
            int cachedCurrentStaffNumber = currentStaffNumber;

            ObjectData cachedCurrentStaff = availableStaff[cachedCurrentStaffNumber];

            // Talent values are copied into a new dictionary on the model thread, so the render
            // closure reads the copy and not the live staff data.
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            foreach (string talent in cachedCurrentStaff.staff.talents.Keys)
            {
                talentValues[talent] = cachedCurrentStaff.staff.talents[talent];
            }
            
            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            // Display order comes from each talent's rank in StaffDesign.OrderOfTalents, not from
            // dictionary order.
            talentNamesSorted.Sort((string a, string b) => StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]));

            Dictionary<string, int> skillValues = new Dictionary<string, int>();
            foreach (string skill in cachedCurrentStaff.staff.skills.Keys)
            {
                skillValues[skill] = cachedCurrentStaff.staff.skills[skill];
            }
            List<string> skillNamesSorted = new List<string>(skillValues.Keys);
            // Skills are ordered the same way, using StaffDesign.OrderOfSkills.
            skillNamesSorted.Sort((string a, string b) => StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]));

            string staffName = cachedCurrentStaff.name;
            
            RenderThread.Do(() =>
            {
                // Undoes the fade that the no-staff branch applies.
                staffDetails.canvasGroup.alpha = 1f;
                staffDetails2.canvasGroup.alpha = 1f;

                model.gameObject.SetActive(true);
                model.Model(cachedCurrentStaff);

                nameText.Text(cachedCurrentStaff.name);
                // The money string followed by the localized "perDay" text.
                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedCurrentStaff.staff.salary), SS.Get("perDay")));
                // The description key is localized with the candidate's name as its argument.
                desc.Text(SS.Get(cachedCurrentStaff.staff.staffDesc, cachedCurrentStaff.name));

                
                // Runs to the larger of needed and existing counts: it creates missing bars, fills
                // the used ones and hides the rest. For example, 3 talents with 5 bars fills bars
                // 0-2 and hides 3-4; 6 talents with 5 bars creates bar 5.
                for(int index=0; index<Mathf.Max(talentNamesSorted.Count, talentBars.Count); index++)
                {
                    if (talentNamesSorted.Count > index)
                    {
                        if (talentBars.Count <= index)
                        {
                            // Three styles are stacked before Add and closed three times after, so
                            // the style stack is balanced again after each new bar.
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.TalentBar);
                            // Bars are built with a maximum of 10.
                            talentsContainer.Add(out SkillBar bar).Max(10).Finish();
                            talentBars.Add(bar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }
                        

                        talentBars[index].gameObject.SetActive(true);

                        string talent = talentNamesSorted[index];

                        // Every talent's tooltip reads talentValues["fitness"], so a candidate
                        // with talents but no fitness entry throws KeyNotFoundException here.
                        talentBars[index].Value(talentValues[talent], 0).Label(SS.Get(talent))
                            .Tooltip(SS.Get(talent + ".tooltip",
                                staffName,
                                StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));
                    }
                    else
                    {
                        talentBars[index].gameObject.SetActive(false);
                    }
                }
                // Same create, fill or hide pass for skills, using skillBars.
                for (int index = 0; index < Mathf.Max(skillNamesSorted.Count, skillBars.Count); index++)
                {
                    if (skillNamesSorted.Count > index)
                    {
                        if (skillBars.Count <= index)
                        {
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.SkillBar);
                            skillBarContainer.Add(out SkillBar bar).Max(10).Finish();
                            skillBars.Add(bar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        skillBars[index].gameObject.SetActive(true);

                        string skill = skillNamesSorted[index];

                        // The skill tooltip gets both value dictionaries, so it can take talents
                        // as well as skills into account.
                        skillBars[index].Value(skillValues[skill], 0).Label(SS.Get(skill))
                            .Tooltip(StaffDesign.GetSkillTooltip(skill, skillValues, talentValues));
                    }
                    else
                    {
                        skillBars[index].gameObject.SetActive(false);
                    }
                }

                // Shown 1-based: index 0 of 4 candidates reads "1/4".
                staffCount.Text("{0}/{1}".Insert(cachedCurrentStaffNumber + 1, availableCount));
                // Resets the width that the no-staff branch widens to 180 for its longer message.
                staffCount.Width(110f);
            });
        }
        // Otherwise, tell the player that there are currently no staff available.
        else
        {
            // The columns are hidden by alpha rather than deactivated; the bars keep their old
            // values but stay invisible with them.
            RenderThread.Do(() =>
            {
                staffCount.Text(SS.Get("noStaffAvailable"));
                staffCount.Width(180f);
                staffDetails.canvasGroup.alpha = 0f;
                staffDetails2.canvasGroup.alpha = 0f;
                model.gameObject.SetActive(false);
            });
        }
    }

    void Hire()
    {
        // Reads the available list again on the model thread instead of trusting the list shown on
        // screen.
        ModelThread.Do(() =>
        {
            // When the player hires the staff
            List<ObjectData> availableStaff = ModelThread.model.staffManager.GetAvailableStaff();

            // Guards against the list having shrunk since the selection was shown.
            if(currentStaffNumber < availableStaff.Count)
            {
                ModelThread.model.staffManager.HireStaff(availableStaff[currentStaffNumber]);
                // Redraws with the same index, which SetStaffModelThread folds into the new
                // available count.
                SetStaffModelThread(currentStaffNumber);
            }
        });
    }
}
