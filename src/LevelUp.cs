/*
 * Level-up panel for a staff member. The left column holds name, salary, model and talent bars;
 * the right column holds a prompt and one clickable bar per skill. SetStaffRenderThread copies
 * talents, skills, priorities and tooltips inside ModelThread.Do, then creates or reuses the bars
 * inside RenderThread.Do. Clicking a skill bar calls LevelUpSkill, which levels that skill once,
 * animates the bar and salary, and then removes the related log message through
 * RemoveMessageFromLog. The levelUpChosen and animating flags, reset by each SetStaffRenderThread
 * call, tie these steps together.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelUp : Layout
{
    public override void CreateUI()
    {
        base.CreateUI();

        // Root row fixed at 686 by 475 that centres its two columns.
        Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter)
            .Padding(22, 22).Width(686).Height(475);

        // Each OpenStyle in this chain is paired with a CloseStyle; the final CloseStyle matches
        // the StaffContentBackground opened here.
        OpenStyle(StyleSheet.StaffContentBackground).Add(out staffDetails2).Vertical().DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth().Padding(0, 22).ChildAlignment(TextAnchor.UpperCenter).Height(475).Width(256)

            .Add<Layout>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth().Height(49)

            .OpenStyle(StyleSheet.StaffTitle)
            .Add(out nameText).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).FlexibleHeight().Finish().CloseStyle()
            .OpenStyle(StyleSheet.StaffSalary).Add(out salaryText).Alignment(TMPro.TextAlignmentOptions.MidlineRight)
            .FlexibleHeight().Finish().CloseStyle().Finish()

            .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()

            .Add(out model).SetEulerAngles(Vector3.zero).Width(299).Height(225).Finish()
            .OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle)
            .Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TMPro.TextAlignmentOptions.Bottom).Margin(0, 0, 0, 2).Height(49)
            .Finish()
            .CloseStyle().CloseStyle()

            .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
            .Add(out talentsContainer).Vertical().DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth().Padding(0, 0, 11, 0).FlexibleHeight().Finish().Finish()

            .Add(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
            .ChildAlignment(TextAnchor.UpperCenter).Padding(22, 0, 0, 0).Height(475).Width(256)

            .OpenStyle(StyleSheet.LevelUpText)
            .Add<TextWrapper>().Text(SS.Get("chooseASkillToLevel")).Alignment(TMPro.TextAlignmentOptions.Midline).Margin(0, 0, 11, 3)
            .FlexibleHeight().Finish()
            .CloseStyle().OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle)
            .Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TMPro.TextAlignmentOptions.Midline).Margin(0, 0, 22, 2)
            .FlexibleHeight().Finish()
            .CloseStyle().CloseStyle()

            .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
            .Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
            .Padding(0, 0, 11, 22).Spacing(2).Height(185).Finish()
            .Finish()

            .CloseStyle();


        // Both lists start empty; SetStaffRenderThread creates bars as needed and reuses them on
        // later calls.
        talentBars = new List<SkillBar>();
        skillBars = new List<ToggleSkillBarButton>();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }
    
    public void SetStaffRenderThread(ObjectData staffObject, int messageUID, bool newMessage)
    {
        // LevelUpSkill and RemoveMessageFromLog read these fields later.
        this.messageUID = messageUID;
        cachedStaffObject = staffObject;
        this.newMessage = newMessage;

        // Resetting both flags lets a new level-up be chosen. It also makes any fade callback
        // still pending from an earlier LevelUpSkill take its non-animating branch.
        levelUpChosen = false;
        animating = false;
        
        ModelThread.Do(() =>
        {

            // Talent values, bonuses and notes are copied into local dictionaries, so the
            // RenderThread.Do lambda below reads these copies rather than the staff object's own
            // collections.
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            Dictionary<string, int> talentBonuses = new Dictionary<string, int>();
            Dictionary<string, string> bonusNotes = new Dictionary<string, string>();
            foreach (string key in cachedStaffObject.staff.talents.Keys)
            {
                talentValues[key] = cachedStaffObject.staff.talents[key];
                talentBonuses[key] = cachedStaffObject.staff.GetTalentBonus(key);
                bonusNotes[key] = cachedStaffObject.staff.GetTalentBonusNotes(key);
            }
            
            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            // Every talent key must exist in StaffDesign.OrderOfTalents; a missing key makes the
            // comparison throw KeyNotFoundException.
            talentNamesSorted.Sort((a, b) => StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]));
            
            Dictionary<string, int> skillValues = new Dictionary<string, int>();
            Dictionary<string, string> skillTooltips = new Dictionary<string, string>();
            foreach (string key in cachedStaffObject.staff.skills.Keys)
            {
                skillValues[key] = cachedStaffObject.staff.skills[key];
                skillTooltips[key] = StaffDesign.GetLevelUpTooltip(key, skillValues[key], talentValues, talentBonuses, cachedStaffObject);
            }

            

            // The skill list comes from OrderOfSkills rather than the staff member's skills, so
            // skills not yet learned are listed too.
            List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);
            skillNamesSorted.Sort((a, b) => StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]));

            // Disabled skills are dropped from the list; a null list means none are disabled.
            if (ModelThread.model.gameParameters.disabledSkills != null)
            {
                foreach (string disabledSkillId in ModelThread.model.gameParameters.disabledSkills)
                {
                    skillNamesSorted.Remove(disabledSkillId);
                }
            }
            
            // Skills the staff member lacks get a tooltip computed as if at level 0.
            foreach (string d in skillNamesSorted)
            {
                if (!skillValues.ContainsKey(d))
                {
                    skillTooltips[d] = StaffDesign.GetLevelUpTooltip(d, 0, talentValues, talentBonuses, cachedStaffObject);
                }
            }

            // Every skill the staff member has needs an entry here, because the skill loop reads
            // skillPriorities by skill name.
            Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
            foreach (var skillPriority in cachedStaffObject.staff.priorities)
            {
                skillPriorities[skillPriority.Key] = skillPriority.Value;
            }

            string name = cachedStaffObject.name;
            RenderThread.Do(() =>
            {
                gameObject.SetActive(true);
                model.Model(cachedStaffObject);
                nameText.Text(name);
                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedStaffObject.staff.salary, 1f), SS.Get("perDay")));
                
                // Runs to the larger of the talent count and the bar count: missing bars are
                // created, existing ones reused and extra ones hidden. With 5 talents and 7 bars,
                // bars 5 and 6 are hidden.
                for (int i = 0; i < Mathf.Max(talentNamesSorted.Count, talentBars.Count); ++i)
                {
                    if (talentNamesSorted.Count > i)
                    {
                        if (talentBars.Count <= i)
                        {
                            // Three styles are opened for the new bar and closed in reverse order
                            // after it is added.
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.TalentBar);
                            talentsContainer.Add(out SkillBar talentBar).Max(10).Finish();
                            talentBars.Add(talentBar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        talentBars[i].gameObject.SetActive(true);
                        
                        string talentName = talentNamesSorted[i];
                        // The bar value is base plus bonus, with the bonus also passed on its own.
                        // Every talent tooltip uses the fitness total, so a "fitness" talent must
                        // exist.
                        talentBars[i]
                            .Value(talentValues[talentName] + talentBonuses[talentName], talentBonuses[talentName])
                            .Label(SS.Get(talentName))
                            .Tooltip(SS.Get(talentName + ".tooltip", name, 
                                StaffDesign.CalculateFitnessSpeed(talentValues["fitness"] + talentBonuses["fitness"]).ToPercent()) + bonusNotes[talentName]);
                    }
                    else
                    {
                        talentBars[i].gameObject.SetActive(false);
                    }
                }
                
                for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); ++i)
                {
                    if (skillNamesSorted.Count > i)
                    {
                        string skillName = skillNamesSorted[i];
                        
                        if (skillBars.Count <= i)
                        {
                            
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.SkillBar);
                            skillBarContainer.Add(out ToggleSkillBarButton newSkillBar).Max(10).Finish();
                            // Copies i so each handler keeps its own index. The handler is bound
                            // once, when the bar is created, and later calls reuse the bar at that
                            // index without rebinding it.
                            int temp = i;
                            newSkillBar.OnClick(() => { LevelUpSkill(skillName, temp); });
                            skillBars.Add(newSkillBar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        skillBars[i].gameObject.SetActive(true);

                        if (skillValues.ContainsKey(skillName))
                        {
                            // At value 10 the tooltip is cleared; LevelUpSkill also ignores skills
                            // at 10.
                            skillBars[i].Tooltip(skillValues[skillName] == 10 ? null : skillTooltips[skillName])
                                .ShowBar(true)
                                .Value(skillValues[skillName])
                                .Label(SS.Get(skillName))
                                .SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                        }
                        else
                        {
                            // Unlearned skill: the bar is hidden and the label offers to learn the
                            // skill.
                            skillBars[i].Tooltip(skillTooltips[skillName]).ShowBar(false)
                                .Label(SS.Get("learnNewSkill", SS.Get(skillName)));
                        }
                    }
                    else
                    {
                        skillBars[i].gameObject.SetActive(false);
                    }
                }
            });
        });
    }

    internal void LevelUpSkill(string skillName, int n)
    {
        // Copied because a later SetStaffRenderThread call can replace messageUID before the fade
        // callbacks run.
        var cachedMessageUID = messageUID;
        
        var message = ModelThread.model.playerData.logManager.GetMessage(messageUID);

        // Three guards: no level-up chosen since the last setup, the message not already consumed
        // (or no message found), and the skill not already at 10 or above.
        if (!levelUpChosen)
        {
            if (message == null || !message.consumedLevelUp)
            {
                if (!(cachedStaffObject.staff.skills.ContainsKey(skillName) &&
                      cachedStaffObject.staff.skills[skillName] >= 10))
                {
                    // Flags and message are marked before ModelThread.Do, so a second click is
                    // refused straight away.
                    levelUpChosen = true;
                    animating = true;
                    if (message != null)
                    {
                        message.consumedLevelUp = true;
                    }
                    ModelThread.Do(() =>
                    {
                        ObjectData tempCache = cachedStaffObject;
                        
                        // With experience below one nothing is levelled, but levelUpChosen stays
                        // set, so further clicks are refused until the next SetStaffRenderThread.
                        if (tempCache.staff.experience < 1f)
                        {
                            return;
                        }
        
                        tempCache.staff.LevelUpSkill(skillName);
                        // New values are read right after LevelUpSkill, so the render side shows
                        // them without reading the staff object again.
                        int newSkillValue = tempCache.staff.skills[skillName];
                        int salary = tempCache.staff.salary;
                        int priority = tempCache.staff.priorities[skillName];
                        RenderThread.Do(() =>
                        {
                            SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");
                            UITransitions.FadeOut(salaryText.gameObject, 0.5f);
                            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
                            UITransitions.FadeOut(skillBars[n].gameObject, 0.5f, () =>
                                {
                                    // animating is false here only if SetStaffRenderThread ran
                                    // during the fade. The panel then skips the update, restores
                                    // full alpha and just removes the message.
                                    if (animating)
                                    {
                                        skillBars[n].ShowBar(true)
                                            .Value(newSkillValue)
                                            .Label(SS.Get(skillName))
                                            .SetupToggle(tempCache, priority, skillName);
                                        salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(salary, 1f),
                                            SS.Get("perDay")));
                                        // The updated salary is shown in a fixed colour.
                                        salaryText.Color(Utility.ColorFromHex(0x7EB55EFFL));

                                        UITransitions.FadeIn(salaryText.gameObject, 0.5f);

                                        UITransitions.FadeIn(skillBars[n].gameObject, 0.5f, () =>
                                        {
                                            // If still animating, waits a further 0.5 seconds
                                            // before removing the message; otherwise removes it at
                                            // once.
                                            if (animating)
                                            {
                                                SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f,
                                                    () => RemoveMessageFromLog(cachedMessageUID)));
                                            }
                                            else
                                            {
                                                RemoveMessageFromLog(cachedMessageUID);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        skillBars[n].canvasGroup.alpha = 1f;
                                        salaryText.canvasGroup.alpha = 1f;
                                        RemoveMessageFromLog(cachedMessageUID);
                                    }
                                }
                            );
                        });
                    });
                }
            }
        }
    }

    private void RemoveMessageFromLog(int cachedMessageUID)
    {
        // remove the related message from the log depending on the uid
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.logManager.DeleteMessage(cachedMessageUID, false);
            // then reload the related window if related
            RenderThread.Do(() =>
            {
                // newMessage from the last SetStaffRenderThread call decides the target: the
                // new-message popup is closed, otherwise the message window is reloaded.
                if (newMessage)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.newMessage.Close();
                }
                else
                {
                    SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
                }
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
            });
        });
        
    }

    private ModelWrapper model;
    private TextWrapper nameText;
    private TextWrapper salaryText;
    private TextWrapper staffCount;
    private Layout staffDetails;
    private Layout staffDetails2;

    private Layout talentsContainer;
    private Layout skillBarContainer;
    private List<SkillBar> talentBars;
    private List<ToggleSkillBarButton> skillBars;

    private bool initialised;
    private bool forcedPause;
    /// <summary>
    /// Set once a skill is chosen; blocks further level-ups until SetStaffRenderThread clears it.
    /// </summary>
    private bool levelUpChosen;
    /// <summary>
    /// Cleared by SetStaffRenderThread; the fade callbacks check it to tell whether the panel was
    /// set up again mid-animation.
    /// </summary>
    private bool animating;
    private bool newMessage;

    /// <summary>
    /// Log message id for this level-up; LevelUpSkill marks the message consumed, and it is deleted
    /// at the end.
    /// </summary>
    private int messageUID;
    
    private ObjectData cachedStaffObject;
}
