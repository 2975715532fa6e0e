/*
 * Wraps Queue<T> operations in locks so producer and consumer threads can share a queue, in two
 * forms: SyncQueue locks on its own private object, while the StaticUtil extensions lock on the
 * queue instance itself. Dequeue and peek return default(T) on an empty queue instead of throwing,
 * and the empty test reads Count under the same lock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Platform.Utility
{
   internal class SyncQueue<T> : Queue<T>
   {
      private object m_syncRoot = new object();
      public SyncQueue()
         : base()
      {
      }

      public bool IsSynchronized
      {
         get { return m_syncRoot != null; }
      }

      protected object SyncRoot
      {
         get { return m_syncRoot; }
      }

      public void LockEnqueue(T a_item)
      {
         lock (SyncRoot)
         {
            base.Enqueue(a_item);
         }
      }

      /// <summary>
      /// On an empty queue this returns default(T), null for reference types, so a caller cannot
      /// tell an empty queue from a stored default value.
      /// </summary>
      public T LockDequeue()
      {
         T item = default(T);
         lock (SyncRoot)
         {
            if (Count > 0)
            {
               item = base.Dequeue();
            }
         }

         return item;
      }

      public T LockPeek()
      {
         T item = default(T);
         lock (SyncRoot)
         {
            if (Count > 0)
            {
               item = base.Peek();
            }
         }

         return item;
      }

      /// <summary>
      /// The answer is only current while the lock is held; another thread may change the queue
      /// right after, so a following LockDequeue can still get default(T).
      /// </summary>
      public bool LockQueueEmpty()
      {
         bool bCount = true;
         lock (SyncRoot)
         {
            bCount = Count <= 0;
         }

         return bCount;
      }
   }
}

/// <summary>
/// On a variable typed as SyncQueue, its own instance methods win over these extensions in overload
/// resolution, so these run only through a Queue&lt;T&gt; reference.
/// </summary>
public static class StaticUtil
{
	public static void LockEnqueue<T>(this Queue<T> @this, T a_item)
	{
		lock (@this)
		{
			@this.Enqueue(a_item);
		}
	}

	public static T LockDequeue<T>(this Queue<T> @this)
	{
		T item = default(T);
		lock (@this)
		{
			if (@this.Count > 0)
			{
				item = @this.Dequeue();
			}
		}

		return item;
	}

	public static T LockPeek<T>(this Queue<T> @this)
	{
		T item = default(T);
		lock (@this)
		{
			if (@this.Count > 0)
			{
				item = @this.Peek();
			}
		}

		return item;
	}

	public static bool LockQueueEmpty<T>(this Queue<T> @this)
	{
		bool bCount = true;
		lock (@this)
		{
			bCount = @this.Count <= 0;
		}

		return bCount;
	}
}
