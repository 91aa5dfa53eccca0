/*
 * Builds a tabbed staff window with skills, talents and advanced pages and fills it from the
 * selected staff member whenever UpdateValues runs. Values are gathered and sorted first, then a
 * single delegate queued on RenderThread applies them. That delegate grows the pools of talent and
 * skill bars when needed and hides spare bars instead of removing them. The fire, cancel-task and
 * level-up buttons queue model changes on ModelThread through currentStaffMember, which
 * PostDismiss clears. The OpenOnAdvanced event from the parent ObjectWindow sets openOnTab, so the
 * next newly shown staff member opens on the advanced tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using TMPro;

namespace WindowComponents{
	public class Staff : Layout, IWindowComponent{
		/// <summary>
		/// Pools of bars reused across calls; bar i shows the i-th sorted name of the current staff
		/// member.
		/// </summary>
		List<ToggleSkillBarLevelUp> skillBars = new List<ToggleSkillBarLevelUp>();
		List<SkillBar> talentBars = new List<SkillBar>();
		/// <summary>
		/// Unlike talent names, skill names are kept in this field. It is cleared and refilled on
		/// each UpdateValues call, and the queued render delegate reads it.
		/// </summary>
		List<string> skillNamesSorted = new List<string>();

		// UI Elements
		TextWrapper salaryText;
		Layout roles;
		Layout skillBarContainer;
		Layout talents;
		Layout talentsContainer;
		Layout advanced;
		TaskFilterGrid taskFilterGrid;
		TaskFilterGrid taskFilterGridFeeding;
		TaskFilterGrid taskFilterGridFixing;
		TaskFilterGrid taskFilterGridTalking;
		TaskFilterGrid taskFilterGridCleaning;
		TaskFilterGrid taskFilterGridGiftShop;
		Layout feedingSkills;
		Layout fixingSkills;
		Layout talkingSkills;
		Layout cleaningSkills;
		Layout giftShopSkills;
		ZoneButton zoneButton;
		ObjectData currentStaffMember;
		TextWrapper itemText;
		Tabs tabs;
		FlatTextButton cancelButton;
		FlatTextButton levelUp;

		TextWrapper accessoryTitle;
		BackgroundImage accessoryUnderline;
		AccessoryGrid accessoryGrid;

		/// <summary>
		/// Tab index to select when a new staff member is shown. It is reset to 0 after use, and
		/// OpenOnAdvanced sets it to 2, the advanced page.
		/// </summary>
		int openOnTab = 0;

		public override void CreateUI(){
			base.CreateUI();
			id = GetInstanceID().ToString();

			// The roles, talents and advanced pages are all built here and then registered below
			// as tab pages.
			Vertical()
				.ChildAlignment(TextAnchor.UpperCenter)
				.Add<Tabs>(out tabs)
					.Horizontal()
					.Spacing(1)
					.Pivot(0.5f, 1f)
					.Anchor(UIAnchor.TopCenter)
					.Height(29)
				.Finish()
				.Add<Layout>(out talents)
					.Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
					.FlexibleHeight(0)
					.OpenStyle(StyleSheet.StaffTitle)
						.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>()
								.Text(SS.Get("talents"))
								.Alignment(TextAlignmentOptions.Midline)
								.Margin(0, 0, 22, 2)
								.FlexibleHeight(0)
							.Finish()
						.CloseStyle()
					.CloseStyle()
					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>()
							.FixedHeight(1)
						.Finish()
					.CloseStyle()
					.Add<Layout>(out talentsContainer)
						.Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
						.Padding(0, 0, 11, 10)
						.FlexibleHeight(0)
					.Finish()
				.Finish()
				.Add<Layout>(out roles)
					.Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
					.FlexibleHeight(0)
					.Add<Layout>()
							.Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
							.ChildAlignment(TextAnchor.LowerCenter)
							.Padding(0,0,0,2)
							.Height(42)
							.OpenStyle(StyleSheet.StaffTitle)
							.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>()
									.Text(SS.Get("skills"))
									.Alignment(TextAlignmentOptions.Left)
									.FlexibleWidth(1)
									.Height(33)
							.Finish()
							.CloseStyle()
							.CloseStyle()
							.OpenStyle(StyleSheet.StaffSalaryInWindow)
							.Add<TextWrapper>(out salaryText)
									.Alignment(TextAlignmentOptions.Right)
									.FlexibleWidth(1)
									.Height(33)
							.Finish()
							.CloseStyle()
					.Finish()
					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>()
							.FixedHeight(1)
						.Finish()
					.CloseStyle()
					.Add<Layout>(out skillBarContainer)
						.Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
						.Padding(0, 0, 11, 10)
						.Spacing(2)
						.FlexibleHeight(0)
					.Finish()
					.OpenStyle(StyleSheet.ZoneButton)
						.Add<ZoneButton>(out zoneButton).Margin(4).FlexibleWidth(1).Height(50)
					.Finish()
					.CloseStyle()
					.OpenStyle(StyleSheet.FireButton)
						.Add<Layout>()
							.Horizontal()
							.ScaledSpacing(20)
							.Padding(0,0,11,10)
							.OpenStyle(StyleSheet.CurrentTaskText)
								.Add<TextWrapper>(out itemText)
									.Alignment(TextAlignmentOptions.MidlineLeft)
									.PreferredWidth(158)
									.PreferredHeight(0)
								.Finish()
							.CloseStyle()
							.Add<Layout>()
								.Vertical()
								.ChildAlignment(TextAnchor.MiddleCenter)
								.DisableChildForceExpandHeight().DisableChildForceExpandWidth()
								.Height(60)
								.OpenStyle(StyleSheet.CancelButton)
									.Add<FlatTextButton>(out cancelButton)
										.Text(SS.Get("cancel"))
										.OnClick(CancelTask)
										.Height(29)
										.Width(80)
									.Finish()
								.CloseStyle()
								.Add<Spacer>().Height(2).Finish()
								.Add<FlatTextButton>()
									.Text(SS.Get("fire"))
									.OnClick(Fire)
									.Height(29)
									.Width(80)
								.Finish()
							.Finish()
						.Finish()
					.CloseStyle()
					.Add<FlatTextButton>(out levelUp)
						.Text("LEVEL UP")
						.OnClick(LevelUp)
						.FlexibleWidth(1)
						.Height(20)
					.Finish()
				.Finish()
				.Add<Layout>(out advanced)
					.Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
					.FlexibleHeight(0)
					.OpenStyle(StyleSheet.StaffTitle)
						.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>()
								.Text(SS.Get("disallowedTitle"))
								.Alignment(TextAlignmentOptions.Midline)
								.Margin(0, 0, 22, 2)
								.FlexibleHeight(0)
							.Finish()
						.CloseStyle()
					.CloseStyle()
					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>()
							.FixedHeight(1) // this sets the height of the horizontal line under DISALLOWED TASKS text
						.Finish()
					.CloseStyle()
					.Add<TaskFilterGrid>(out taskFilterGrid)
						.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 6)
						.CellSize(43, 43) // 6 columns, size of each icon in the xy dimension
					.Finish()
					.OpenStyle(StyleSheet.StaffTitle)
						.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>()
								.Text(SS.Get("disallowedSkillTitle"))
								.Alignment(TextAlignmentOptions.Midline)
								.Margin(0,0,22,2)
								.FlexibleHeight(0)
							.Finish()
						.CloseStyle()
					.CloseStyle()
					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>()
							.FixedHeight(1) // this sets the height of the horizontal line under DISALLOWED SKILL TYPE
						.Finish()
					.CloseStyle()
					.Add<Layout>(out feedingSkills)
						.Horizontal()
						.Add<TextWrapper>()
							.Text(SS.Get("feeding"))
							.Alignment(TextAlignmentOptions.MidlineLeft)
							.Width(82)
						.Finish()
						.Add<TaskFilterGrid>(out taskFilterGridFeeding)
							.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4)
							.CellSize(43, 43)
						.Finish()
					.Finish()
					.Add<Layout>(out fixingSkills)
						.Horizontal()
						.Add<TextWrapper>()
							.Text(SS.Get("fixing"))
							.Alignment(TextAlignmentOptions.MidlineLeft)
							.Width(82)
						.Finish()
						.Add<TaskFilterGrid>(out taskFilterGridFixing)
							.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4)
							.CellSize(43, 43)
						.Finish()
					.Finish()
					.Add<Layout>(out talkingSkills)
						.Horizontal()
						.Add<TextWrapper>()
							.Text(SS.Get("talking"))
							.Alignment(TextAlignmentOptions.MidlineLeft)
							.Width(82)
						.Finish()
						.Add<TaskFilterGrid>(out taskFilterGridTalking)
							.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4)
							.CellSize(43, 43)
						.Finish()
					.Finish()
					.Add<Layout>(out cleaningSkills)
						.Horizontal()
						.Add<TextWrapper>()
							.Text(SS.Get("cleaning"))
							.Alignment(TextAlignmentOptions.MidlineLeft)
							.Width(82)
						.Finish()
						.Add<TaskFilterGrid>(out taskFilterGridCleaning)
							.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4)
							.CellSize(43, 43)
						.Finish()
					.Finish()
					.Add<Layout>(out giftShopSkills)
						.Horizontal()
						.Add<TextWrapper>()
							.Text(SS.Get("giftShop"))
							.Alignment(TextAlignmentOptions.MidlineLeft)
							.Width(82)
						.Finish()
						.Add<TaskFilterGrid>(out taskFilterGridGiftShop)
							.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4)
							.CellSize(43, 43)
						.Finish()
					.Finish()
					.OpenStyle(StyleSheet.StaffTitle)
						.OpenStyle(StyleSheet.StaffSubTitle)
							.Add<TextWrapper>(out accessoryTitle)
								.Text(SS.Get("accessoryTitle"))
								.Alignment(TextAlignmentOptions.Midline)
								.Margin(0, 0, 22, 2)
								.FlexibleHeight(0)
							.Finish()
						.CloseStyle()
					.CloseStyle()
					.OpenStyle(StyleSheet.MiniTitle)
						.Add<BackgroundImage>(out accessoryUnderline)
							.FixedHeight(1) // this sets the height of the horizontal line under ACCESSORIES
						.Finish()
					.CloseStyle()
					.Add<AccessoryGrid>(out accessoryGrid)
						.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 6)
						.CellSize(43, 43) // 6 columns, size of each icon in the xy dimension
					.Finish()
					.Add<Spacer>().Height(10).Finish()
				.Finish()
			.Finish();

			// The skill bar pool starts empty and is filled on demand in UpdateValues.
			skillBars = new List<ToggleSkillBarLevelUp>();

			// The level-up button is a debug action and is hidden otherwise.
			if(!Parameters.values.showDebugInfo){
				levelUp.gameObject.SetActive(false);
			}


			// Tab order gives the indices skills 0, talents 1 and advanced 2, and openOnTab
			// depends on that order.
			OpenStyle(StyleSheet.WindowTabs);
			tabs.AddTextTab(SS.Get("skills"), roles).AddTextTab(SS.Get("talents"), talents).AddTextTab(SS.Get("advanced"), advanced);
			CloseStyle();
			tabs.SelectTab(0);
			// Requires the parent transform to carry an ObjectWindow; the OpenOnAdvanced event
			// then calls OpenOnAdvanced here.
			rectTransform.parent.GetComponent<ObjectWindow>().RegisterDo(this, Events.OpenOnAdvanced, OpenOnAdvanced);
		}

		public override void Style(){
			base.Style();
		}

		public void UpdateValues(ObjectData cachedObject){
			if(cachedObject.staff != null){
				var resetTab = false;
				// The tab is reset only when a different object is shown, so refreshes of the same
				// staff member keep the tab the player chose.
				if(currentStaffMember != cachedObject){
					resetTab = true;
					currentStaffMember = cachedObject;
				}
				// Base values, bonus amounts and bonus notes are copied for each talent key, so
				// the render delegate works from these copies.
				Dictionary<string,int> talentValues = new Dictionary<string,int>();
				Dictionary<string,int> talentBonuses = new Dictionary<string,int>();
				Dictionary<string,string> bonusNotes = new Dictionary<string,string>();
				foreach(string key in currentStaffMember.staff.talents.Keys){
					talentValues[key] = currentStaffMember.staff.talents[key];
					talentBonuses[key] = currentStaffMember.staff.GetTalentBonus(key);
					bonusNotes[key] = currentStaffMember.staff.GetTalentBonusNotes(key);
				}
				// now sort talent names
				List<string> talentNamesSorted = new List<string>( talentValues.Keys );
				// Sorted by StaffDesign.OrderOfTalents, so every talent name must be a key there
				// or the lookup throws.
				talentNamesSorted.Sort(
					delegate(string a, string b) {
						return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
					}
				);


				// now skills
				Dictionary<string, int> skillValues = new Dictionary<string, int>();
				Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
				Dictionary<string, string> skillTooltips = new Dictionary<string, string>();
				// Skills are listed from the priorities keys, so every priority key must also be a
				// key of skills.
				foreach(string skill in cachedObject.staff.priorities.Keys){
					skillValues[skill] = cachedObject.staff.skills[skill];
					skillPriorities[skill] = cachedObject.staff.priorities[skill];
					skillTooltips[skill] = StaffDesign.GetSkillTooltip( skill, skillValues, talentValues, talentBonuses, cachedObject );
				}
				skillNamesSorted.Clear();
				skillNamesSorted.AddRange( skillValues.Keys );
				// Sorted the same way through StaffDesign.OrderOfSkills, which must contain every
				// skill name.
				skillNamesSorted.Sort(
					delegate(string a, string b) {
						return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
					}
				);


				// The zone button is set directly, not inside the render delegate.
				zoneButton.SetStaffObject(cachedObject);
				// The activity text, name and salary are read here, so the delegate shows the
				// values taken at this moment.
				string itemString = currentStaffMember.staff.GetCurrentlyString();
				string staffName = currentStaffMember.name;
				bool hasTask = false;
				// hasTask needs both a taskfinder and a current task, and it decides whether the
				// cancel button is visible.
				if(currentStaffMember.taskfinder != null && currentStaffMember.taskfinder.currentTask != null){
					hasTask = true;
				}
				int salary = cachedObject.staff.salary;

				// setup filters
				taskFilterGrid.SetupForStaff( currentStaffMember, null );
				taskFilterGridFeeding.SetupForStaff( currentStaffMember, "feeding" );
				taskFilterGridFixing.SetupForStaff( currentStaffMember, "fixing" );
				taskFilterGridTalking.SetupForStaff( currentStaffMember, "talking" );
				taskFilterGridCleaning.SetupForStaff( currentStaffMember, "cleaning" );
				taskFilterGridGiftShop.SetupForStaff( currentStaffMember, "giftShop" );

				// A category row is shown only if its grid has at least one entry and the staff
				// member has that skill.
				bool showFeeding = taskFilterGridFeeding.AtLeastOne() &&  currentStaffMember.staff.skills.ContainsKey( "feeding" );
				bool showFixing = taskFilterGridFixing.AtLeastOne() &&  currentStaffMember.staff.skills.ContainsKey( "fixing" );
				bool showTalking = taskFilterGridTalking.AtLeastOne() &&  currentStaffMember.staff.skills.ContainsKey( "talking" );
				bool showCleaning = taskFilterGridCleaning.AtLeastOne() &&  currentStaffMember.staff.skills.ContainsKey( "cleaning" );
				bool showGiftShop = taskFilterGridGiftShop.AtLeastOne() &&  currentStaffMember.staff.skills.ContainsKey( "giftShop" );

				// accessories
				if(ModelThread.model.IsAccessoriesPresent()){
					accessoryGrid.SetupForStaff(currentStaffMember);
				}

				// ui
				RenderThread.Do(id, delegate{
					// openOnTab is used once: after it is selected it returns to 0, so later new
					// members open on the skills tab.
					if(resetTab){
						tabs.SelectTab(openOnTab);
						openOnTab = 0;
					}

					gameObject.SetActive(true);
					// Loops to the larger of the name count and the pool size, so missing bars are
					// created and surplus ones hidden. With 5 talents and 7 bars, bars 0 to 4 are
					// filled and bars 5 and 6 are hidden.
					for(int i=0;i<Mathf.Max(talentNamesSorted.Count, talentBars.Count);i++){ // for each talent
						if(talentNamesSorted.Count > i){
							if(talentBars.Count <= i){
								// New bars are built under the Global, GameUI and TalentBar
								// styles, closed in matching order, with a maximum of 10.
								OpenStyle(StyleSheet.Global); OpenStyle(StyleSheet.GameUI); OpenStyle(StyleSheet.TalentBar);
								SkillBar newtalent;
								talentsContainer.Add<SkillBar>(out newtalent).Max(10).Finish();
								talentBars.Add(newtalent);
								CloseStyle(); CloseStyle(); CloseStyle();
							}
							talentBars[i].gameObject.SetActive(true);
							string talentName = talentNamesSorted[i];
							// The bar shows base plus bonus, and the bonus is also passed on its
							// own. Every talent tooltip includes the staff name and the fitness
							// speed percent, so the talents must include a fitness key or the
							// lookup throws.
							talentBars[i].Value(talentValues[talentName] + talentBonuses[talentName], talentBonuses[talentName]).Label(SS.Get(talentName)).Tooltip(SS.Get(talentName + ".tooltip", staffName, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"] + talentBonuses["fitness"]).ToPercent()) + bonusNotes[talentName]);
						}else{
							talentBars[i].gameObject.SetActive(false);
						}
					}
					// Same create, reuse and hide pattern as the talent loop, using the SkillBar
					// style.
					for(int i=0;i<Mathf.Max(skillNamesSorted.Count, skillBars.Count);i++){ // for each skill
						if(skillNamesSorted.Count > i){
							if(skillBars.Count <= i){
								OpenStyle(StyleSheet.Global); OpenStyle(StyleSheet.GameUI); OpenStyle(StyleSheet.SkillBar);
								ToggleSkillBarLevelUp newskill;
								skillBarContainer.Add<ToggleSkillBarLevelUp>(out newskill).Max(10).Finish();
								skillBars.Add(newskill);
								CloseStyle(); CloseStyle(); CloseStyle();
							}
							skillBars[i].gameObject.SetActive(true);
							string skillName = skillNamesSorted[i];
							// SetupToggle gets the staff object, the skill's priority and its
							// name.
							skillBars[i].Value(skillValues[skillName]).Label(SS.Get(skillName)).SetupToggle(cachedObject, skillPriorities[skillName], skillName).Tooltip(skillTooltips[skillName]);
						}else{
							skillBars[i].gameObject.SetActive(false);
						}
					}
					salaryText.Text(Utility.GetMoneyString(salary, 1) + SS.Get("perDay"));
					itemText.Text(itemString);
					cancelButton.gameObject.SetActive(hasTask);

					feedingSkills.gameObject.SetActive(showFeeding);
					fixingSkills.gameObject.SetActive(showFixing);
					talkingSkills.gameObject.SetActive(showTalking);
					cleaningSkills.gameObject.SetActive(showCleaning);
					giftShopSkills.gameObject.SetActive(showGiftShop);

					// The accessory parts are only ever hidden here; nothing in this method shows
					// them again.
					if(!ModelThread.model.IsAccessoriesPresent()){
						accessoryTitle.gameObject.SetActive(false);
						accessoryUnderline.gameObject.SetActive(false);
						accessoryGrid.gameObject.SetActive(false);
					}
				});
			}else{
				RenderThread.Do(id, delegate{
					gameObject.SetActive(false);
				});
			}
		}

		/// <summary>
		/// Only opens a confirmation dialog; the staff member is removed only when the dialog's
		/// fire button is pressed.
		/// </summary>
		private void Fire(){
			ModelThread.Do(delegate {
				if (currentStaffMember != null)
				{
					ObjectData localCache = currentStaffMember; // just to be extra-extra careful, hold on to this in case they hit Sack more than once

					RenderThread.Do(delegate {
						// The dialog is built on RenderThread under three styles that are closed
						// after Finish. It is stored in gameUI.dialog so FadeIn can reach it.
						UIKit.OpenStyle(StyleSheet.Global);UIKit.OpenStyle(StyleSheet.MainMenu);UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
						SingletonPrefab<Backbone>.instance.gameUI.Add<ConfirmationDialog>(out SingletonPrefab<Backbone>.instance.gameUI.dialog)
							.Title(SS.Get("confirmFireTitle"))
							.Text(SS.Get("confirmFireText"))
							.FlatTextButton(SS.Get("cancel"), null, false)
							.FlatTextButton(SS.Get("fire"), delegate
							{
								// On confirm, the availability tick is the fire period plus the
								// current tick: a period of 100 at tick 500 gives 600. The task
								// item and accessory are returned before the object leaves the
								// world and the staff manager.
								ModelThread.Do(delegate
								{
									localCache.staff.experience = 0;
									localCache.model.playerData.logManager.RemoveLevelUpMessage(localCache);
									localCache.staff.availableAgainOnTick = ModelThread.model.gameParameters.GetFirePeriod() + ModelThread.model.tickNumber;
									ItemData.ReturnItemOfClass(localCache, "taskItem");
									ItemData.ReturnItemOfClass(localCache, "accessory");
									localCache.RemoveFromGameWorld(true);
									localCache.model.playerData.staffManager.RemoveStaff(localCache);
								});
								// The dialog reference is cleared immediately, without waiting for
								// the queued model work.
								SingletonPrefab<Backbone>.instance.gameUI.dialog = null;
							}, true)
						.Finish();
						UIKit.CloseStyle();UIKit.CloseStyle();UIKit.CloseStyle();
						UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
					});
				}
			});
		}

		/// <summary>
		/// With no staff member selected, nothing happens.
		/// </summary>
		private void CancelTask(){
			ModelThread.Do(delegate {
				if (currentStaffMember != null)
				{
					// The cancel button is visible only when the last UpdateValues found a task,
					// which requires a non-null taskfinder.
					currentStaffMember.taskfinder.TryUnassignTask();
					ItemData.ReturnItemOfClass(currentStaffMember, "taskItem");
				}
			});
		}

		/// <summary>
		/// Debug action; the button is hidden unless debug info is on.
		/// </summary>
		private void LevelUp(){
			ModelThread.Do(delegate {
				if (currentStaffMember != null){
					currentStaffMember.staff.experience = 1;
					currentStaffMember.staff.GenerateLevelUpMessageIfNotAlready();
				}
			});
		}

		/// <summary>
		/// Once currentStaffMember is cleared, the next UpdateValues treats any staff member as new
		/// and applies openOnTab. Until then, button presses do nothing.
		/// </summary>
		public void PostDismiss()
		{
			ModelThread.Do(delegate {
				currentStaffMember = null;
			});
		}

		/// <summary>
		/// Only records the request; UpdateValues switches the tab the next time it shows a new
		/// staff member.
		/// </summary>
		private void OpenOnAdvanced(){
			openOnTab = 2;
		}
	}
}
