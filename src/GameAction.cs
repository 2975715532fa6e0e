/*
 * Holds a saved list of keyframes and plays them against a GameActionContext. OnPostLoad rebuilds
 * the loaded list, sorts it by keyframe time with QuickSort and records the latest keyframe time.
 * Initialize and Reset pass through to each keyframe and zero the max run time. Each UpdateAction
 * call first runs any target keyframe held by the context, then runs keyframes whose scaled time
 * falls after LastActionTime and at or before CurrentActionTime. Stop then walks the keyframes
 * latest first and stops those whose time has been reached.
 */
using UnityEngine;

[System.Serializable]
public class GameAction 
{
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public string m_sName;
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public int m_nPriorityLevel; 
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bQueueAction;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bForceRunImmediately;


	/// <summary>
	/// Latest keyframe time found by OnPostLoad; this class only ever raises it and never lowers
	/// it.
	/// </summary>
	protected float m_fLastKeyFrameTime;
	/// <summary>
	/// Stop uses this when it is larger than the time passed in; Initialize, Reset and Stop set it
	/// to zero, and here only the MaxRunTime setter raises it.
	/// </summary>
	protected float m_fMaxRunTime;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
  public SerializedList m_keyFrames = new SerializedList(typeof(KeyFrame));

  public GameAction()
  {
	}

	public float MaxRunTime
	{
		get{ return m_fMaxRunTime; }
		set{ m_fMaxRunTime = value; }
	}

	public int PriorityLevel
    {
        get { return m_nPriorityLevel; }
        set { m_nPriorityLevel = value; }
    }

    public bool QueueAction
    {
        get { return m_bQueueAction; }
        set { m_bQueueAction = value; }
    }

    public bool HasKeyFrames
    {
        get { return m_keyFrames.Count > 0; }
    }

    /// <summary>
    /// Sums each keyframe's own duration, then adds the latest keyframe time. Keyframes at 0.5
    /// (duration 1) and 2.0 (duration 0.25) give 1.25 + 2.0 = 3.25. An empty list gives 0.
    /// </summary>
    public float GetDuration(GameActionContext a_pContext)
    {
        float fDuration		= 0;
		float fLastKeyFrame	= 0;
		
		SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
		while(iter.MoveNextNotNull())
		{
			KeyFrame keyFrame = iter.Item;
			fLastKeyFrame = MathUtility.Max(fLastKeyFrame, keyFrame.GetTime());
			fDuration += keyFrame.GetDuration(a_pContext);
		}
		fDuration += fLastKeyFrame;

		return(fDuration);
    }

    /// <summary>
    /// Linear search that returns the first keyframe whose name matches, or null; SetTargetKeyFrame
    /// looks up its target through this.
    /// </summary>
    public KeyFrame FindKeyFrame(string a_sKeyFrame)
    {
		SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
		while(iter.MoveNextNotNull())
		{
			KeyFrame keyFrame = iter.Item;
			if(keyFrame.GetName() == a_sKeyFrame)
			{
				return(keyFrame);
			}
		}
        return null;
    }

    public SerializedList GetKeyFrames()
    {
        return m_keyFrames;
    }

    public float GetLastKeyFrameTime()
    {
        return m_fLastKeyFrameTime;
    }

    public string GetName()
    {
        return m_sName;
    }

    public void Initialize(GameObject a_owner)
    {
		SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while(iter.MoveNextNotNull())
		{
			iter.Item.Initialize(a_owner, this);
		}

		m_fMaxRunTime = 0;
    }

    public virtual void OnPostLoad()
    {	
        if(m_keyFrames != null)
		{
			// The list type is set again before LoadList so the loaded entries come back as
			// KeyFrame.
			m_keyFrames.SetListType(typeof(KeyFrame));
			m_keyFrames.LoadList();	

			// Sorting by time fixes the order UpdateAction runs keyframes in and the latest-first
			// order Stop uses.
			SortKeys();

			SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
	        while(iter.MoveNextNotNull())
			{
				KeyFrame kf = iter.Item;
				if( kf.GetTime() > m_fLastKeyFrameTime )
				{
					m_fLastKeyFrameTime = kf.GetTime();
				}
			}	
		}
	}

	public void Reset()
	{
		SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
        while(iter.MoveNextNotNull())
		{
			iter.Item.Reset();
		}
		m_fMaxRunTime = 0;
	}

