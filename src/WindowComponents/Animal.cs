/*
 * Shows, only when debug info is enabled, a column of buttons that grow an animal or cycle its
 * hybrid hue and pattern. UpdateValues records the selected object and decides whether the panel
 * is visible. Each button handler copies that object into a local and queues its change on
 * ModelThread, so model data is changed from that thread, and any visual refresh is queued back on
 * RenderThread. Without debug info no buttons are built and UpdateValues does nothing, so
 * currentObject stays null and the handlers have nothing to act on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace WindowComponents
{
	public class Animal : Layout, IWindowComponent
	{
		// UI Elements
		private FlatTextButton growButton;
		private FlatTextButton shiftColor;
		private FlatTextButton shiftPattern;
		private ObjectData currentObject;

		public override void CreateUI()
		{
			base.CreateUI();
			// The instance id is the key passed to the keyed RenderThread.Do calls in
			// UpdateValues.
			id = GetInstanceID().ToString();
			if(Parameters.values.showDebugInfo){
				// Each button is 35 by 25. shiftColor and shiftPattern are kept in fields so
				// UpdateValues can hide them for non-hybrids.
				Vertical()
					.Add<FlatTextButton>(out growButton)
						.Text("GROW!")
						.OnClick(Grow)
						.Width(35).Height(25)
					.Finish()
					.Add<FlatTextButton>(out shiftColor)
						.Text("SHIFT COLOR")
						.OnClick(ShiftColor)
						.Width(35).Height(25)
					.Finish()
					.Add<FlatTextButton>(out shiftPattern)
						.Text("SHIFT PATTERN")
						.OnClick(ShiftPattern)
						.Width(35).Height(25)
					.Finish()
				.Finish();
			}
		}

		public override void Style()
		{
			base.Style();
		}

		private void Grow()
		{
			if(currentObject != null){
				// The local keeps the queued delegate working on this object even if another
				// object is selected before ModelThread runs it.
				ObjectData cache = currentObject;
				ModelThread.Do(delegate{
					// Grows only if a later stage exists in the spec's stage list, or if the
					// current stage grows into another spec. With 3 stages, stage 0 or 1 grows,
					// and stage 2 needs growsIntoSpec.
					if(cache.animal.stageNumber < cache.GetSpec().animal.stages.Count - 1 || cache.animal.stage.growsIntoSpec != null){
						cache.animal.Grow();
					}
				});
			}
		}

		private void ShiftColor(){
			if(currentObject != null){
				ObjectData cache = currentObject;
				ModelThread.Do(delegate{
					// The hue is stored on the breeding parent record, so an animal that is not
					// yet a parent is added as one first.
					Breeding.ParentData parentData = cache.model.playerData.autoBreedingManager.GetParentData(cache.uid);
					if(parentData == null){
						parentData = cache.model.playerData.autoBreedingManager.AddParent(cache);
					}
					// Wraps around the hybridiser's hue list: with 4 hues, hue 3 becomes 0.
					parentData.hue = (parentData.hue + 1) % cache.Get<AnimalStats>(Events.GetAnimalStats).hybridiser.hues.Length;
					RenderThread.Do(delegate{
						cache.RefreshEditVisualObject();
					});
				});
			}
		}

		private void ShiftPattern(){
			if(currentObject != null){
				ObjectData cache = currentObject;
				ModelThread.Do(delegate{
					Breeding.ParentData parentData = cache.model.playerData.autoBreedingManager.GetParentData(cache.uid);
					if(parentData == null){
						parentData = cache.model.playerData.autoBreedingManager.AddParent(cache);
					}
					// Wraps the same way over the pattern list: with 3 patterns, pattern 2 becomes
					// 0.
					parentData.pattern = (parentData.pattern + 1) % cache.Get<AnimalStats>(Events.GetAnimalStats).hybridiser.patterns.Length;
					RenderThread.Do(delegate{
						cache.RefreshEditVisualObject();
					});
				});
			}
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			if(Parameters.values.showDebugInfo){
				currentObject = cachedObject;
				// Shown only for animals that are not tanks. The colour and pattern buttons appear
				// only when breeding is present and the animal's stats carry a hybridiser.
				if(cachedObject.animal != null && cachedObject.tank == null){
					bool isHybrid = false;
					if(cachedObject.model.IsBreedingPresent()){
						isHybrid = cachedObject.Get<AnimalStats>(Events.GetAnimalStats).hybridiser != null;
					}
					RenderThread.Do(id, delegate{
						shiftColor.gameObject.SetActive(isHybrid);
						shiftPattern.gameObject.SetActive(isHybrid);
						gameObject.SetActive(true);
					});
				}else{
					RenderThread.Do(id, delegate{ gameObject.SetActive(false); });
				}
			}
		}

		public void PostDismiss()
		{
		}
	}
}
