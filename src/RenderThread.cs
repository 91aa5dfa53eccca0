/*
 * Queues work from any thread so that it runs later on the thread that calls Update, using a
 * three-stage handoff guarded by one lock. Do adds pooled action wrappers, or keyed actions that
 * replace earlier ones with the same id, to the new stage. PushActions moves the new stage into
 * the pending stage. DoActions runs at the start of Update, takes a snapshot of the pending stage
 * and runs it outside the lock. Update also advances renderTime, refreshes the UI and scene, and
 * samples the frame rate, switching fast-forward off when the average drops below 5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System;

public static class RenderThread
{
    /// <summary>
    /// Lets pooled action wrappers of any arity share one list; Do runs the call, and Return clears
    /// the wrapper and hands it back to its pool.
    /// </summary>
    public interface IActionData
    {
        void Do();
        void Return();
    }

    class ActionData : IActionData
    {
        Action action;
        public void Set(Action action)
        {
            this.action = action;
        }
        public void Do()
        {
            action();
        }

        public void Return()
        {
            // References are cleared before the wrapper goes back to the pool, so a parked wrapper
            // holds no delegate or argument.
            action = null;
            this.ReturnToConcurrentGenericPool();
        }
    }
    class ActionData<T> : IActionData
    {
        Action<T> action;
        T param1;
        public void Set(Action<T> action, T param1)
        {
            this.action = action;
            this.param1 = param1;
        }
        public void Do()
        {
            action(param1);
        }

        public void Return()
        {
            action = null;
            param1 = default(T);
            this.ReturnToConcurrentGenericPool();
        }
    }
    class ActionData<T, U> : IActionData
    {
        Action<T, U> action;
        T param1;
        U param2;
        public void Set(Action<T, U> action, T param1, U param2)
        {
            this.action = action;
            this.param1 = param1;
            this.param2 = param2;
        }
        public void Do()
        {
            action(param1, param2);
        }

        public void Return()
        {
            action = null;
            param1 = default(T);
            param2 = default(U);
            this.ReturnToConcurrentGenericPool();
        }
    }
    class ActionData<T, U, V> : IActionData
    {
        Action<T, U, V> action;
        T param1;
        U param2;
        V param3;
        public void Set(Action<T, U, V> action, T param1, U param2, V param3)
        {
            this.action = action;
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
        }
        public void Do()
        {
            action(param1, param2, param3);
        }

        public void Return()
        {
            action = null;
            param1 = default(T);
            param2 = default(U);
            param3 = default(V);
            this.ReturnToConcurrentGenericPool();
        }
    }

    #region ActionLists
    /// <summary>
    /// New stage: filled by Do under Lock and moved into the pending stage by PushActions.
    /// </summary>
    private static List<IActionData> newActionsList = new List<IActionData>();
    private static Dictionary<string, Action> newActionsDict = new Dictionary<string, Action>();

    /// <summary>
    /// Pending stage: emptied into the snapshot stage by DoActions.
    /// </summary>
    private static List<IActionData> actionsList = new List<IActionData>();
    private static Dictionary<string, Action> actionsDict = new Dictionary<string, Action>();

    /// <summary>
    /// Snapshot stage: used only by DoActions and run outside the lock, so actions that call Do
    /// while running do not wait on Lock.
    /// </summary>
    private static List<IActionData> myActionsList = new List<IActionData>();
    private static Dictionary<string, Action> myActionsDict = new Dictionary<string, Action>();

    private static object Lock = new object();

    #endregion ActionLists
    static float updatePeriod = .2f;
    static Queue<float> lastFiveFPS = new Queue<float>();
    private static Thread thread;
    private static float timer;
    private static int frameCount;
    private static float averageFPS;
    public static float renderTime;

    static void DoActions()
    {
        lock (Lock)
        {
            // Copying out under the lock and running afterwards keeps the lock held only briefly.
            // Anything queued during the run waits for the next PushActions and DoActions.
            myActionsList.AddRange(actionsList);
            myActionsDict.AddDictionary(actionsDict);
            actionsList.Clear();
            actionsDict.Clear();
        }
        foreach (IActionData actionData in myActionsList)
        {
            // A failing action is logged and the rest still run; its wrapper is returned whether
            // or not it threw.
            try
            {
                actionData.Do();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            actionData.Return();
        }
        // Keyed actions run after all unkeyed ones and are not pooled.
        foreach (Action action in myActionsDict.Values)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        myActionsList.Clear();
        myActionsDict.Clear();
    }

    public static void PushActions()
    {
        lock (Lock)
        {
            actionsList.AddRange(newActionsList);
            actionsDict.AddDictionary(newActionsDict);
            newActionsList.Clear();
            newActionsDict.Clear();
        }
    }


    static void CheckThread()
    {
    }

    public static void Do(Action a)
    {
        CheckThread();
        ActionData myActionData = ConcurrentGenericPool<ActionData>.GetInstance();
        myActionData.Set(a);
        lock(Lock)
        {
            newActionsList.Add(myActionData);
        }
    }


    public static void Do<T>(Action<T> a, T param1)
    {
        CheckThread();
        ActionData<T> myActionData = ConcurrentGenericPool<ActionData<T>>.GetInstance();
        myActionData.Set(a, param1);
        lock (Lock)
        {
            newActionsList.Add(myActionData);
        }
    }

    public static void Do<T, V>(Action<T, V> a, T param1, V param2)
    {
        CheckThread();
        ActionData<T, V> myActionData = ConcurrentGenericPool<ActionData<T, V>>.GetInstance();
        myActionData.Set(a, param1, param2);
        lock (Lock)
        {
            newActionsList.Add(myActionData);
        }
    }

    public static void Do<T, U, V>(Action<T, U, V> a, T param1, U param2, V param3)
    {
        CheckThread();
        ActionData<T, U, V> myActionData = ConcurrentGenericPool<ActionData<T, U, V>>.GetInstance();
        myActionData.Set(a, param1, param2, param3);
        lock (Lock)
        {
            newActionsList.Add(myActionData);
        }
    }

    public static void Do(string id, Action a)
    {
        CheckThread();
        lock(Lock)
        {
            // Because actions are assigned by key, only the last action given for an id survives
            // in the new stage; two calls with the same id before the next PushActions run just
            // the second one.
            newActionsDict[id] = a;
        }
    }

    public static void RemoveAction(string id)
    {
        // Removes the id from the new and pending stages; an action already in the snapshot of a
        // running DoActions still runs.
        lock (Lock)
        {
            if (newActionsDict != null)
            {
                newActionsDict.Remove(id);
            }
            if(actionsDict != null)
            {
                actionsDict.Remove(id);
            }
        }
    }

    public static void ClearActions()
    {
        lock(Lock)
        {
            // Unkeyed wrappers dropped here are not returned to their pool.
            newActionsList.Clear();
            newActionsDict.Clear();
            actionsList.Clear();
            actionsDict.Clear();
        }
    }

    public static void Start()
    {
        thread = Thread.CurrentThread;
    }

	public static void Update ()
	{
	    DoActions();

        if(ModelThread.model != null && ! ModelThread.IsPausedOrInMenu())
        {
            // renderTime advances only while a model exists and the game is neither paused nor in
            // a menu, scaled by game speed.
            renderTime += Time.deltaTime * ModelThread.GetGameSpeed();
        }

        if (SingletonPrefab<Backbone>.instance.gameUI != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.UpdateValues();
            SingletonPrefab<Backbone>.instance.worldUI.UpdateValues();
        }
        if(SingletonPrefab<Backbone>.instance.gameScene != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.UpdateValues();
        }
        CalculateFrameRate();

        if (SingletonPrefab<Backbone>.instance.gameScene != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.visualDebugger.Update();
        }

        // Averages the buffered frame-rate samples; samples of 4, 5 and 3 give an average of 4.
        averageFPS = 0;
        int count = 0;
        foreach(float f in lastFiveFPS)
        {
            averageFPS += f;
            count++;
        }
        averageFPS /= count;

        // When the average falls below 5 while the model thread is limited, the fast-forward
        // toggle is switched off.
        if(SingletonPrefab<Backbone>.instance.gameUI != null && averageFPS < 5 && ModelThread.limitModelThread)
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.fastForwardButton.isOn = false;
        }
    }

    public static void LateUpdate()
    {
        // Calls ModelThread.PushActions once per frame, after Update.
        ModelThread.PushActions();
    }

    private static void CalculateFrameRate()
    {
        try
        {
            timer += Time.deltaTime;
            frameCount += 1;
            // A sample is taken once more than 0.2 seconds have built up: 12 frames over 0.21
            // seconds gives about 57 frames per second.
            if (timer > updatePeriod)
            {
                float frameRate = frameCount / timer;

                if (Parameters.values.showDebugInfo)
                {
                    SingletonPrefab<Backbone>.instance.diagnosticUI.SetRenderFPS(frameRate);
                }
                lastFiveFPS.Enqueue(frameRate);
                // The oldest sample is dropped as soon as five are queued, so at most four samples
                // remain after each new one.
                if(lastFiveFPS.Count >= 5)
                {
                    lastFiveFPS.Dequeue();
                }
                timer = 0.0f;
                frameCount = 0;
            }
        }
        catch(Exception e)
        {
            Debug.LogException(new Exception("CalculateFrameRate exception, caught, not sure what causes. Type = " + e.GetType()));
        }
    }

    public static float GetAverageFPS()
    {
        return averageFPS;
    }
}
