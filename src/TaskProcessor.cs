/*
 * Runs BackgroundTask work on one worker thread and hands finished tasks back to the Runnable
 * update loop. AddTask calls PreProcess on the caller's thread, queues the task and signals the
 * worker, which drains the pending queue, calling Process and moving each task to the completed
 * queue. Update, hooked to Runnable.OnUpdate by Start, polls for completed work and calls Finish,
 * which runs Complete as a Runnable coroutine and then sets IsComplete. Stop signals the worker,
 * joins it, unhooks Update and flushes completed tasks once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Platform.Utility;

public abstract class BackgroundTask
{
    public BackgroundTask()
    {
        IsComplete = false;
    }

    public bool IsComplete { get; private set; }

    public virtual void PreProcess()
    {
    }

    public abstract void Process();

    public void Finish()
    {
        Runnable.Run(FinishCR(), "TaskFinish");
    }
        
    /// <summary>
    /// IsComplete is set only once this coroutine resumes after yielding the Runnable.Run result
    /// for Complete.
    /// </summary>
    IEnumerator FinishCR()
    {
        yield return Runnable.Run(Complete(), "TaskFinishCallback");
        IsComplete = true;
    }

    public abstract IEnumerator Complete();
}

public class TaskProcessor
{
    public TaskProcessor()
    {
        // ThreadProc treats the last index as the stop signal and any other index as new work, so
        // the stop event must stay last.
        processorEvents = new WaitHandle[2];
        processorEvents[0] = m_addedTaskEvent;
        processorEvents[1] = m_stopProcessingEvent;

        processThread = new Thread(new ParameterizedThreadStart(ThreadProc));
        processThread.Name = "TaskProcessor";
    }

    public bool IsActive { get; private set; }

    /// <summary>
    /// Auto-reset events clear after waking one wait, so several AddTask calls before the worker
    /// wakes collapse into one signal; the worker drains the whole queue to cover this.
    /// </summary>
    EventWaitHandle m_addedTaskEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    EventWaitHandle m_completedTaskEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    EventWaitHandle m_stopProcessingEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    private WaitHandle[] processorEvents;
    private Thread processThread;

    SyncQueue<BackgroundTask> m_pendingTasks = new SyncQueue<BackgroundTask>();
    SyncQueue<BackgroundTask> m_completedTasks = new SyncQueue<BackgroundTask>();

    public void Start()
    {
        // make sure the runnable is instantiated
        Singleton<Runnable>.Instance();
        
        Runnable.OnUpdate += Update;
        processThread.Start(this);
        IsActive = true;
    }

    public void Stop()
    {
        IsActive = false;
        m_stopProcessingEvent.Set();
        // wait for the thread to come back 
        if (processThread.ThreadState != System.Threading.ThreadState.Unstarted)
        {
            // Blocks the caller until the worker sees the stop event; a Process already running
            // finishes first.
            processThread.Join();
        }
        Runnable.OnUpdate -= Update;
            
        // start flushing out the remaining tasks.
        Update();
    }

    public void AddTask(BackgroundTask a_task)
    {
        a_task.PreProcess();
        m_pendingTasks.LockEnqueue(a_task);
        m_addedTaskEvent.Set();
    }

    private void ThreadProc(object context)
    {
        // Attaches the worker to the Android JNI so Process can make Java calls; it is detached
        // after the loop ends.
        UnityEngine.AndroidJNI.AttachCurrentThread();
        bool bHandle = true;

        while(bHandle)
        {
            try
            {
                // WaitAny returns the lowest signaled index, so if work and stop are both set,
                // index 0 wins, the pending queue is drained, and stop is seen on the next wait.
                int count = WaitHandle.WaitAny(processorEvents);
                if (count == processorEvents.Length - 1)
                {
                    bHandle = false;
                    continue;
                }
                
                // process all out of the pending tasks.
                while (!m_pendingTasks.LockQueueEmpty())
                {
                    // The null check covers the default(T) that LockDequeue returns on an empty
                    // queue.
                    BackgroundTask pTask = m_pendingTasks.LockDequeue();
                    if (pTask != null)
                    {
                        //process the task.
                        pTask.Process();

                        //Move it to the completed queue
                        m_completedTasks.LockEnqueue(pTask);
                        // Update uses this signal to skip the completed queue on frames where
                        // nothing finished.
                        m_completedTaskEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // A task that throws is logged and dropped; the worker keeps running and is woken
                // again to drain the tasks still pending.
                Debug.LogException(e);
                m_addedTaskEvent.Set();
            }
        }
        UnityEngine.AndroidJNI.DetachCurrentThread();
    }

    void Update()
    {
        // WaitOne(0) polls without blocking and, as the event is auto-reset, consumes the signal.
        if (m_completedTaskEvent.WaitOne(0))
        {
            while (!m_completedTasks.LockQueueEmpty())
            {
                BackgroundTask pTask = m_completedTasks.LockDequeue();
                pTask.Finish();
            }
        }
    }
}
