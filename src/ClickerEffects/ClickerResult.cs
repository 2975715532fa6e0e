/*
 * Defines the base result type used by clicker effects and a list that passes each call on to
 * every result it holds. ClickerResult provides do-nothing defaults for subclasses to override.
 * ClickerResultList walks its results with a non-null iterator to clone, undo, initialize and
 * forward death notices.
 */
using System;
using System.Xml.Serialization;

namespace ClickerEffects
{
	[Serializable]
	public class ClickerResult : Result 
	{
		public ClickerResult() : base() 
		{
			
		}
		
		// called to get a long string of the result.
		public virtual string GetValue() 
		{
			return "0";
		}
		
		// global initialization point for results.
		public virtual void Initialize()
		{
		
		}
		
		public virtual void Initialize(ClickerEffect a_parentEffect)
		{
		
		}
		
		// undo the result and restore the participant to its previous state.
		public virtual bool UndoResult()
		{
			// Returning true by default lets results with nothing to undo count as undone.
			return true;
		}

		public virtual void OnDeath(EventParticipant a_participant)
		{}
	}
	
	
	[Serializable]
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class ClickerResultList : ResultList 
	{
		public ClickerResultList() : base() 
		{
			
		}
		
		public ClickerResultList(SerializedList a_newList) 
		{
			SetList(a_newList);
		}
		
		public override ResultList Clone () 
		{
            // Clone builds a new list from each result's own Clone, and leaves out any result
            // whose Clone returns null.
            SerializedList results = new SerializedList(typeof(ClickerResult));
            SerializedList.Iterator<ClickerResult> iter = m_results.GetIterator<ClickerResult>();
            while (iter.MoveNextNotNull())
            {
                Result newResult = iter.Item.Clone();
                if (newResult != null)
                {
                    results.Add(newResult);
                }
            }
			return new ClickerResultList (results);
		}
		
		public void UndoResults()
		{
            SerializedList.Iterator<ClickerResult> iter = m_results.GetIterator<ClickerResult>();
            while (iter.MoveNextNotNull())
            {
                // Each result's undo return value is ignored; every non-null entry is undone
                // regardless.
                iter.Item.UndoResult();
            }
		}
		
		public void Initialize(ClickerEffect a_parentEffect)
		{
			// The base list initializes first, then each result receives the parent effect.
			base.Initialize();
            SerializedList.Iterator<ClickerResult> iter = m_results.GetIterator<ClickerResult>();
            while (iter.MoveNextNotNull())
            {
                iter.Item.Initialize(a_parentEffect);
            }
		}

		public virtual void OnDeath(EventParticipant a_participant)
		{
            SerializedList.Iterator<ClickerResult> iter = m_results.GetIterator<ClickerResult>();
            while (iter.MoveNextNotNull())
            {
                // Every non-null result gets the same participant, in list order.
                iter.Item.OnDeath(a_participant);
            }
		}
	}
}
