using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

/// <summary>
///  Wrapper around Unity's builtin Coroutine to provide
///  debugging information and pulse capability.
/// </summary>
public class Runnable : MonoSingleton<Runnable>
{
    #region Delegates
    public delegate void PauseHandler(bool a_paused);
    #endregion

    #region Properties
    protected override bool DestroyGameObjectOnQuit
    {
        get { return true; }
    }
    #endregion

    /// <summary>
    /// Queue a coroutine for execution.
    /// </summary>
    /// <param name="a_coroutine"> Enumerator to execute </param>
    /// <param name="a_name"> Name the coroutine is tracked under </param>
    /// <returns></returns>
    public static Coroutine Run(IEnumerator a_coroutine, string a_name)
    {
        // If instance doesn't exists and we are shutting down, leave
        if (!MonoSingleton<Runnable>.HasInstance && MonoSingleton<Runnable>.ShuttingDown)
        {
            // Callers must accept a null Coroutine here.
            return null;
        }

        // A null name is tracked under the empty string, the same as an empty name.
        string name = a_name != null ? a_name : string.Empty;
        RunnableRoutine runnable = new RunnableRoutine(a_coroutine, name);

        // If the coroutine passed in is already completed when we passed it through the enumerator
        // and see that it has launched all of it's sub-coroutines, we don't track it
        if (runnable.Coroutine != null)
        {
            if (!Instance.m_coroutineMapping.ContainsKey(name))
            {
                Instance.m_coroutineMapping.Add(name, new List<RunnableRoutine>());
            }

            Instance.m_coroutineMapping[name].Add(runnable);
        }

        return runnable.Coroutine;
    }

    /// <summary>
    /// Stops the named coroutine on the next pulse.
    /// </summary>
    /// <param name="a_name"> Name. </param>
    public static void Stop(string a_name)
    {
        if (!HasInstance)
        {
            return;
        }

        string name = a_name != null ? a_name : string.Empty;

        List<RunnableRoutine> routines = null;

        if (Instance.m_coroutineMapping.TryGetValue(name, out routines))
        {
            for (int i = 0; i < routines.Count; i++)
            {
                // The routine still runs one more step, then is removed.
                routines[i].Stop = true;
            }
        }
    }

    /// <summary>
    /// Cancels next iteration of all coroutines with name.
    /// </summary>
    /// <param name="a_name">Name.</param>
    public static void Cancel(string a_name)
    {
        if (!HasInstance)
        {
            return;
        }

        string name = a_name != null ? a_name : string.Empty;

        List<RunnableRoutine> routines = null;

        if (Instance.m_coroutineMapping.TryGetValue(name, out routines))
        {
            for (int i = 0; i < routines.Count; i++)
            {
                // The routine is removed on its next step without running it.
                routines[i].Cancel = true;
            }
        }
    }

    /// <summary>
    /// Tracked coroutines with passed-in name.
    /// </summary>
    /// <returns>The count.</returns>
    /// <param name="a_name">Name.</param>
    public static int TrackedCount(string a_name)
    {
        if (!HasInstance)
        {
            return 0;
        }

        string name = a_name != null ? a_name : string.Empty;

        List<RunnableRoutine> routines = null;

        // Track all coroutines that haven't been stopped or canceled
        if (Instance.m_coroutineMapping.TryGetValue(name, out routines))
        {
            // Flagged routines stay in the list until their next step removes them, so they are
            // excluded here.
            return routines.Count((x) => { return !(x.Stop || x.Cancel); });
        }

        return 0;
    }

    /// <summary>
    /// Gets all of the currently executing runnables if it exists.
    /// </summary>
    /// <returns>true if there is an executing runnable, false if there isn't</returns>
    /// <param name="a_name">return - Name of all executing runnables</param>
    public static bool GetExecutingRunnables(out List<string> a_name)
    {
        a_name = null;
        if (!HasInstance)
        {
            return false;
        }

        if (Instance.m_executingNames.Count == 0)
        {
            return false;
        }

        // This hands out the live list, which changes as routines step.
        a_name = Instance.m_executingNames;

        return true;
    }

    /// <summary>
    /// Tracks an executing routine
    /// </summary>
    /// <param name="a_name">Name.</param>
    public void PushExecutingRunnable(string a_name)
    {
        Instance.m_executingNames.Add(a_name);

    }

    /// <summary>
    /// Untracks the last executing runnanble
    /// </summary>
    public void PopExecutingRunnable()
    {
        // Removes the most recent push, so it must pair with a PushExecutingRunnable. On an empty
        // list this throws.
        Instance.m_executingNames.RemoveAt(Instance.m_executingNames.Count - 1);
    }

