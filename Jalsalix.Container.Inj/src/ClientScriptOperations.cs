/*
 * Wraps a script executor so callers can ask whether a session is valid and forward logged events,
 * turning the JSON argument text into an object before the call.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Jalsalix.Utility;


namespace Jalsalix.Container.Inj
{
    public class ClientScriptOperations : IClientScriptOperations
    {
        private IClientScriptExecutor operationController;
        private TaskScheduler scheduler;

        public ClientScriptOperations(IClientScriptExecutor operationController, TaskScheduler scheduler)
        {
            this.operationController = operationController;
            this.scheduler = scheduler;
        }

        public Task<bool> HasValidSession(TimeSpan timeout)
        {
            try
            {
                // A faulted or cancelled call yields false instead of throwing, and the
                // continuation runs on the injected scheduler.
                return operationController.AsyncCall("HasValidSession", timeout).ContinueWith(t => t.Status == TaskStatus.RanToCompletion ? (bool)t.Result : false, scheduler);
            }
            catch (Exception)
            {
                // If starting the call throws at once, a task returning false keeps the same
                // result shape.
                return Task.Factory.StartNew(() => { return false; });
            }


        }

        public void LogEventDetails(string eventName, string eventArgs)
        {
            operationController.Call("LogEventDetails", eventName, JsonConvert.DeserializeObject(eventArgs));
        }
    }
}
