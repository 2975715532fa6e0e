/*
 * Store work unit that is started with an EventWaitHandle and has separate Execute and Callback
 * steps.
 */
using System.Threading;

namespace Store
{
  internal interface IStoreTask
  {
    void Start(EventWaitHandle a_finished);
    void Execute();
    void Callback();
  }
}
