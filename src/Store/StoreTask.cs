/*
 * Adapts an IStoreTask listener to a BackgroundTask. PreProcess hands the listener a manual-reset
 * wait handle, Process runs Execute and blocks until the listener sets that handle, and Complete
 * calls the listener's Callback.
 */
using System.Collections;
using System.Threading;
using Platform.Logging;

namespace Store
{
	class StoreTask : BackgroundTask
	{
		private IStoreTask m_listener;
		private EventWaitHandle m_finished = new EventWaitHandle(false, EventResetMode.ManualReset);

		public StoreTask(IStoreTask a_listener)
		{
			m_listener = a_listener;
		}

		public override void PreProcess()
		{
			m_listener.Start(m_finished);
			Logger.LogStatus ("StoreTask", m_listener.GetType().Name + " PreProcess.");
		}

		public override void Process()
		{
			m_listener.Execute();
			// If the listener never sets the handle, Process never returns.
			m_finished.WaitOne();
			Logger.LogStatus ("StoreTask", m_listener.GetType().Name + " Finished Processing.");
		}

		public override IEnumerator Complete()
		{
			m_listener.Callback();
			yield break;
		}
	}
}