	// This function assumes the SerializedList.m_list is actually not null
	// and the m_type is an instance of KeyFrame
	public void SortKeys()
	{
		// Not 2 or more... just get out of here!
		if(m_keyFrames.Count <= 1)
		{
			return;
		}
		// Sorts the whole list in place, ascending by time; keyframes with equal times can change
		// places.
		QuickSort(m_keyFrames, 0, m_keyFrames.Count - 1);
	}

	private static KeyFrame GetKeyFrame(object a_object)
	{
		return a_object as KeyFrame;
	}
	// Quicksort algorithm - needed to sort the keys
	public void QuickSort(SerializedList a_keyList, int a_left, int a_right) 
	{
		// This count check covers only the whole list; subranges are bounded by a_left and
		// a_right.
		if(a_keyList.Count <= 1)
		{
			return;
		}
		
		int i = a_left;
		int j = a_right;
		// Pivot is the middle element's time. For times [3,1,2] the pivot is 1; index 0 swaps with
		// index 1 to give [1,3,2], then the recursion on indices 1..2 swaps them to give [1,2,3].
		float fPivot = GetKeyFrame(a_keyList[(i+j)/2]).GetTime();

		while( i<= j) 
		{
			//increment i to first element such that its time is greater or equal to fPivot
			while(GetKeyFrame(a_keyList[i]).GetTime().CompareTo(fPivot) < 0) 
				i++;
			//decrement j to first element such that its time is less or equal to fPivot
			while(GetKeyFrame(a_keyList[j]).GetTime().CompareTo(fPivot) > 0) 
				j--;
			//if we find i and j that are out of order at this point then we swap them
			if(i <= j) 
			{
				object temp = a_keyList[i];
				a_keyList[i] = a_keyList[j];
				a_keyList[j] = temp;
				
				//iterate the counters after the swap
				i++;
				j--;
			}
		}
		if(a_left < j) QuickSort(a_keyList, a_left, j);
		if (i < a_right) QuickSort(a_keyList, i, a_right);
	}

    public void Stop(GameActionContext a_pContext, float a_fCurrentTime)
    {
        if (m_keyFrames.Count > 0)
		{
			// fMax is the larger of the current time and m_fMaxRunTime.
			float fMax = a_fCurrentTime;
			if(m_fMaxRunTime > a_fCurrentTime)
			{
				fMax = m_fMaxRunTime;
			}

			SerializedList.ReverseIterator<KeyFrame> iter = m_keyFrames.GetReverseIterator<KeyFrame>();
			while(iter.MoveNextNotNull())
			{
				KeyFrame keyFrame = iter.Item;
				// Keyframes later than fMax are not stopped. Times here are compared unscaled,
				// whereas UpdateAction multiplies them by the context duration scale.
				if(keyFrame.GetTime() <= fMax)
				{
					keyFrame.Stop(a_pContext);
				}
			}
		}
		m_fMaxRunTime = 0;
    }

	public bool UpdateAction(GameActionContext a_pContext)
	{
		if(a_pContext == null)
		{
			// A null context is reported as finished.
			return(true);
		}
		bool hitMaxKeyFrame = false;

		// store the current execute key frame
		KeyFrame targetExecKeyFrame = a_pContext.GetTargetKeyFrame();
		if(targetExecKeyFrame != null)
		{
			// The target is cleared before its commands run, so a command that sets a new target,
			// such as SetTargetKeyFrame, keeps that target for the next update.
			a_pContext.SetTargetKeyFrame(null);
			targetExecKeyFrame.ExecuteCommands(a_pContext);
		}
		
		SerializedList.Iterator<KeyFrame> iter = m_keyFrames.GetIterator<KeyFrame>();
		while(iter.MoveNextNotNull())
		{
			KeyFrame keyFrame = iter.Item;
			// The target has already run this update, so it is skipped here.
			if(targetExecKeyFrame == keyFrame)
			{
				continue;
			}
			// With scale 2, a key at 0.5 becomes 1.0. It runs when LastActionTime is 0.8 and
			// CurrentActionTime is 1.1. On the next update LastActionTime is 1.1, so it does not
			// run again.
			float fKeyTime = keyFrame.GetTime() * a_pContext.GetDurationScale();
			if(fKeyTime > a_pContext.CurrentActionTime )
			{
				// not done with all the keyframes
				hitMaxKeyFrame = true;
			}
			else if(fKeyTime > a_pContext.LastActionTime)
			{
				keyFrame.ExecuteCommands(a_pContext);	
			}
		}

		// Returns true only when no keyframe lies beyond the current time.
		return(!hitMaxKeyFrame);
    }
}
