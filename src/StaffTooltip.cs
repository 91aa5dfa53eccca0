/*
 * Shows a cursor-following tooltip with a staff member's name, skill values with priority toggles,
 * and a hint line. SetStaff stores the staff and calls UpdateValues. UpdateValues snapshots skill
 * data on the model thread, then on the render thread fills reusable bars into one or two columns,
 * widening the tooltip when the second column is used. Update moves the tooltip to the cursor
 * every frame, flips its pivot near screen edges, and hides it on right-click. HideTooltip hides
 * it only for the matching staff or for null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StaffTooltip : Layout
{
	/// <summary>
	/// Width of each skill column; two columns fill most of the 270 wide layout.
	/// </summary>
	const float SkillBarWidth = 143f;

	TextWrapper title;
	Layout skillBarContainer1;
	Layout skillBarContainer2;
	TextWrapper underText;
	
	List<ToggleSkillBar> skillBars = new List<ToggleSkillBar>();
	List<string> skillNamesSorted = new List<string>();

	ObjectData currentStaff;

	public override void CreateUI()
    {
		// The tooltip style is opened before base.CreateUI and closed at the end so the base
		// layout and every child get it; Style repeats this pairing.
		OpenStyle(StyleSheet.TooltipStyle);
		base.CreateUI();
		
		Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.LowerRight)
			.Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomRight).Width(270)

			.Add<LayoutPanel>()
			.Vertical().DisableChildForceExpandWidth().DontExpand()
			.OpenStyle(StyleSheet.StaffTooltip)
				.Add(out title).Margin(9, 0, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).Height(30, false).Finish()
			.CloseStyle()
			.Add<LayoutPanel>()
			.Horizontal().DisableChildForceExpandWidth ()
				.Add(out skillBarContainer1).Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth ()
							.Padding(10, 0, 3, 3).Spacing(2).Width(SkillBarWidth).PreferredHeight(1)
						.Finish()
				.Add(out skillBarContainer2).Vertical().DisableChildForceExpandHeight ().DisableChildForceExpandWidth ()
							.Padding(10, 0, 3, 3).Spacing(2).Width(SkillBarWidth).PreferredHeight(1)
						.Finish()
			.Finish()
			.OpenStyle(StyleSheet.StaffTooltipUnderText)
				.Add(out underText).Margin(9, 0, 0, 5).Alignment(TextAlignmentOptions.MidlineLeft)
			.Finish()

			.CloseStyle()
		.Finish();

		// Vertical preferred-size fit lets the height follow how many bars are visible.
		contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		CloseStyle(); 

	}

	public override void Style()
	{
		OpenStyle(StyleSheet.TooltipStyle);
		base.Style();
		CloseStyle();
		
	}

	/// <summary>
	/// Places the tooltip 2 units left of and 2 units above the cursor.
	/// </summary>
	static Vector2 OffsetVector = new Vector2(-2f, 2f);

	void Update()
	{
		Vector2 screenPos = Input.mousePosition;
		screenPos += OffsetVector;
		rectTransform.anchoredPosition = screenPos;

		// Left of x 280 the pivot moves to the left edge and the tooltip shifts 30 right, so it
		// grows rightward; above y 830 a top pivot makes it grow downward. E.g. cursor (100, 900)
		// becomes (98, 902), gets a TopLeft pivot and ends at x 128.
		if (rectTransform.anchoredPosition.x < 280f)
		{
			if (rectTransform.anchoredPosition.y > 830f)
			{
				Pivot(UIAnchor.TopLeft);
			}
			else
			{
				Pivot(UIAnchor.BottomLeft);
			}

			ChildAlignment(TextAnchor.LowerLeft);
			rectTransform.anchoredPosition += new Vector2(30, 0);
		}
		else
		{
			if (rectTransform.anchoredPosition.y > 830f)
			{
				Pivot(UIAnchor.TopRight);
			}
			else
			{
				Pivot(UIAnchor.BottomRight);
			}
			ChildAlignment(TextAnchor.LowerRight);
		}

		// Right-click only deactivates the object; currentStaff is kept.
		if (Input.GetMouseButtonDown(1))
		{
			HideTooltipInternal();
		}
	}

	public void SetStaff(ObjectData staff, bool currentlySelected, bool fade = false)
	{
		currentStaff = staff;
		UpdateValues(fade);

		if (currentlySelected)
		{
			underText.Text(SS.Get("clickToZoomToStaff"));
		}
		else
		{
			underText.Text(SS.Get("clickToSelectStaff"));
		}
	}

	public void HideTooltip(ObjectData staff)
	{
		// Null hides unconditionally. A request for a different staff is ignored, so a late hide
		// for a previous staff cannot close a tooltip already switched.
		if (staff == null || currentStaff == staff)
		{
			HideTooltipInternal();
			currentStaff = null;
		}
	}

	void HideTooltipInternal()
	{
		gameObject.SetActive(false);
	}

	void UpdateValues(bool fade)
	{
		ObjectData cachedStaffData = currentStaff;

		ModelThread.Do(()=>
			{
				

				string name = cachedStaffData.name;

				Dictionary<string, int> talentValues = new Dictionary<string, int>();
				foreach (string talentName in cachedStaffData.staff.talents.Keys)
				{
					talentValues[talentName] = cachedStaffData.staff.talents[talentName];
				}

				Dictionary<string, int> skillValues = new Dictionary<string, int>();
				Dictionary<string, int> skillPriorities = new Dictionary<string, int>();

				int staffExperience = (int)cachedStaffData.staff.experience;

				// Keys come from priorities, and skills is indexed with each key, so a priority
				// without a matching skill would throw.
				foreach (string skillName in cachedStaffData.staff.priorities.Keys)
				{
					skillValues[skillName] = cachedStaffData.staff.skills[skillName];
					skillPriorities[skillName] =  cachedStaffData.staff.priorities[skillName];
				}
				List<string> sortedNames = new List<string>(skillValues.Keys);
				sortedNames.Sort((a,b) =>
					{
						return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
					});

				RenderThread.Do(()=>
				{
					// Drops the result if SetStaff or HideTooltip changed the staff before this
					// render-thread step ran.
					if (currentStaff != cachedStaffData)
					{
						return;
					}

					skillNamesSorted.Clear();
					skillNamesSorted.AddRange(sortedNames);

					if (fade)
					{
						UITransitions.FadeIn(gameObject, 0.1f, null, 0, false);
					}
					else
					{
						gameObject.SetActive(true);
					}
					
					// Called directly so the tooltip is positioned at the cursor before its first
					// frame.
					Update();
					title.Text(name);
					gameObject.SetActive(true);
					
					skillBarContainer2.gameObject.SetActive(false);


					// Starts narrow with only the first column shown; the check after the loop
					// widens it to 270 when there are 4 or more skills.
					Width(180);
					for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); i++)
					{
						if (skillNamesSorted.Count > i)
						{
							if (skillBars.Count <= i)
							{
								OpenStyle(StyleSheet.Global);
								OpenStyle(StyleSheet.GameUI);
								OpenStyle(StyleSheet.SkillBar);

								ToggleSkillBar skill;
								// A bar's column is fixed when it is created: indexes 0 to 2 go to
								// the first column, later ones to the second. E.g. 5 skills gives
								// 3 on the left and 2 on the right.
								if (i < 3)
								{
									skillBarContainer1.Add(out skill)
										.Max(10).RemoveBar()
										.Finish();
								}
								else
								{
									skillBarContainer2.Add(out skill)
										.Max(10).RemoveBar()
										.Finish();
								}

								skillBars.Add(skill);

								CloseStyle();
								CloseStyle();
								CloseStyle();
							}

							skillBars[i].gameObject.SetActive(true);

							string skillName = skillNamesSorted[i];
							
							skillBars[i].Value(skillValues[skillName])
								.Label(SS.Get(skillName))
								.SetupToggle(currentStaff, skillPriorities[skillName], skillName);
							
						}
						else
						{
							skillBars[i].gameObject.SetActive(false);
						}
					}

					if (skillNamesSorted.Count >= 4)
					{
						skillBarContainer2.gameObject.SetActive(true);
						Width(270);
					}

				});

			});

	}

}
