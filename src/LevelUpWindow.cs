/*
 * Builds a centred window that shows one staff member's name, salary, model, talents and skills,
 * and lets the player raise exactly one skill. SetStaffModelThread stores the staff object and
 * animates the window in. It then copies talents, skills and priorities on the model thread and
 * passes those copies to the render thread, which fills, reuses or hides bar widgets. Clicking a
 * skill bar calls LevelUpSkill, which applies the level-up on the model thread, cross-fades the
 * changed bar and salary on the render thread, then clears the forced pause and fades the window
 * out. CreateUI must run before SetStaffModelThread because it creates the bar lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using System.Linq;

public class LevelUpWindow : Layout
{
	TitleBar titleBar;
	ModelWrapper model;
	TextWrapper nameText;
	TextWrapper salaryText;
	TextWrapper staffCount;

	Layout staffDetails;
	Layout staffDetails2;

	Layout talentsContainer;
	Layout skillBarContainer;

	List<SkillBar> talentBars;
	List<ToggleSkillBarButton> skillBars;

	bool initialised = false;
	/// <summary>
	/// Cleared by each SetStaffModelThread call and set once a level-up is queued, so further
	/// clicks while the animation plays are ignored.
	/// </summary>
	bool levelUpChosen = false;
	/// <summary>
	/// The staff being shown; read by the model-thread and render-thread closures and by
	/// LevelUpSkill.
	/// </summary>
	ObjectData cachedStaffObject;

	public override void CreateUI ()
	{
		base.CreateUI ();
		Anchor (UIAnchor.Center, false);
		Pivot (UIAnchor.Center);
		ScaleBy (UIKit.ScaleType.ScreenHeight);

		Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth ()
			.Width (752)
			.OpenStyle(StyleSheet.WindowTopLine)
				.Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopCenter, false)
			.Finish()
			.CloseStyle()
			
			.OpenStyle(StyleSheet.TitleBar)
				.Add(out titleBar).OnDismiss(DismissClicked).Height(73, false).Finish()
			.CloseStyle()

			.OpenStyle(StyleSheet.StaffContentBackground)
				.Add<LayoutPanel>().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
					.ChildAlignment(TextAnchor.MiddleCenter)
					.Padding(55, 55, 55, 55).Height(509, false)

					.Add(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
						.Padding(0, 22, 22, 0).ChildAlignment(TextAnchor.UpperCenter)
						.Height(509, false).Width(256)

					
					.Add<Layout>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
						.Height(49, false)
						.OpenStyle(StyleSheet.StaffTitle)
							.Add(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight(0)
							.Finish()
						.CloseStyle()

						.OpenStyle(StyleSheet.StaffSalary)
							.Add(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight(0)
							.Finish()
						.CloseStyle()
					.Finish()

					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>().FixedHeight(1)
					.Finish()

					.CloseStyle()

					.Add(out model).SetEulerAngles(Vector3.zero).Width(299).Height(225, false)

					.Finish()

					.OpenStyle(StyleSheet.StaffTitle)
						.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0, 0, 0, 2).Height(49, false)
						.Finish()
						.CloseStyle()
					
					.CloseStyle()

					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>().FixedHeight(1)
					.Finish()
					.CloseStyle()

					.Add(out talentsContainer).Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth()
						.Padding(0, 0, 11, 0).FlexibleHeight(0)
					.Finish()
				
				.Finish()
				
				.Add(out staffDetails).Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth()
					.ChildAlignment(TextAnchor.UpperCenter).Padding(22, 0, 22, 0)
					.Height(509, false).Width(256)

				.OpenStyle(StyleSheet.LevelUpText)			
					.Add<TextWrapper>().Text(SS.Get("chooseASkillToLevel")).Alignment(TextAlignmentOptions.Midline).Margin(0,0,11,3).FlexibleHeight(0)
				.Finish()
				.CloseStyle()

				.OpenStyle(StyleSheet.StaffTitle)
					.OpenStyle(StyleSheet.StaffSubTitle)
						.Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TextAlignmentOptions.Midline).Margin(0, 0, 22, 2).FlexibleHeight(0)
					.Finish()
					.CloseStyle()
					
				.CloseStyle()

				.OpenStyle(StyleSheet.MiniTitle)
					.Add<BackgroundImage>().FixedHeight(1)
				.Finish()
				.CloseStyle()

				.Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth()
					.Padding(0, 0, 11, 22).Spacing(2).Height(185, false)
				.Finish()
				
			.Finish()

			.Finish()
		.CloseStyle()
		
		.Finish();

		// These lists live for the whole window so bars are created once and reused by every later
		// SetStaffModelThread call.
		talentBars = new List<SkillBar>();
		skillBars = new List<ToggleSkillBarButton>();


	}

	public override void Style ()
	{
		base.Style ();
		
	}

	public void SetStaffModelThread(ObjectData staffObject)
	{
		cachedStaffObject = staffObject;
		// Position is reset to zero first, then Go.from tweens from 300 scaled units below back up
		// to it over 0.4s with a quad ease-out.
		rectTransform.anchoredPosition = Vector2.zero;
		Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop ("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300f)), true).setEaseType (GoEaseType.QuadOut));
		UITransitions.FadeIn (gameObject, 0.4f);
		SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
		levelUpChosen = false;

		ModelThread.Do(()=>
			{

				// Values are copied on the model thread so the render-thread closure works from
				// these snapshots, not from the live staff dictionaries.
				Dictionary<string, int> talentValues = new Dictionary<string, int>();
				foreach (string talentName in cachedStaffObject.staff.talents.Keys)
				{
					talentValues[talentName] = cachedStaffObject.staff.talents[talentName];
				}

				List<string> talentNamesSorted = new List<string>(talentValues.Keys);
				// Talents are ranked by StaffDesign.OrderOfTalents; a talent missing from that map
				// would throw KeyNotFoundException here.
				talentNamesSorted.Sort((a,b) => {
					return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
				});

				Dictionary<string, int> skillValues = new Dictionary<string, int>();
				foreach (string skillName in cachedStaffObject.staff.skills.Keys)
				{
					skillValues[skillName] = cachedStaffObject.staff.skills[skillName];
				}

				// The skill list comes from every key in OrderOfSkills, not only skills the staff
				// has, so skills they lack still get a bar offered as a new skill.
				List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);
				skillNamesSorted.Sort((a,b) => {
					return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
				});

				// A null disabledSkills list means no skills are removed.
				if (ModelThread.model.gameParameters.disabledSkills != null)
				{
					foreach (string disabledSkill in ModelThread.model.gameParameters.disabledSkills)
					{
						skillNamesSorted.Remove(disabledSkill);
					}
				}

				// Appended after sorting, so "nothing" is always the last bar; LevelUpSkill treats
				// it as close-without-levelling.
				skillNamesSorted.Add("nothing");

				Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
				foreach (string skillName in cachedStaffObject.staff.priorities.Keys)
				{
					skillPriorities[skillName] = cachedStaffObject.staff.priorities[skillName];
				}

				string name = cachedStaffObject.name;

				RenderThread.Do(()=>
					{	
						

						titleBar.Text(SS.Get("levelUpStaffTitle", name));

						model.Model(cachedStaffObject);

						nameText.Text(name);
						salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedStaffObject.staff.salary), SS.Get("perDay")));

						// Runs to the larger of the needed count and the existing bar count.
						// Missing bars are created, existing ones reused, and surplus ones hidden;
						// e.g. 3 talents with 5 existing bars updates bars 0 to 2 and hides 3 and
						// 4.
						for (int i = 0; i < Mathf.Max(talentNamesSorted.Count, talentBars.Count); i++)
						{
							if (talentNamesSorted.Count > i)
							{
								if (talentBars.Count <= i)
								{
									// The three style scopes give a late-created bar the same
									// styling as the window; they must be closed in the same
									// number after the bar is added.
									OpenStyle(StyleSheet.Global);
									OpenStyle(StyleSheet.GameUI);
									OpenStyle(StyleSheet.TalentBar);

									SkillBar talent;
									talentsContainer.Add(out talent)
										.Max(10)
									.Finish();

									talentBars.Add(talent);

									CloseStyle();
									CloseStyle();
									CloseStyle();
								}

								talentBars[i].gameObject.SetActive(true);

								string talentName = talentNamesSorted[i];
								
								// Every talent tooltip receives the fitness-derived speed as a
								// percentage, so talentValues must contain "fitness" or this
								// throws.
								talentBars[i].Value(talentValues[talentName])
									.Label(SS.Get(talentName))
									.Tooltip(SS.Get(talentName+".tooltip", name, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));

								
							}
							else
							{
								talentBars[i].gameObject.SetActive(false);
							}
						}

						for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); i++)
						{
							if (skillNamesSorted.Count > i)
							{
								string skillName = skillNamesSorted[i];

								if (skillBars.Count <= i)
								{
									OpenStyle(StyleSheet.Global);
									OpenStyle(StyleSheet.GameUI);
									OpenStyle(StyleSheet.SkillBar);

									ToggleSkillBarButton skill;
									skillBarContainer.Add(out skill)
										.Max(10)
									.Finish();

									// The for variable is shared across iterations, so it is
									// copied into n. The handler is attached only when a bar is
									// created, so it keeps that slot's skill name and index for
									// all later uses of the window.
									int n = i;
									skill.OnClick(()=>{LevelUpSkill(skillName, n);});

									skillBars.Add(skill);

									CloseStyle();
									CloseStyle();
									CloseStyle();
								}

								skillBars[i].gameObject.SetActive(true);

								// Owned skill: the bar shows its value and priority toggle, and
								// the tooltip is null at 10 because no further level exists.
								// skillPriorities must hold an entry for every owned skill.
								if (skillValues.ContainsKey(skillName))
								{
									skillBars[i].Tooltip(skillValues[skillName] == 10 ? null : StaffDesign.GetLevelUpTooltip(skillName, skillValues[skillName], talentValues))
										.ShowBar(true)
										.Value(skillValues[skillName])
										.Label(SS.Get(skillName))
										.SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
								}
								else
								{
									// Skill not yet learned: the bar is hidden and the tooltip
									// describes reaching it from level 0.
									skillBars[i].Tooltip(StaffDesign.GetLevelUpTooltip(skillName, 0, talentValues))
										.ShowBar(false)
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
		// "nothing" is checked before the levelUpChosen guard: it clears the forced pause on the
		// model thread and closes at once.
		if (skillName == "nothing")
		{
			ModelThread.Do(()=>{	ModelThread.model.dateAndTimeData.ClearForcedPause();	});
			Close();
			return;
		}

		// Only the first valid choice counts. A click on a skill already at 10 does nothing and
		// leaves the flag false, so another skill can still be picked.
		if (!levelUpChosen)
		{
			if (!cachedStaffObject.staff.skills.ContainsKey(skillName) || cachedStaffObject.staff.skills[skillName] < 10)
			{
				levelUpChosen = true;
				ModelThread.Do(()=>
					{
						// Captured here so the later closures keep using the staff who was
						// clicked, even if cachedStaffObject changes.
						ObjectData tempCache = cachedStaffObject;
						tempCache.staff.LevelUpSkill(skillName);

						// The new level, salary and priority are read on the model thread after
						// the level-up and handed to the render thread as plain values.
						int newSkillValue = tempCache.staff.skills[skillName];
						int salary = tempCache.staff.salary;
						int priority = tempCache.staff.priorities[skillName];

						RenderThread.Do(()=>
							{
								SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");

								UITransitions.FadeOut(salaryText.gameObject, 0.5f);
								// Values are swapped in the fade-out callback, while the bar is
								// invisible, so the change appears as a cross-fade: 0.5s out, 0.5s
								// in.
								UITransitions.FadeOut(skillBars[n].gameObject, 0.5f,()=>
									{
										skillBars[n].ShowBar(true)
											.Value(newSkillValue)
											.Label(SS.Get(skillName))
											.SetupToggle(tempCache, priority, skillName);
										
										salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(salary), SS.Get("perDay")));
										// After a level-up the salary text is recoloured with a
										// fixed colour.
										salaryText.Color(Utility.ColorFromHex(0x7EB55EFF));
										UITransitions.FadeIn(salaryText.gameObject, 0.5f);
										UITransitions.FadeIn(skillBars[n].gameObject, 0.5f,()=>
											{
												// After the fade-in, a 0.5s delay runs as a
												// coroutine on the Backbone instance; it then clears
												// the forced pause and closes, about 1.5s after the
												// click.
												SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, ()=>{ ModelThread.Do(()=>	{	ModelThread.model.dateAndTimeData.ClearForcedPause();	}); Close(); }));
											});
									});
							});
					});
			}
		}
		

		

	}

	/// <summary>
	/// Only fades the window out; unlike LevelUpSkill it queues no ClearForcedPause.
	/// </summary>
	internal void DismissClicked()
	{
		Close();
	}

	internal void Close()
	{
		UITransitions.FadeOut(gameObject);
	}
}
