/*
 * Runs the game model on its own thread at 60 ticks a second, scaled by game speed, and lets other
 * threads queue work for it. Work moves in stages: Do adds it to a pending list or keyed
 * dictionary, PushActions moves pending work into the ready set, and each loop of Run takes the
 * ready set under the lock and runs it after releasing the lock. Each loop then ticks the model or
 * updates it while paused, pushes the render thread's queue and sleeps out the rest of the step.
 * StopExistingThreadIfAny flags the loop to end and StopCurrentModel waits for that.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Debug = UnityEngine.Debug;
using UnityEngine.Profiling;

public static class ModelThread
{
    static List<Action> newActionsList = new List<Action>();
    /// <summary>
    /// Keyed pending work: a second Do with the same id before a push replaces the first, so at
    /// most one action per id is pending.
    /// </summary>
    static Dictionary<string, Action> newActionsDict = new Dictionary<string, Action>();
    static List<Action> actionsList = new List<Action>();
    static Dictionary<string, Action> actionsDict = new Dictionary<string, Action>();
    static List<Action> lateActions = new List<Action>();
    /// <summary>
    /// Model-thread-only buffers: DoActions moves the ready work here under the lock and runs it
    /// after releasing the lock, so callers of Do are not blocked while actions run.
    /// </summary>
    static List<Action> myActionsList = new List<Action>();
    static Dictionary<string, Action> myActionsDict = new Dictionary<string, Action>();

    static object Lock = new object();

    public static Model model;
    static int gameSpeed = 1;
    static int TicksInSecond = 60;
    static float timeStep = 1000f / TicksInSecond; // timeStep is used in 2 places: target ending time of a tick, latenessAccumulator
    public static float timeStepSeconds = 1f / TicksInSecond; // used where tick represents time: calculations of speed

    public static int workHard = 0;

    #region Internal Stuff
    /// <summary>
    /// List actions run in queue order, then keyed actions; a failing action is logged and the rest
    /// still run. Anything queued while these run lands in the pending set and waits for the next
    /// push and loop.
    /// </summary>
    static void DoActions() {
        lock (Lock) {
            myActionsList.AddRange(actionsList);
            myActionsDict.AddDictionary(actionsDict);
            //take a copy of the action list because if one of the actions adds a new action
            //it is supposed to be executed next time round
            actionsList.Clear();
            actionsDict.Clear();
        }
        if (myActionsList != null) foreach (var action in myActionsList) {
                try {
                    action();
                } catch (Exception e) {
                    Debug.LogException(new Exception("Error during ModelThread.DoActions", e));
                }
            }
        if (myActionsDict != null) foreach (var action in myActionsDict.Values) {
                try {
                    action();
                } catch (Exception e) {
                    Debug.LogException(new Exception("Error during ModelThread.DoActions", e));
                }
            }
        myActionsList.Clear();
        myActionsDict.Clear();
    }

    /// <summary>
    /// Runs after DoActions in the same loop, then empties the list; a failure is logged without
    /// stopping the others.
    /// </summary>
    static void DoLateActions() {
        for (int i = 0; i < lateActions.Count; i++) {
            try {
                lateActions[i]();
            } catch (Exception e) {
                Debug.LogException(new Exception("Error during ModelThread.DoLateActions", e));
            }
        }
        lateActions.Clear();
    }
    #endregion

    /// <summary>
    /// Ready work is taken by the model thread's next DoActions, so work queued with Do runs no
    /// earlier than the loop after the push.
    /// </summary>
    public static void PushActions() {
        lock (Lock) {
            actionsList.AddRange(newActionsList);
            actionsDict.AddDictionary(newActionsDict);
            //note if newActionsList has stuff in the middle of being updated in another thread, then this block will wait until that is done
            newActionsList.Clear();
            newActionsDict.Clear();
        }
    }

    public static void Do(Action a) {
        lock (Lock) {
            newActionsList.Add(a);
        }
    }

    public static void Do(string id, Action a) {
        lock (Lock) {
            newActionsDict[id] = a;
        }
    }

    public static void DoLate(Action a) {
        lateActions.Add(a);
    }

    /// <summary>
    /// Queues into the same pending list as Do(Action), so the two behave the same.
    /// </summary>
    public static void DoStartOfNextTick(Action a) {
        lock (Lock) {
            newActionsList.Add(a);
        }
    }


    /// <summary>
    /// A keyed action already moved into the model thread's running buffer is not reached here and
    /// still runs.
    /// </summary>
    public static void RemoveAction(string id) {
        lock (Lock) {
            if (newActionsDict != null) newActionsDict.Remove(id);
            if (actionsDict != null) actionsDict.Remove(id);
        }
    }

    public static void ClearActions() {
        lock (Lock) {
            newActionsList.Clear();
            newActionsDict.Clear();
            actionsList.Clear();
            actionsDict.Clear();
        }
    }

    public static Thread GetThread() {
        return thread;
    }



    #region Model Thread Creation and Control functions
    /// <summary>
    /// Queues model.Init and pushes it at once, so the model thread's next DoActions runs Init
    /// before that loop's tick. Resetting lastTime keeps the gap since the previous tick from
    /// counting as lateness.
    /// </summary>
    public static void AssignNewModel(Model newModel) {
        Debug.Log("AssignNewModel (called on RenderThread), add model.Init to ModelThread action queue.");
        model = newModel;
        ModelThread.Do(() => {
            Debug.Log("model.Init() (called on ModelThread)");
            model.Init();
        });
        PushActions(); //so presumably this will trigger the action that we've just set 
        lastTime = -1;
    }

    static Thread thread;
    /// <summary>
    /// volatile so the model thread's loop sees a value set from another thread.
    /// </summary>
    static volatile bool stop = false;
    public static bool limitModelThread = false;

    public static void StartModel() {
        thread = new Thread(Run);
        thread.Start();
    }

    /// <summary>
    /// Coroutine that yields one frame at a time until Run's exit clears threadHasNotStoppedYet,
    /// then resets the speed and empties both threads' queues.
    /// </summary>
    public static IEnumerator StopCurrentModel() {
        StopExistingThreadIfAny();
        while (threadHasNotStoppedYet) {
            yield return null;
        }
        gameSpeed = 1;
        ClearActions();
        RenderThread.ClearActions();
    }

    public static bool inMenu = false;

    static bool renderThreadReady = false;

    /// <summary>
    /// Upper bound in ms on accumulated lateness; at the normal step of about 16.67 ms that allows
    /// roughly 19 ticks of back-to-back catch-up.
    /// </summary>
    const float MaxAccumulatorValue = 320;
    /// <summary>
    /// Milliseconds the loop is behind schedule; a positive value shortens the next sleep, a
    /// negative one lengthens it.
    /// </summary>
    static float latenessAccumulator = 0;

    static Stopwatch stopwatch; //this is used to attempt to make the game invariant to a lag spike
    public static void Run() {
        Debug.Log("Starting new model thread");
        try {
            stopwatch = Stopwatch.StartNew();
            startTimer = 0;
            startTickNumber = 0;
            animationSpeedCalcTimer = 0;
            animationSpeedCalcTicks = 0;
            // The stopwatch starts again, so an earlier thread's last time means nothing to it.
            lastTime = -1;
            // Ticks wait for SetRenderThreadReady; until then the model only gets
            // UpdateWhilePaused.
            renderThreadReady = false;
            while (!stop) {
                var startingTime = stopwatch.ElapsedMilliseconds;
                try {
                    DoActions();
                } catch (Exception e) {
                    Debug.LogException(new Exception("Error during ModelThread.DoActions", e));
                }
                DoLateActions();
                // In the menu there is no model to measure.
                if (Parameters.values.showDebugInfo && model != null) DoDiagnostics();
                // In the menu neither DoTick nor UpdateWhilePaused runs, but queued actions still
                // do.
                if (!inMenu) {
                    if (!model.isPaused && renderThreadReady) {
                        CalcAnimationSpeed(); //it is possible for model thread to cause an action to render thread before render thread is ready 
                        try {
                            DoTick();
                        } catch (Exception e) {
                            Debug.LogException(new Exception("Error during ModelThread.DoTick", e));
                        }
                    } else {
                        try {
                            model.UpdateWhilePaused();
                        } catch (Exception e) {
                            Debug.LogException(new Exception("Error during ModelThread.UpdateWhilePaused", e));
                        }
                    }
                }
                RenderThread.PushActions();

                // Exponential moving average of loop duration in ms, weighted by
                // modelTimeMeasurementFactor, reported by DoDiagnostics.
                if (Parameters.values.showDebugInfo)
                    averageModelTime = (averageModelTime * (1 - Parameters.values.modelTimeMeasurementFactor))
                        + ((stopwatch.ElapsedMilliseconds - startingTime) * Parameters.values.modelTimeMeasurementFactor);

                // Example at speed 1: a loop starting 20 ms after the last adds 20 - 16.67 = 3.33,
                // so the next target is start + round(16.67 - 3.33) = start + 13 ms. At speed 2
                // each gap is measured against 8.33 ms, so the accumulator grows until the loop
                // gap settles near that.
                if (lastTime != -1) {
                    latenessAccumulator += startingTime - lastTime - timeStep / gameSpeed;
                    latenessAccumulator=Mathf.Min(latenessAccumulator, MaxAccumulatorValue); //prevent excessive catchup
                }
                lastTime = startingTime;

                long targetEndingTime = startingTime + Mathf.RoundToInt(timeStep-latenessAccumulator);
                long stoppingTime = stopwatch.ElapsedMilliseconds;
                int sleepTime = (int)(targetEndingTime - stoppingTime);
                // A zero or negative remainder skips the sleep and the next loop starts at once.
                if (sleepTime > 0) Thread.Sleep(sleepTime);
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
        // Cleared here so StopCurrentModel's wait ends and a later StartModel begins with stop
        // false.
        model = null;
        stop = false;
        threadHasNotStoppedYet = false;
        thread = null;
        Debug.Log("Model thread stopped");
    }

    static long UpdatePeriod = 200;
    static int startTickNumber = 0; //assigned to a value when the Stopwatch is reset
    static long startTimer = 0; //assigned a value when the Stopwatch is reset
    static long animationSpeedCalcTimer = 0; //assigned a value when the Stopwatch is reset
    static long animationSpeedCalcTicks = 0; //updated every UpdatePeriod

    /// <summary>
    /// Every UpdatePeriod it reports ticks per second over the window: 12 ticks in 200 ms gives 12
    /// / 200 * 1000 = 60. A toggle request from the render thread starts or finishes the model
    /// profile.
    /// </summary>
    static void DoDiagnostics() {
        if (stopwatch.ElapsedMilliseconds >= startTimer + UpdatePeriod) {
            float fps = ((float)(model.tickNumber - startTickNumber)) / (stopwatch.ElapsedMilliseconds - startTimer) * 1000;
            startTimer = stopwatch.ElapsedMilliseconds;
            startTickNumber = model.tickNumber;
            RenderThread.Do(() => {
                Backbone.instance.diagnosticUI.SetModelFPS(fps, actualGameSpeed, averageModelTime);
            });
        }
        if (ThreadProfiler.toggleProfileFromRender) {
            if (!ThreadProfiler.profile) { 
                ThreadProfiler.profile = true;
                Debug.LogWarning("Start model profile!");
            } else {
                ThreadProfiler.FinishProfileModel(); 
                ThreadProfiler.ClearAllProfileDiagnostics();
                Debug.LogWarning("Finish model profile!");
                ThreadProfiler.profile = false;
            }
            ThreadProfiler.toggleProfileFromRender = false;
        }
        if (ThreadProfiler.profile) ThreadProfiler.modelFrames++;
    }

    static float targetGameSpeed = 1;
    static float actualGameSpeed = 1; // is then used in render to handle everything
    const float gameSpeedAdjustment = 1;
    /// <summary>
    /// Estimates speed as ticks per window over 12, the ticks a 200 ms window holds at speed 1 (200
    /// * 60 / 1000 in long arithmetic): 24 ticks gives 2. Only checks within 20 ms of the window's
    /// end update the target, advancing the timer by exactly 200; a later check restarts the window
    /// from now.
    /// </summary>
    static void CalcAnimationSpeed() {
        if (stopwatch.ElapsedMilliseconds >= animationSpeedCalcTimer + UpdatePeriod) {
            //debounce using a simple low pass filter, assuming I got this right!
            if (Math.Abs(stopwatch.ElapsedMilliseconds - animationSpeedCalcTimer - UpdatePeriod) < 0.1 * UpdatePeriod) {
                targetGameSpeed = gameSpeedAdjustment * (model.tickNumber - (float)animationSpeedCalcTicks) / (UpdatePeriod * 60 / 1000);
                animationSpeedCalcTimer += UpdatePeriod;
            } else { // restart filter
                animationSpeedCalcTimer = stopwatch.ElapsedMilliseconds;
            }
            if (targetGameSpeed < 0) Debug.LogWarning($"Game speed negative! tickNumber: {model.tickNumber}, actualGameSpeedTicks: {animationSpeedCalcTicks}");
            animationSpeedCalcTicks = model.tickNumber;
        }
        // Each call moves the reported speed 5% of the way to the target, so a jump from 1 to 2
        // reaches about 1.4 after ten calls.
        actualGameSpeed += (targetGameSpeed - actualGameSpeed) * 0.05f;
    }

    static void DoTick() {
        model.Update();
        // Copied to a local so the render thread shows the tick number as of this tick, not its
        // value when the action runs.
        var tn=model.tickNumber;
        RenderThread.Do(()=> {
            Backbone.instance.diagnosticUI.SetTickNumber(tn);
        });
    }

    /// <summary>
    /// Only flags the loop; the thread exits after finishing its current loop, sleep included.
    /// </summary>
    public static void StopExistingThreadIfAny() {
        if (thread!=null) {
            Debug.Log("Stopping old model thread.");
            threadHasNotStoppedYet = true;
            stop = true;
        }
    }
    #endregion

    public static void TogglePausedModelThread() {
        SetPaused(!model.isPaused);

        bool paused = model.isPaused; //if we pass in model.isPaused, it will evaluate it later, after effects, which is wrong
        RenderThread.Do(() => {
            Backbone.instance.gameUI.gameBar.dateAndTimeControls.SetPauseIndicator(paused);
        });
    }

    public static void SetPaused(bool pauseStatus) {
        model.isPaused = pauseStatus;
    }

    static float averageModelTime = 0;

    /// <summary>
    /// A null model counts as paused, so this is true before AssignNewModel and after Run exits.
    /// </summary>
    internal static bool IsPaused() {
        return model == null || model.isPaused || model.GetTempSavePause();
    }

    internal static int GetGameSpeed() {
        return gameSpeed;
    }

    static long lastTime = -1;
    static bool threadHasNotStoppedYet = false;
    /// <summary>
    /// Setting targetGameSpeed too lets the reported speed start easing toward v at once rather
    /// than after the next measured window.
    /// </summary>
    internal static void SetSpeed(int v) {
        gameSpeed = v;
        targetGameSpeed = v;
    }

    internal static bool IsPausedOrInMenu() {
        return IsPaused() || inMenu;
    }

    internal static void SetRenderThreadReady() {
        renderThreadReady = true;
    }

    internal static float GetActualGameSpeed() {
        return actualGameSpeed;
    }
}
