using System.Collections;
using System.Collections.Generic;

namespace Platform.Login
{
	/// <summary>
	/// Base class for queuing requests to make sure they're processed sequentially through <see cref="Runnable"/>.
	/// </summary>
	public abstract class RequestQueue
	{
		protected abstract bool IsComplete();
		protected abstract void OnComplete();
		protected abstract IEnumerator OnProcess();
		protected abstract Queue<RequestQueue> InternalQueue { get; }

		/// <summary>
		/// Starts processing the request queue.
		/// </summary>
		public void Enqueue()
		{
			// A request that is already complete is reported at once and never enters the queue.
			if (IsComplete())
			{
				OnComplete();
				return;
			}

			InternalQueue.Enqueue(this);

			//The first queued operation is responsible for starting the process, the rest simply enqueue and wait for processing.
			if (InternalQueue.Count == 1)
			{
				Runnable.Run(Process(false), "LoginEnqueue");
			}
		}

		/// <summary>
		/// Dequeues this request (assuming this request is the next one to be processed).
		/// </summary>
		protected void Dequeue()
		{
			// Removes only when this request is at the head, then starts the next one, checking
			// first whether it already completed while waiting.
			var queueItem = InternalQueue.Peek();
			if (queueItem == this)
			{
				InternalQueue.Dequeue();
			}

			if (InternalQueue.Count > 0)
			{
				Runnable.Run(InternalQueue.Peek().Process(true), "LoginDequeue");
			}
		}

		/// <summary>
		/// Coroutine for calling <see cref="OnProcess"/> to perform the operation for this queue entry.
		/// </summary>
		/// <param name="a_checkComplete">If set to <c>true</c> a_check complete.</param>
		protected IEnumerator Process(bool a_checkComplete)
		{
			//This allows for checking if asynchronous actions have completed and just sending an OnComplete immediately.
			if (a_checkComplete && IsComplete())
			{
				OnComplete();
				Dequeue();
				yield break;
			}

			//Wait for the derived class to process
			yield return Runnable.Run(OnProcess(), "LoginQueueProcess");

			Dequeue();
			yield break;
		}
	}
}
