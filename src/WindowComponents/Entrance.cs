/*
 * Shows the entrance price and the open or closed state for objects with entrance data, with a
 * button that toggles the entrance. UpdateValues reads model values and builds the strings first,
 * then queues the UI update on RenderThread. The toggle runs on ModelThread and uses the object
 * stored by the last UpdateValues call, so it relies on that call having been made with an
 * entrance object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using TMPro;

namespace WindowComponents
{
	public class Entrance : Layout, IWindowComponent
	{
		// UI Elements

		private TextWrapper entrancePriceLabel;
		private TextWrapper entranceState;

		private ObjectData currentObject;

		public override void CreateUI()
		{
			base.CreateUI();
			id = GetInstanceID().ToString();
			Vertical()
				.Add<TextWrapper>(out entrancePriceLabel)
					.Margin(10,10,0,0)
					.Alignment(TextAlignmentOptions.MidlineLeft)
					.Height(30)
				.Finish()
				.Add<Layout>()
					.Horizontal().DisableChildForceExpandWidth()
					.ScaledSpacing(15)
					.Height(30)
					.Add<TextWrapper>(out entranceState)
						.Margin(10,10,0,0)
						.Alignment(TextAlignmentOptions.MidlineLeft)
						.Height(30)
						.Width(170)
					.Finish()
					.OpenStyle(StyleSheet.GameBarButtons)
						.Add<FlatTextButton>()
							.Text(SS.Get("toggleEntrance"))
							.OnClick(ToggleEntranceState)
							.Width(90)
						.Finish()
					.CloseStyle()
				.Finish()
				.Add<Spacer>().Height(10).Finish()
			.Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			if(cachedObject.entrance != null){
				currentObject = cachedObject;
				// The price is rounded for display with Mathf.RoundToInt, which rounds halves to
				// even: 12.5 gives 12 and 13.5 gives 14.
				int entrancePrice = Mathf.RoundToInt( ModelThread.model.playerData.resources.GetEntrancePrice() );
				string entranceStateString = cachedObject.entrance.open ? SS.Get("open") : SS.Get("closed");
				RenderThread.Do(id, delegate{
					gameObject.SetActive(true);
					entrancePriceLabel.Text(SS.Get("entrancePriceIs", entrancePrice));
					// In debug mode the state line shows the fractional rank and the entrance rate
					// computed from it, in place of the open or closed text.
					if(Parameters.values.showDebugInfo){
						entranceState.Text("Fractional rank: " + ModelThread.model.playerData.resources.GetFractionalRankNumber() + ", Entrance rate: =" + ModelThread.model.gameParameters.GetEntranceRate( ModelThread.model.playerData.resources.GetFractionalRankNumber() ));
					}else{
						entranceState.Text(SS.Get("entranceStateIs", entranceStateString));
					}
				});
			}else{
				RenderThread.Do(id, delegate{ gameObject.SetActive(false); });
			}
		}

		private void ToggleEntranceState()
		{
			ModelThread.Do(delegate {
				// Locked entrances are not toggled; the player is told why instead
				if(!currentObject.entrance.lockedClosed){
					currentObject.entrance.ToggleOpen();
				}else{
					// The notification is a UI change, so it is queued on RenderThread from inside
					// the model delegate.
					RenderThread.Do(delegate{ 
						SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("cannotOpenEntranceUntilFurtherObjectivesAreComplete"), null);
					});
				}
			});
		}

		public void PostDismiss()
		{
		}
	}
}
