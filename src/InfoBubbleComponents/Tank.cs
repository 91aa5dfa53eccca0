/*
 * Decides which information bubbles a tank shows, and defines what each bubble displays.
 * EvaluateRequiredBubbles first reads the tank's water pool, air pool, system node and hosted
 * animals to compute warning flags. It then hands a closure to RenderThread.Do. For each bubble
 * type, that closure adds the bubble if its condition holds and the key is not yet in
 * infoBubbleByKey, and otherwise asks the manager to remove that type. Conditions also depend on
 * the current mouse tool and on the manager's always-on and always-off toggles. Each Add method
 * registers callbacks that recompute icon, text and tooltip from the model for the object they
 * receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InfoBubbleComponents {
public class Tank : AbstractInfoBubbleComponent {
	public static string specName = "tank";

	/// <summary>
	/// infoBubbleByKey is the dictionary this component writes new bubbles into and checks before
	/// adding, so an existing bubble keeps the callbacks and captured values it was created with.
	/// </summary>
	public Tank(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {
	} 

	/// <summary>
	/// Works in two phases. The first reads model data into local flags. The second passes a
	/// closure to RenderThread.Do that captures those flags and only adds or removes bubbles. Every
	/// bubble type in the second phase goes through the same if-add/else-remove pattern, so each
	/// call brings the set of bubbles up to date rather than appending to it.
	/// </summary>
	public override void EvaluateRequiredBubbles(ObjectData cachedObject) {

		// The water pool and node are dereferenced without null checks below, whereas the air pool
		// may be null and is checked before use.
		SystemPool systemPool = cachedObject.model.systemManager.GetPoolByNodeObject(cachedObject);
		SystemNode systemNode = cachedObject.model.systemManager.GetNode(cachedObject);
		SystemPoolAir systemPoolAir = cachedObject.model.systemManagerAir.GetPoolByNodeObject(cachedObject);
		// biosize above volume forces the capacity bubble on regardless of tool or warning
		// settings.
		bool overCapacity = systemNode.biosize > systemNode.volume;
		// -1 means there is no health value to report, and the mood check below skips it.
		int lowestHealth = cachedObject.hosting.GetLowestHealth();
		// Each flag is set by the first hosted animal that fails the matching requirement and
		// stays set, so one failing animal is enough to raise a warning for the whole tank.
		bool lowWaterQuality = false;
		bool lowHeating = false;
		bool lowChilling = false;
		bool lowSuperchilled = false;
		bool tooSuperchilled = false;
		bool lowAcid = false;
		bool lowAlkaline = false;
		bool tooMuchAcid = false;
		bool tooMuchAlkaline = false;
		bool lowAirConditioning = false;
		bool lowLighting = false;
		bool lowLand = false;
		bool lowAbyssal = false;
		Dictionary<string, bool> aquascapingDataValues = new Dictionary<string, bool>();

		HashSet<string> missingFood = new HashSet<string>();
		HashSet<string> alreadyCheckedFoods = new HashSet<string>();
		// When care requirements are disabled, all the animal-based flags stay false and every
		// aquascaping flag is forced to false in the else branch.
		if (!AnimalStats.IsCareRequirementsDisabled()) {
			foreach (ObjectData objectData in cachedObject.hosting.GetObjectsHostedOnMe()) {
				if (objectData.animal != null) {
					AnimalStats animalStats = objectData.animal.GetAnimalStats();

					// The pool quality is rounded before the comparison, so 69.6 counts as 70 and
					// meets a requirement of 70.
					if (!lowWaterQuality && Mathf.RoundToInt(systemPool.currentWaterQuality) < objectData.animal.GetRequiredWaterQuality()) {
						lowWaterQuality = true;
					}

					// heatChill is signed, with positive values as heating. A tropical animal
					// needs heatChill of at least the pool volume: with volume 100, a heatChill of
					// 80 sets lowHeating.
					if (!lowHeating && objectData.animal.IsTropical() && systemPool.heatChill < systemPool.volume) {
						lowHeating = true;
					}

					// Chilling is the negated heatChill. With volume 100, a heatChill of -60 gives
					// 60 < 100 and flags a coldwater animal, while -150 satisfies it.
					if (!lowChilling && animalStats.isColdwater != null && animalStats.isColdwater.canLiveInColdwater && -systemPool.heatChill < systemPool.volume) {
						lowChilling = true;
					}

					// The superchilled threshold is twice the volume. With volume 100 and
					// heatChill -150, an animal that lives only in superchilled water is flagged
					// as low (150 < 200). With heatChill -250, an animal that has coldwater stats
					// but cannot live superchilled is flagged as too cold.
					if (ModelThread.model.IsSuperchilledPresent()) {
						// Animals that can also live in ordinary coldwater are excluded here, so
						// they are judged only by the lowChilling test.
						if (!lowSuperchilled && animalStats.isColdwater != null && animalStats.isColdwater.canLiveInSuperchilled && !animalStats.isColdwater.canLiveInColdwater && -systemPool.heatChill < (systemPool.volume * 2)) {
							lowSuperchilled = true;
						}

						if (!tooSuperchilled && animalStats.isColdwater != null && !animalStats.isColdwater.canLiveInSuperchilled && -systemPool.heatChill >= (systemPool.volume * 2)) {
							tooSuperchilled = true;
						}
					}
					
					// The four pH flags are checked in this order, and each later one is skipped
					// once an earlier "too much" flag is set. A failing animal that tolerates
					// Neutral but not Acidic sets tooMuchAcid, and from then on no animal can set
					// tooMuchAlkaline, lowAcid or lowAlkaline. An animal processed before that
					// point may already have set lowAcid or lowAlkaline.
					if (animalStats.ph != null) {
						if (!tooMuchAcid && !animalStats.ph.IsFullyMet(objectData) && animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Neutral) && !animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Acidic)) {
							tooMuchAcid = true;
						}

						// Reached only when no animal has set tooMuchAcid, so at most one of the
						// two "too much" flags is ever true.
						if (!tooMuchAlkaline && !tooMuchAcid && !animalStats.ph.IsFullyMet(objectData) && animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Neutral) && !animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Alkaline)) {
							tooMuchAlkaline = true;
						}

						// Requires the animal to list Acidic as acceptable. An animal accepting
						// both Acidic and Alkaline with an unmet pH sets both lowAcid and
						// lowAlkaline.
						if (!lowAcid && !tooMuchAcid && !tooMuchAlkaline && !animalStats.ph.IsFullyMet(objectData) && animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Acidic)) {
							lowAcid = true;
						}

						if (!lowAlkaline && !tooMuchAcid && !tooMuchAlkaline && !animalStats.ph.IsFullyMet(objectData) && animalStats.ph.canLiveIn.Contains(AnimalStats.Ph.Alkaline)) {
							lowAlkaline = true;
						}
					}

					// Air conditioning uses the same negated sign convention as chilling,
					// comparing -airHeatChill with airVolume. It only applies when the tank
					// belongs to an air pool.
					if (systemPoolAir != null && !lowAirConditioning && animalStats.airConditioned != null && -systemPoolAir.airHeatChill < systemPoolAir.airVolume) {
						lowAirConditioning = true;
					}
				}
			}

			// The lighting flag is the negation of the tank's own sufficiency check.
			lowLighting = !cachedObject.tank.IsSufficientlyLit();
			cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesPlant, TankData.CountHowManyPlant);
			cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesRock, TankData.CountHowManyRock);
			cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesCave, TankData.CountHowManyCave);

			// A tank's land capacity can vary per object, so it is queried with both the model and
			// the tank object.
			int landVolume = cachedObject.GetSpec().tank.GetLandCapacity(cachedObject.model, cachedObject);
			// Example: with capacity 6 and hosted animals using 4 and 3, the usage of 7 exceeds 6
			// and sets lowLand.
			lowLand = cachedObject.tank.GetLandUsageOfAllChildren() > landVolume;

			// Only abyssal tanks that are currently broken down raise this flag.
			lowAbyssal = cachedObject.tank.IsAbyssal() && cachedObject.Get<bool>(Events.IsBrokenDown);

			// Every aquascaping data set gets an entry, true meaning unsatisfied. Sets whose DLC
			// is absent are stored as false, so the render-phase loop can index the dictionary for
			// every set without a missing key.
			foreach (var dataSet in Type.aquascapingDataSets) {
				if (ModelThread.model.IsDLCPresent(dataSet.dlc)) {
					aquascapingDataValues[dataSet.type] = !cachedObject.tank.IsAquascapingSatisfied(dataSet.GetReq, dataSet.GetHowMany);
				}
				else {
					aquascapingDataValues[dataSet.type] = false;
				}
			}

			foreach (ObjectData objectData in cachedObject.hosting.GetObjectsHostedOnMe()) {
				if (objectData.animal != null) {
					string food = objectData.animal.GetFoodType();
					if (food != null && !alreadyCheckedFoods.Contains(food)) {
						alreadyCheckedFoods.Add(food);
						missingFood.Add(food);
						foreach (ObjectData objectData2 in cachedObject.model.CycleObjectsByHasSpec("itemBox")) {
							if (ItemData.DoesHostHaveItem(objectData2, food) && objectData2.inGameWorld) {
								missingFood.Remove(food);
								break;
							}
						}
					}
				}
			}
		}
		else {
			foreach (var dataSet in Type.aquascapingDataSets) {
				aquascapingDataValues[dataSet.type] = false;
			}
		}

		// showPoints is true only if at least one summed value is positive. A tank without a point
		// generator, or with all sums zero or negative, never shows the points bubble.
		PointValueSet pointSums = cachedObject.pointGenerator == null ? null : cachedObject.pointGenerator.GetPointSums();
		bool showPoints = false;
		if (pointSums != null) {
			foreach (float value in pointSums.Values) {
				if (value > 0) {
					showPoints = true;
					break;
				}
			}
		}

		RenderThread.Do(() => {
			// Operator precedence groups this as (mobile animal held by the tool and warnings not
			// forced off) or over capacity or size bubbles forced on. Over-capacity therefore
			// shows the bubble even when warnings are off.
			if (ToolSpecSatisfies(spec => spec.animal != null && spec.immobile == null) && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff || overCapacity || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn) {
				if (!infoBubbleByKey.ContainsKey(Type.Capacity)) {
					AddCapacity();
				}
			}
			else {
				manager.RemoveType(Type.Capacity);
			}

			// The land bubble needs the land feature, warnings not forced off and a positive land
			// capacity. It then also needs overflowing land usage, a held item whose animal stats
			// occupy land, or size bubbles forced on. The capacity is re-read from
			// ModelThread.model inside the closure.
			if (ModelThread.model.IsLandPresent() && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (cachedObject.GetSpec().tank.GetLandCapacity(ModelThread.model, cachedObject) > 0) && (lowLand || ToolSpecSatisfies(spec => {
					AnimalStats stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
					return stats != null && stats.occupiesLand != null;
				}) || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn)) {
				if (!infoBubbleByKey.ContainsKey(Type.LandCapacity)) {
					AddLand();
				}
			}
			else {
				manager.RemoveType(Type.LandCapacity);
			}

			// Perch has no overflow flag, so the bubble appears only for a held perch-occupying
			// animal or forced size bubbles, and only in tanks with positive perch capacity.
			if (ModelThread.model.IsPerchPresent() && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolSpecSatisfies(spec => {
					AnimalStats stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
					return stats != null && stats.occupiesPerch != null;
				}) || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn) && cachedObject.GetSpec().tank.GetPerchCapacity(ModelThread.model) > 0) {
				if (!infoBubbleByKey.ContainsKey(Type.PerchCapacity)) {
					AddPerch();
				}
			}
			else {
				manager.RemoveType(Type.PerchCapacity);
			}

			// With care requirements disabled, this whole block is skipped, so none of these
			// bubble types is added or removed by this call.
			if (!AnimalStats.IsCareRequirementsDisabled()) {
				// Equipment bubbles appear only while the current tool holds a spec with a nonzero
				// value of that chemistry property. With no tool, ToolSpecSatisfies returns false
				// and the bubble is removed.
				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.mechanical != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.Mechanical)) {
						AddMechanical();
					}
				}
				else {
					manager.RemoveType(Type.Mechanical);
				}

				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.skimming != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.Skimming)) {
						AddSkimming();
					}
				}
				else {
					manager.RemoveType(Type.Skimming);
				}

				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.nitrateReacting != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.NitrateReacting)) {
						AddNitrateReacting();
					}
				}
				else {
					manager.RemoveType(Type.NitrateReacting);
				}

				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.uvSterilising != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.UV)) {
						AddUV();
					}
				}
				else {
					manager.RemoveType(Type.UV);
				}

				// Mood shows only for a real health value (not -1) that is below the configured
				// threshold, and never when warnings are forced off.
				if (!SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && lowestHealth != -1 && lowestHealth < Parameters.values.showMoodBubbleThreshold) {
					if (!infoBubbleByKey.ContainsKey(Type.Mood)) {
						AddMood();
					}
				} else {
					manager.RemoveType(Type.Mood);
				}

				// Low water quality is shown with no tool, or while holding equipment with any
				// positive filtering property, so placing a filter shows what it must fix.
				if (lowWaterQuality && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && (spec.chemistry.mechanical > 0 || spec.chemistry.skimming > 0 || spec.chemistry.nitrateReacting > 0 || spec.chemistry.uvSterilising > 0)))) {
					if (!infoBubbleByKey.ContainsKey(Type.WaterQuality)) {
						AddWaterQuality();
					}
				} else {
					manager.RemoveType(Type.WaterQuality);
				}

				// Precedence groups this as (lowHeating, warnings on and no tool) or holding a
				// heating spec. Holding a heater shows the bubble whatever the flags or the
				// warning setting.
				if (lowHeating && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.heating != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.Heating)) {
						AddHeating();
					}
				} else {
					manager.RemoveType(Type.Heating);
				}

				// Superchilled warnings take priority. The chilling bubble is evaluated only when
				// neither superchilled flag is set, or when warnings are forced off, which also
				// suppresses the superchilled bubbles. Otherwise it is removed.
				if (!lowSuperchilled && !tooSuperchilled || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff) {
					if (lowChilling && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.chilling != 0)) {
						if (!infoBubbleByKey.ContainsKey(Type.Chilling)) {
							AddChilling();
						}
					} else {
						manager.RemoveType(Type.Chilling);
					}
				} else {
					manager.RemoveType(Type.Chilling);
				}

				if (lowSuperchilled && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.chilling != 0))) {
					if (!infoBubbleByKey.ContainsKey(Type.Superchilled)) {
						AddSuperchilled();
					}
				} else {
					manager.RemoveType(Type.Superchilled);
				}

				// The too-superchilled warning stays visible with no tool and also with the delete
				// and move tools.
				if (tooSuperchilled && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolIsTool(DeleteTool.instance) || ToolIsTool(MoveTool.instance))) {
					if (!infoBubbleByKey.ContainsKey(Type.TooSuperchilled)) {
						AddTooSuperchilled();
					}
				} else {
					manager.RemoveType(Type.TooSuperchilled);
				}

				// Precedence: (lowAcid, warnings on and no tool) or holding a spec with positive
				// acid. lowAcid is passed in so the text colour knows whether animals need acid,
				// and that value is fixed for as long as the bubble exists.
				if (lowAcid && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.GetAcid(ModelThread.model) > 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.LowAcid)) {
						AddAcid(lowAcid);
					}
				} else {
					manager.RemoveType(Type.LowAcid);
				}

				if (tooMuchAcid && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolIsTool(DeleteTool.instance) || ToolIsTool(MoveTool.instance))) {
					if (!infoBubbleByKey.ContainsKey(Type.TooMuchAcid)) {
						AddTooMuchAcid();
					}
				} else {
					manager.RemoveType(Type.TooMuchAcid);
				}

				// Mirrors the acid case for alkaline: a held spec with positive alkaline output
				// shows the bubble on its own.
				if (lowAlkaline && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.GetAlkaline(ModelThread.model) > 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.LowAlkaline)) {
						AddAlkaline(lowAlkaline);
					}
				} else {
					manager.RemoveType(Type.LowAlkaline);
				}

				if (tooMuchAlkaline && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolIsTool(DeleteTool.instance) || ToolIsTool(MoveTool.instance))) {
					if (!infoBubbleByKey.ContainsKey(Type.TooMuchAlkaline)) {
						AddTooMuchAlkaline();
					}
				} else {
					manager.RemoveType(Type.TooMuchAlkaline);
				}
				
				if (lowLighting && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.light != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.Lighting)) {
						AddLighting();
					}
				} else {
					manager.RemoveType(Type.Lighting);
				}

				if (lowAirConditioning && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.GetAirConditioning(ModelThread.model) != 0)) {
					if (!infoBubbleByKey.ContainsKey(Type.LowAirConditioning)) {
						AddAirConditioning();
					}
				} else {
					manager.RemoveType(Type.LowAirConditioning);
				}

				// The abyssal warning depends on no tool-held spec and shows only with no tool.
				if (lowAbyssal && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()) {
					if (!infoBubbleByKey.ContainsKey(Type.LowAbyssal)) {
						AddAbyssal();
					}
				} else {
					manager.RemoveType(Type.LowAbyssal);
				}

				// The lambda captures dataSet from this iteration. A held item whose animal stats
				// give a positive count for this aquascaping type shows the bubble even when the
				// tank is satisfied.
				foreach (var dataSet in Type.aquascapingDataSets) {
					if (aquascapingDataValues[dataSet.type] && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() || ToolSpecSatisfies(spec => dataSet.GetHowMany(spec.Get<AnimalStats>(Events.GetAnimalStats), null, true) > 0)) {
						if (!infoBubbleByKey.ContainsKey(dataSet.type)) {
							AddAquascaping(dataSet.type, dataSet.GetReq, dataSet.GetHowMany);
						}
					} else {
						manager.RemoveType(dataSet.type);
					}
				}
			}

			// Points appear only when some sum is positive and either an animal is held by a
			// placing, carrying or pipe tool, or point bubbles are forced on.
			if (showPoints && ((ToolHasSpec("animal")) || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn)) {
				if (!infoBubbleByKey.ContainsKey(Type.Points)) {
					AddPoints();
				}
			} else {
				manager.RemoveType(Type.Points);
			}

			// The view-rate bubble follows only the manager's toggle and ignores tools and
			// warnings.
			if (SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.viewRateOn) {
				if (!infoBubbleByKey.ContainsKey(Type.ViewRate)) {
					AddViewRate();
				}
			} else {
				manager.RemoveType(Type.ViewRate);
			}
		});
	}
	

	/// <summary>
	/// Identity comparison against singleton tool instances decides which tool is active.
	/// </summary>
	private static bool ToolIsNoTool() {
		return SingletonPrefab<Backbone>.instance.control.currentTool == NoTool.instance;
	}

	private static bool ToolIsTool(MouseTool tool) {
		return SingletonPrefab<Backbone>.instance.control.currentTool == tool;
	}

	/// <summary>
	/// True for the place, carry or pipe-connector tool when the object or spec it holds has the
	/// named spec. Any other tool gives false.
	/// </summary>
	private bool ToolHasSpec(string specName) {
		return SingletonPrefab<Backbone>.instance.control.currentTool == PlaceTool.instance && PlaceTool.instance.CurrentSpecHasSpec(specName) || SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.CurrentSpecHasSpec(specName) || SingletonPrefab<Backbone>.instance.control.currentTool == PipeConnectorTool.instance && PipeConnectorTool.instance.currentObject != null && PipeConnectorTool.instance.currentObject.HasSpec(specName);
	}

	/// <summary>
	/// Applies the predicate to whatever spec the active tool holds. The place tool passes
	/// currentSpec directly, while the carry and pipe-connector tools require a current object. Any
	/// other tool, including no tool, yields false.
	/// </summary>
	private bool ToolSpecSatisfies(Func<ObjectSpec, bool> satisfies) {
		if (SingletonPrefab<Backbone>.instance.control.currentTool == PlaceTool.instance) {
			return satisfies.Invoke(PlaceTool.instance.currentSpec);
		}
		else if (SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.currentObject != null) {
			return satisfies.Invoke(CarryTool.instance.currentObject.GetSpec());
		}
		else if (SingletonPrefab<Backbone>.instance.control.currentTool == PipeConnectorTool.instance && PipeConnectorTool.instance.currentObject != null) {
			return satisfies.Invoke(PipeConnectorTool.instance.currentObject.GetSpec());
		}

		return false;
	}

	/// <summary>
	/// Text is green only when biosize equals the tank's own volume.
	/// </summary>
	private void AddCapacity() {
		infoBubbleByKey[Type.Capacity] = manager.GetInfoBubble(Type.Capacity).SetGetIcon((ObjectData objectData) => {
			return "size_o";
		}).SetGetText((ObjectData objectData) => {
			// If the node lookup or its fields throw, the exception is logged with context and the
			// bubble shows empty text.
			try {
				var node = ModelThread.model.systemManager.GetNode(objectData);
				if (node.biosize == objectData.tank.GetVolume()) {
					return "{0} / {1}".Insert(node.biosize.ToString("0"), node.volume.ToString("0")).SetColor(goodColor);
				} else {
					return "{0} / {1}".Insert(node.biosize.ToString("0"), node.volume.ToString("0"));
				}
			} catch (Exception e) {
				Debug.LogException(new Exception("Tank did not seem to have a system node. Multithread error on removal?", e));
				return string.Empty;
			}
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("capacityHover", objectData.tank.GetVolume());
		});
	}

	private void AddLand() {
		// Text and tooltip each recompute capacity and the summed land use of hosted objects.
		// Objects without animal stats or land occupancy contribute 0.
		infoBubbleByKey[Type.LandCapacity] = manager.GetInfoBubble(Type.LandCapacity).SetGetIcon((ObjectData objectData) => {
			return "land_o";
		}).SetGetText((ObjectData objectData) => {
			int landVolumeCap = objectData.GetSpec().tank.GetLandCapacity(objectData.model, objectData);
			int childrenLandReq = objectData.hosting.GetObjectsHostedOnMe().Sum(child => {
				AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
				return stats != null && stats.occupiesLand != null ? stats.occupiesLand.value : 0;
			});
			// Equal is green, under is uncoloured and over is red. For example, 7 used against 6
			// gives a red "7 / 6".
			if (childrenLandReq == landVolumeCap) {
				return "{0} / {1}".Insert(childrenLandReq, landVolumeCap).SetColor(goodColor);
			} else if (childrenLandReq < landVolumeCap) {
				return "{0} / {1}".Insert(childrenLandReq, landVolumeCap);
			} else {
				return "{0} / {1}".Insert(childrenLandReq, landVolumeCap).SetColor(badColor);
			}
		}).SetGetTooltip((ObjectData objectData) => {
			int landVolumeCap = objectData.GetSpec().tank.GetLandCapacity(objectData.model, objectData);
			int childrenLandReq = objectData.hosting.GetObjectsHostedOnMe().Sum(child => {
				AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
				return stats != null && stats.occupiesLand != null ? stats.occupiesLand.value : 0;
			});
			string tooltip = SS.Get("landBubbleTooltip", landVolumeCap, childrenLandReq);
			// The overflow case appends an extra red line below the base tooltip.
			if (childrenLandReq > landVolumeCap) {
				tooltip += ("\n" + SS.Get("occupiesLandStickerNotMet")).SetColor(badColor);
			}
			return tooltip;
		});
	}

	private void AddPerch() {
		infoBubbleByKey[Type.PerchCapacity] = manager.GetInfoBubble(Type.PerchCapacity).SetGetIcon((ObjectData objectData) => {
			return "perch_o";
		}).SetGetText((ObjectData objectData) => {
			int perchCap = objectData.GetSpec().tank.GetPerchCapacity(objectData.model);
			int childrenPerchReq = objectData.hosting.GetObjectsHostedOnMe().Sum(child => {
				AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
				return stats != null && stats.occupiesPerch != null ? stats.occupiesPerch.value : 0;
			});
			// Unlike land, an overfull perch gets no red colour, only the plain text.
			if (childrenPerchReq == perchCap) {
				return "{0} / {1}".Insert(childrenPerchReq, perchCap).SetColor(goodColor);
			}
			return "{0} / {1}".Insert(childrenPerchReq, perchCap);
		}).SetGetTooltip((ObjectData objectData) => {
			int perchCap = objectData.GetSpec().tank.GetPerchCapacity(objectData.model);
			int childrenPerchReq = objectData.hosting.GetObjectsHostedOnMe().Sum(child => {
				AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
				return stats != null && stats.occupiesPerch != null ? stats.occupiesPerch.value : 0;
			});
			return SS.Get("perchBubbleTooltip", perchCap, childrenPerchReq);
		});
	}

	private void AddMechanical() {
		infoBubbleByKey[Type.Mechanical] = manager.GetInfoBubble(Type.Mechanical).SetGetIcon((ObjectData objectData) => {
			return "mechanical_o";
		}).SetGetText((ObjectData objectData) => {
			return ModelThread.model.systemManager.GetPoolByNodeObject(objectData).mechanical.ToString("0");
		});
	}

	private void AddSkimming() {
		infoBubbleByKey[Type.Skimming] = manager.GetInfoBubble(Type.Skimming).SetGetIcon((ObjectData objectData) => {
			return "skimming_o";
		}).SetGetText((ObjectData objectData) => {
			return ModelThread.model.systemManager.GetPoolByNodeObject(objectData).skimming.ToString("0");
		});
	}

	private void AddNitrateReacting() {
		infoBubbleByKey[Type.NitrateReacting] = manager.GetInfoBubble(Type.NitrateReacting).SetGetIcon((ObjectData objectData) => {
			return "nitrateReacting_o";
		}).SetGetText((ObjectData objectData) => {
			return ModelThread.model.systemManager.GetPoolByNodeObject(objectData).nitrateReacting.ToString("0");
		});
	}

	private void AddUV() {
		infoBubbleByKey[Type.UV] = manager.GetInfoBubble(Type.UV).SetGetIcon((ObjectData objectData) => {
			return "uvSterilising_o";
		}).SetGetText((ObjectData objectData) => {
			return ModelThread.model.systemManager.GetPoolByNodeObject(objectData).uvSterilising.ToString("0");
		});
	}

	/// <summary>
	/// The substitute hook returns the hosted object with the lowest health. The tooltip reads
	/// objectData.animal and objectData.name, and clicking opens a window for the object received.
	/// </summary>
	private void AddMood() {
		infoBubbleByKey[Type.Mood] = manager.GetInfoBubble(Type.Mood).SetGetSubstituteObject((ObjectData objectData) => {
			return objectData.hosting.GetLowestHealthObject();
		}).SetGetModel((ObjectData objectData) => {
			return objectData.specId;
		}).SetGetIcon((ObjectData objectData) => {
			return "risk_of_death";
		}).SetGetIconAnchor((ObjectData objectData) => {
			// Anchor values are passed through unchanged to the bubble.
			return new float[] { -0.05f, 0.4f, 0, 0.45f };
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("lowHealthTooltip", objectData.name, objectData.animal.GetWorstProblem());
		}).SetOnClick((ObjectData objectData) => {
			SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(objectData);
		});
	}

	private void AddWaterQuality() {
		infoBubbleByKey[Type.WaterQuality] = manager.GetInfoBubble(Type.WaterQuality).SetGetIcon((ObjectData objectData) => {
			return "water_o";
		}).SetGetText((ObjectData objectData) => {
			// The displayed requirement is the highest required quality among hosted animals, or 0
			// when none is an animal. The text is always red because this bubble exists only as a
			// warning.
			int maxReq = 0;
			foreach (ObjectData child in objectData.hosting.GetObjectsHostedOnMe()) {
				if (child.animal != null) {
					maxReq = Mathf.Max(child.animal.GetRequiredWaterQuality(), maxReq);
				}
			}
			return "{0} / {1}".Insert(ModelThread.model.systemManager.GetPoolByNodeObject(objectData).currentWaterQuality, maxReq).SetColor(badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("lowWaterQuality");
		});
	}

	private void AddHeating() {
		infoBubbleByKey[Type.Heating] = manager.GetInfoBubble(Type.Heating).SetGetIcon((ObjectData objectData) => {
			return "heating_o";
		}).SetGetText((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			// Example: volume 100 and heatChill 80 give a red "80 / 100", while 120 gives a green
			// "120 / 100".
			if (systemPool.heatChill < systemPool.volume) {
				return "{0} / {1}".Insert(systemPool.heatChill.ToString("0"), systemPool.volume.ToString("0")).SetColor(badColor);
			} else {
				return "{0} / {1}".Insert(systemPool.heatChill.ToString("0"), systemPool.volume.ToString("0")).SetColor(goodColor);
			}
		}).SetGetTooltip((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			if (systemPool.heatChill < systemPool.volume) {
				return SS.Get("lowHeating");
			} else {
				return SS.Get("heatingTooltip");
			}
		}).SetGetIconAnchor((ObjectData objectData) => {
			return new float[] { 0.15f, 0.85f, 0.43f, 0.9f };
		});
	}

	private void AddChilling() {
		infoBubbleByKey[Type.Chilling] = manager.GetInfoBubble(Type.Chilling).SetGetIcon((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);

			// The icon switches to the superchilled one once chilling reaches twice the volume,
			// but only when superchilled content is present.
			if (objectData.model.IsSuperchilledPresent() && -systemPool.heatChill >= (systemPool.volume * 2)) {
				return "superchilled_o";
			}
			return "chilling_o";
		}).SetGetText((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			// There are three bands, with volume 100. A chill of 60 gives a red "60 / 100" and 150
			// gives a green "150 / 100". At 200 or more the target doubles, so 250 shows a green
			// "250 / 200".
			if (-systemPool.heatChill < systemPool.volume) {
				return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), systemPool.volume.ToString("0")).SetColor(badColor);
			}
			else if (-systemPool.heatChill < systemPool.volume * 2) {
				return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), systemPool.volume.ToString("0")).SetColor(goodColor);
			}
			else {
				return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), (systemPool.volume * 2).ToString("0")).SetColor(goodColor);
			}
		}).SetGetTooltip((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			if (-systemPool.heatChill < systemPool.volume) {
				return SS.Get("lowChilling");
			} else {
				return SS.Get("chillingTooltip");
			}
		}).SetGetIconAnchor((ObjectData objectData) => {
			return new float[] { 0.15f, 0.85f, 0.43f, 0.9f };
		});
	}

	private void AddSuperchilled() {
		infoBubbleByKey[Type.Superchilled] = manager.GetInfoBubble(Type.Superchilled).SetGetIcon((ObjectData objectData) => {
			return "superchilled_o";
		}).SetGetText((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			// The target is twice the volume. With volume 100, a chill of 150 shows a red "150 /
			// 200".
			if (-systemPool.heatChill >= (systemPool.volume * 2)) {
				return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), (2 * systemPool.volume).ToString("0")).SetColor(goodColor);
			} else {
				return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), (2 * systemPool.volume).ToString("0")).SetColor(badColor);
			}
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("superchilledWarningBubble");
		}).SetGetIconAnchor((ObjectData objectData) => {
			return new float[] { 0.15f, 0.85f, 0.42f, 0.92f };
		});
	}

	private void AddTooSuperchilled() {
		infoBubbleByKey[Type.TooSuperchilled] = manager.GetInfoBubble(Type.TooSuperchilled).SetGetIcon((ObjectData objectData) => {
			return "chilling_o";
		}).SetGetText((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			return "{0} / {1}".Insert((-systemPool.heatChill).ToString("0"), (2 * systemPool.volume).ToString("0")).SetColor(badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("tooSuperchilledWarningBubble");
		}).SetGetIconAnchor((ObjectData objectData) => {
			return new float[] { 0.15f, 0.85f, 0.43f, 0.9f };
		});
	}

	private void AddAirConditioning() {
		infoBubbleByKey[Type.LowAirConditioning] = manager.GetInfoBubble(Type.LowAirConditioning).SetGetIcon((ObjectData objectData) => {
			return "airConditioning_o";
		}).SetGetText((ObjectData objectData) => {
			var systemPoolAir = ModelThread.model.systemManagerAir.GetPoolByNodeObject(objectData);
			// Colouring follows the same rule as the flag. Without an air pool, the unfilled
			// format string is returned as is.
			return systemPoolAir != null ? "{0} / {1}".Insert((-systemPoolAir.airHeatChill).ToString("0"), systemPoolAir.airVolume.ToString("0")).SetColor(-systemPoolAir.airHeatChill < systemPoolAir.airVolume ? badColor : goodColor) : "{0} / {1}";
		}).SetGetTooltip((ObjectData objectData) => {
			var systemPoolAir = ModelThread.model.systemManagerAir.GetPoolByNodeObject(objectData);
			if (systemPoolAir != null) {
				if (-systemPoolAir.airHeatChill < systemPoolAir.airVolume) {
					return SS.Get("airConditioningWarningBubble");
				} else {
					return SS.Get("airConditioningSticker");
				}
			}
			return "";
		});
	}

	private void AddAbyssal() {
		infoBubbleByKey[Type.LowAbyssal] = manager.GetInfoBubble(Type.LowAbyssal).SetGetIcon((ObjectData objectData) => {
			return "abyssal_o";
		}).SetGetText((ObjectData objectData) => {
			return "x".SetColor(badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("abyssalStickerBrokenDown");
		});
	}

	/// <summary>
	/// doesAnimalRequire is captured when the bubble is created and is not refreshed while the
	/// bubble exists.
	/// </summary>
	private void AddAcid(bool doesAnimalRequire) {
		infoBubbleByKey[Type.LowAcid] = manager.GetInfoBubble(Type.LowAcid).SetGetIcon((ObjectData objectData) => {
			return "acid_o";
		}).SetGetText((ObjectData objectData) => {
			// A missing node or pool makes the text null rather than throwing.
			var node = objectData.model.systemManager.GetNode(objectData);
			if (node == null) {
				return null;
			}
			var systemPool = node.systemPool;
			if (systemPool == null) {
				return null;
			}
			// Negative phPower counts as acid, and the shown amount is clamped at 0. With phPower
			// -30 and volume 100, it reads "30 / 100", red only if animals require acid.
			return "{0} / {1}".Insert(Mathf.Max(-systemPool.phPower, 0), systemPool.volume).SetColor(-systemPool.phPower < systemPool.volume && doesAnimalRequire ? badColor : goodColor);
		}).SetGetTooltip((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			if (-systemPool.phPower < systemPool.volume) {
				return SS.Get("lowAcid");
			} else {
				return SS.Get("acidSticker");
			}
		});
	}

	private void AddTooMuchAcid() {
		infoBubbleByKey[Type.TooMuchAcid] = manager.GetInfoBubble(Type.TooMuchAcid).SetGetIcon((ObjectData objectData) => {
			return "neutral_o";
		}).SetGetText((ObjectData objectData) => {
			var node = objectData.model.systemManager.GetNode(objectData);
			if (node == null) {
				return null;
			}
			var systemPool = node.systemPool;
			if (systemPool == null) {
				return null;
			}
			// Shows the same acid amount as the low-acid bubble, but always in red.
			return "{0} / {1}".Insert(Mathf.Max(-systemPool.phPower, 0), systemPool.volume).SetColor(badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("tooMuchAcidBubble");
		});
	}

	private void AddAlkaline(bool doesAnimalRequire) {
		infoBubbleByKey[Type.LowAlkaline] = manager.GetInfoBubble(Type.LowAlkaline).SetGetIcon((ObjectData objectData) => {
			return "alkaline_o";
		}).SetGetText((ObjectData objectData) => {
			var node = objectData.model.systemManager.GetNode(objectData);
			if (node == null) {
				return null;
			}
			var systemPool = node.systemPool;
			if (systemPool == null) {
				return null;
			}
			// Positive phPower counts as alkaline. A pool at -30 shows "0 / 100" because of the
			// clamp.
			return "{0} / {1}".Insert(Mathf.Max(systemPool.phPower, 0), systemPool.volume).SetColor(systemPool.phPower < systemPool.volume && doesAnimalRequire ? badColor : goodColor);
		}).SetGetTooltip((ObjectData objectData) => {
			var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
			if (systemPool.phPower < systemPool.volume) {
				return SS.Get("lowAlkaline");
			} else {
				return SS.Get("alkalineSticker");
			}
		});
	}

	private void AddTooMuchAlkaline() {
		infoBubbleByKey[Type.TooMuchAlkaline] = manager.GetInfoBubble(Type.TooMuchAlkaline).SetGetIcon((ObjectData objectData) => {
			return "neutral_o";
		}).SetGetText((ObjectData objectData) => {
			var node = objectData.model.systemManager.GetNode(objectData);
			if (node == null) {
				return null;
			}
			var systemPool = node.systemPool;
			if (systemPool == null) {
				return null;
			}
			return "{0} / {1}".Insert(Mathf.Max(systemPool.phPower, 0), systemPool.volume).SetColor(badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("tooMuchAlkalineBubble");
		});
	}

	private void AddLighting() {
		infoBubbleByKey[Type.Lighting] = manager.GetInfoBubble(Type.Lighting).SetGetIcon((ObjectData objectData) => {
			return "light_o";
		}).SetGetText((ObjectData objectData) => {
			SystemNode node = objectData.model.systemManager.GetNode(objectData);
			int req = objectData.tank.HighestLightingReq();
			// The requirement is the highest lighting requirement in the tank, and the text is red
			// while the node's light is below it.
			return "{0} / {1}".Insert(node.light.ToString("0"), req.ToString("0")).SetColor(node.light < req ? badColor : goodColor);
		}).SetGetTooltip((ObjectData objectData) => {
			SystemNode node = objectData.model.systemManager.GetNode(objectData);
			int req = objectData.tank.HighestLightingReq();
			if (node.light >= req) {
				return SS.Get("lightingTooltip");
			}
			else {
				return SS.Get("lowLighting");
			}
		});
	}

	/// <summary>
	/// GetReq and GetHowMany come from the aquascaping data set, and the icon name is derived from
	/// the type key.
	/// </summary>
	private void AddAquascaping(string type, Func<AnimalStats, ObjectData, int> GetReq, Func<AnimalStats, ObjectData, bool, int> GetHowMany) {
		infoBubbleByKey[type] = manager.GetInfoBubble(type).SetGetIcon((ObjectData objectData) => {
			return type + "_o";
		}).SetGetText((ObjectData objectData) => {
			int req;
			int fulfil;
			// CountReqHowMany fills the required and fulfilled counts through out parameters. The
			// text is green once fulfilled reaches the requirement.
			TankData.CountReqHowMany(objectData, GetReq, GetHowMany, out req, out fulfil);
			return "{0}/{1}".Insert(fulfil, req).SetColor(fulfil >= req ? goodColor : badColor);
		}).SetGetTooltip((ObjectData objectData) => {
			int req;
			int fulfil;
			TankData.CountReqHowMany(objectData, GetReq, GetHowMany, out req, out fulfil);
			return SS.Get("aquascapingBubbleTooltip", type, fulfil, req);
		});
	}

	private void AddPoints() {
		infoBubbleByKey[Type.Points] = manager.GetInfoBubble(Type.Points).SetGetText((ObjectData objectData) => {
			string textContent = string.Empty;
			var pointSums = objectData.pointGenerator.GetPointSums();
			// Prestige and negative-prestige sums are left out. Each other type becomes a line of
			// its rounded value followed by that type's text sprite, with lines joined by
			// newlines.
			foreach (PointType type in pointSums.Keys) {
				if (type == PointType.Prestige || type == PointType.NegPrestige) {
					continue;
				}

				if (textContent != string.Empty) {
					textContent += "\n";
				}
				textContent += "{0}{1}".Insert(pointSums[type].ToString("0"), Utility.TextSprite(ResourceData.nameByPointType[type]));
			}
			return textContent;
		});
	}

	private void AddViewRate() {
		infoBubbleByKey[Type.ViewRate] = manager.GetInfoBubble(Type.ViewRate).SetGetIcon((ObjectData objectData) => {
			return "viewrate_o";
		}).SetGetText((ObjectData objectData) => {
			// The view rate is shown with a percent sign appended.
			return objectData.model.playerData.viewRateManager.GetViewRate(objectData) + "%";
		}).SetGetTooltip((ObjectData objectData) => {
			return SS.Get("viewRateBubbleTooltip", objectData.model.playerData.viewRateManager.GetViewRate(objectData), objectData.name);
		});
	}

	/// <summary>
	/// Colour strings passed to SetColor: badColor marks unmet requirements and goodColor marks met
	/// ones.
	/// </summary>
	public const string badColor = "FF614CFF";
	public const string goodColor = "9DE8B0FF";
}
}
