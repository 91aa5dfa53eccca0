/*
 * Drives a clock button that shows game time, day number and whether the park is open, plus a
 * pause icon. Text is built on the model thread and applied inside RenderThread.Do. A click runs
 * the current forced pause's callback, opens the entrance the first time, or toggles pause. A
 * forced pause replaces the text, image and click action until ClearForcedPauseModelThread
 * restores the clock.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
#pragma warning disable
public class DateAndTimeControls : FlatImageTextButton {
    public ImageWrapper pauseIndicator;
    /// <summary>
    /// Non-null only while a forced pause is shown, and then it takes over clicks entirely.
    /// </summary>
    Action forcedPauseCallback = null;

    public override void CreateUI() {
        base.CreateUI();
        SoundId("time_control");
        //not styled here, in GameUI
        Image("clock", 0.7f);
        OnClick(ButtonClicked);

        Add(out pauseIndicator).Image("pause", 0.5f).Anchor(UIAnchor.BottomRight).X(-20).Y(-20);

        textWrapper.Width(159).Height(44);

        // On creation the display shows either the clock or the first forced pause, and the pause
        // icon follows the model's paused state.
        ModelThread.Do(() => {
            if (!ModelThread.model.dateAndTimeData.IsForcedPaused()) {
                UpdateValuesModelThread();
            } else {
                var forcedPauses = ModelThread.model.dateAndTimeData.forcedPauses;
                RenderThread.Do(() => {
                    UpdateForcedPauseState(forcedPauses[0]);
                });
            }
            RenderThread.Do(() => {
                SetPauseIndicator(ModelThread.model.isPaused);
            });
        });
    }

    public override void Style() {
        base.Style();
        pauseIndicator.Color(iconColorBlock.normalColor);
    }

    //model thread
    public void UpdateValuesModelThread() {
        // Before the first opening this shows the click-to-open prompt instead. Otherwise the
        // shown day is dayNumber + 1, so dayNumber 0 displays as day 1.
        if (!IsBeforeFirstOpening()) {
            var tickData = ModelThread.model.dateAndTimeData.dayTick;
            int day = tickData.dayNumber + 1;

            // Appends the closed-to-public notice whenever the entrance is shut.
            String text = ExtensionMethods.Insert("<b>{0}</b> - {1}",
                GetTime(tickData.timeTickNumber),
                SS.Get("dayX", day)) +
                (ModelThread.model.GetObjectByTag("entrance").entrance.open ? string.Empty : SS.Get("closedToPublic"));

            bool isPaused = ModelThread.IsPaused();

            RenderThread.Do(() => {
                Text(text);
                pauseIndicator.gameObject.SetActive(isPaused);
            });
        } else {
            SetClickToOpen();
        }
    }

    /// <summary>
    /// Rounds ticks down to whole clock increments before adding the day start time. With, say, 10
    /// ticks per minute, 15-minute increments and a 540-minute start, tick 1000 gives 100 minutes,
    /// then 6 increments or 90 minutes, and 630 minutes shows as "10:30". Only the Hours and
    /// Minutes parts are printed, so times past midnight wrap to 00.
    /// </summary>
    public static String GetTime(int timeTickNumber) {
        int timeInMinutes = Mathf.FloorToInt(timeTickNumber / DateAndTimeData.TicksInGameMinute / DateAndTimeData.MinutesInClockIncrement) * DateAndTimeData.MinutesInClockIncrement;
        TimeSpan ts = new TimeSpan(0, DateAndTimeData.DayStartTimeInMinutes + timeInMinutes, 0);
        return string.Format("{0:00}:{1:00}", ts.Hours, ts.Minutes);
    }

    public void ButtonClicked() {
        // Clicks do nothing while no model is loaded.
        if (ModelThread.model == null) {
            return;
        }
        if (forcedPauseCallback != null) {
            forcedPauseCallback();
        } else {
            ModelThread.Do(() => {
                if (IsBeforeFirstOpening()) {
                    // The first click opens the entrance and unpauses. If the scenario locks
                    // opening, a notice asks the player to complete other objectives first.
                    if (!ModelThread.model.playerData.scenario.IsOpenLocked()) {
                        ModelThread.model.GetObjectByTag("entrance").entrance.SetOpen();
                        ModelThread.TogglePausedModelThread(); //unpause
                        RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound("open_first_time"));
                    } else {
                        RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("completeOtherObjectivesFirst")));
                    }
                } else {
                    // While a forced pause is active, clicking cannot unpause.
                    if (!ModelThread.model.dateAndTimeData.IsForcedPaused()) {
                        ModelThread.TogglePausedModelThread();
                    }
                }
            });
        }
    }

    /// <summary>
    /// True only while the entrance is closed and no ticks have passed.
    /// </summary>
    private bool IsBeforeFirstOpening() {
        return !ModelThread.model.GetObjectByTag("entrance").entrance.open && ModelThread.model.dayTick.ToTicks() == 0;
    }

    private void SetClickToOpen() {
        RenderThread.Do(() => {
            Text(SS.Get("clickToOpen"));
            pauseIndicator.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Must be called on the model thread. It refreshes the clock text there, then on the render
    /// thread drops the forced pause's callback and restores the clock image.
    /// </summary>
    public void ClearForcedPauseModelThread() {
        UpdateValuesModelThread();
        RenderThread.Do(() => {
            forcedPauseCallback = null;
            tempIgnoreColorBlock = false;
            Image("clock", 0.7f);
        });
    }

    /// <summary>
    /// Runs on the render thread: it forces the pause icon on and takes the button's text, image
    /// and click action from the forced pause.
    /// </summary>
    internal void UpdateForcedPauseState(ForcedPause forcedPause) {
        Text(SS.Get(forcedPause.statementCode));
        SetPauseIndicator(true);
        forcedPauseCallback = forcedPause.GetCallback();
        tempIgnoreColorBlock = forcedPause.ignoreColorBlock;
        Image(forcedPause.image, 0.55f);
    }

    internal void SetPauseIndicator(bool pauseStatus) {
        pauseIndicator.gameObject.SetActive(pauseStatus);
    }

    /// <summary>
    /// The pause icon's tint follows the button's icon colors on hover, but only while the button
    /// is interactable.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        if (interactable) {
            pauseIndicator.Color(iconColorBlock.highlightedColor);
        }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        if (interactable) {
            pauseIndicator.Color(iconColorBlock.normalColor);
        }
    }
}
#pragma warning restore