    /// <summary>
    /// Stops the routine.
    /// </summary>
    /// <returns><c>true</c>, if routine was stopped, <c>false</c> otherwise.</returns>
    /// <param name="a_routine">A routine.</param>
    private bool StopRunnableRoutine(RunnableRoutine a_routine)
    {
        if (!HasInstance)
        {
            return true;
        }

        List<RunnableRoutine> routinesToRemove = null;

        // Find the list of routines for the names and remove it
        if (Instance.m_coroutineMapping.TryGetValue(a_routine.Name, out routinesToRemove))
        {
            // The name's list stays in the mapping even when it becomes empty.
            routinesToRemove.Remove(a_routine);

            return true;
        }

        // This returns true whether or not the routine was found.
        Platform.Logging.Logger.LogStatus("Runnable", "Failed to find Routine " + a_routine.Name + " to Stop");

        return true;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (s_onPause != null)
        {
            s_onPause(pauseStatus);
        }
    }

    private void Update()
    {
        if (s_onUpdate != null)
        {
            s_onUpdate();
        }
    }

    public void PulseRunnables()
    {
        if (s_onUpdate != null)
        {
            s_onUpdate();
        }

        // Separate into 2 steps to avoid isCompleted/Invalid operation
        List<RunnableRoutine> routines = new List<RunnableRoutine>();
        foreach (var runnables in m_coroutineMapping)
        {
            routines.AddRange(runnables.Value);
        }

        // Each routine takes one extra step here on top of Unity's own scheduling of it.
        foreach (var runnable in routines)
        {
            runnable.MoveNext();
        }
    }

    #region private classes
    /// <summary>
    /// Wraps a caller's enumerator so each step checks the Cancel and Stop flags and keeps the name
    /// tracking up to date.
    /// </summary>
    private class RunnableRoutine : IEnumerator
    {
        public RunnableRoutine(IEnumerator a_enumerator, string a_refName)
        {
            this.m_enumerator = a_enumerator;
            this.Cancel = false;
            this.Stop = false;
            this.Name = a_refName;

            // Unity steps this routine once inside StartCoroutine, before Coroutine is assigned,
            // so during that first step Coroutine is still null.
            this.Coroutine = Runnable.Instance.StartCoroutine(this);
        }

        #region Properties
        public bool Cancel
        {
            get;
            set;
        }

        public bool Stop
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public Coroutine Coroutine
        {
            get;
            private set;
        }

        public object Current
        {
            get { return m_enumerator.Current; }
        }
        #endregion

        public bool MoveNext()
        {
            // If it's canceled, remove it right away
            if (this.Cancel)
            {
                Runnable.Instance.StopRunnableRoutine(this);
                // Returning false ends the Unity coroutine without advancing the wrapped
                // enumerator.
                return false;
            }

            // Routines with an empty name are never reported as executing. Push and pop bracket
            // one step, so nested routines stack in call order.
            if (Name.Length > 0)
            {
                Runnable.Instance.PushExecutingRunnable(Name);
            }

            m_moveNext = this.m_enumerator.MoveNext();

            if (Name.Length > 0)
            {
                Runnable.Instance.PopExecutingRunnable();
            }

            // if we want to stop the routine, or the routine has no more iterations left, remove it from our tracked routines
            if (!m_moveNext || this.Stop)
            {
                // A null Coroutine means this is the first step run from inside the constructor,
                // before Run added the routine to the mapping, so there is nothing to remove yet.
                if (this.Coroutine != null)
                {
                    Runnable.Instance.StopRunnableRoutine(this);
                }

                return false;
            }

            return m_moveNext;
        }

        public void Reset()
        {
            m_enumerator.Reset();
        }

        #region private fields
        private bool m_moveNext;
        private IEnumerator m_enumerator;
        #endregion
    }
    #endregion

    public static event PauseHandler OnPause
    {
        add { s_onPause += value; }
        remove { s_onPause -= value; }
    }

    public static event Action OnUpdate
    {
        add { s_onUpdate += value; }
        remove { s_onUpdate -= value; }
    }

    #region private fields
    private static PauseHandler s_onPause;
    private static Action s_onUpdate;

    private Dictionary<string, List<RunnableRoutine>> m_coroutineMapping = new Dictionary<string, List<RunnableRoutine>>();
    private List<string> m_executingNames = new List<string>();
    #endregion
}
