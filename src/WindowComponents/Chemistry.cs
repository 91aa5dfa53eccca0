/*
 * Shows a panel with a debug BREAK! button for objects that have chemistry or breakdown data but
 * are neither tanks nor animals, and hides it for every other object. Pressing the button queues a
 * ModelThread change that sets the object's breakdown tick to the current model tick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace WindowComponents
{
	public class Chemistry : Layout, IWindowComponent
	{
		// UI Elements
		private TextWrapper state;
		private FlatTextButton breakButton;
		private ObjectData currentObject;

		public override void CreateUI()
		{
			base.CreateUI();
			id = GetInstanceID().ToString();
			Vertical()
				.Add<FlatTextButton>(out breakButton)
					.Text("BREAK!")
					.OnClick(Break)
					.Width(35).Height(20)
				.Finish()
			.Finish();

			// The button is always built, but it stays hidden unless debug info is on.
			if(!Parameters.values.showDebugInfo){
				breakButton.gameObject.SetActive(false);
			}
		}

		public override void Style()
		{
			base.Style();
		}

		private void Break(){
			if(currentObject != null){
				ObjectData cache = currentObject;
				ModelThread.Do(delegate{
					// Chemistry takes precedence; breakdown is set only when the object has no
					// chemistry.
					if(cache.chemistry != null){
						cache.chemistry.breakdownOnTick = ModelThread.model.tickNumber;
					}else if(cache.breakdown != null){
						cache.breakdown.breakdownOnTick = ModelThread.model.tickNumber;
					}
				});
			}
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			currentObject = cachedObject;
			if(cachedObject.chemistry != null || cachedObject.breakdown != null){
				if(cachedObject.tank == null && cachedObject.animal == null){
					RenderThread.Do(id, delegate{ gameObject.SetActive(true); });
				}else{
					RenderThread.Do(id, delegate{ gameObject.SetActive(false); });
				}
			}else{
				RenderThread.Do(id, delegate{ gameObject.SetActive(false); });
			}
		}

		public void PostDismiss()
		{
		}
	}
}
