using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Jalsalix.Container.Inj;
using Minerex.West.JalsalixWsfBridge;

namespace Jalsalix.Container
{
    public class DpiChangedEventArgs : EventArgs
    {
        public DpiChangedEventArgs(float prevDpi, float currDpi)
        {
            PrevDpi = prevDpi;
            CurrDpi = currDpi;
        }

        public float PrevDpi { get; private set; }

        public float CurrDpi { get; private set; }
    }

    /// <summary>
    /// COM-visible so page script can call back into the host through this object.
    /// </summary>
    [ComVisible(true)]
    public class ClientHostController : IClientHostOperations, IClientScriptExecutor
    {
        public ClientHostController(Func<ILegacyInterop> legacyInteropAccessor, TaskScheduler scheduler)
        {
            this.legacyInteropAccessor = legacyInteropAccessor;
            this.scheduler = scheduler;
        }

        public void RegisterSynchronousSink(object sink)
        {
            this.syncSink = sink;
        }

        public void RegisterAsynchronousSink(object sink)
        {
            this.asyncSink = sink;
        }

        public void AsyncOperationSuccess(string operationName, string operationGuid, object result)
        {
            // A string that is not a valid Guid throws here before any lookup.
            Guid opGuid = new Guid(operationGuid);
            // An id that is unknown, already completed or already timed out is ignored, so a late
            // reply after cancellation has no effect.
            if (!silentOperationsMap.TryRemove(opGuid, out var tcs)) return;

            tcs.TrySetResult(result);
        }

        public void AsyncOperationFailure(string operationName, string operationGuid, object result)
        {
            Guid opGuid = new Guid(operationGuid);
            if (!silentOperationsMap.TryRemove(opGuid, out var tcs)) return;

            tcs.TrySetException(new JavaScriptException((operationName ?? "") + " failure: " + (result == null ? "no result" : result.ToString())));
        }

        public dynamic Call(string operationName, object[] arguments)
        {
            if (syncSink == null) throw new System.InvalidOperationException("No javascript sink registered for performing synchronous operations.");

            // Arguments reach the page as one JSON array string.
            return syncSink.PerformSyncWsfBridgerOperation(operationName, JsonConvert.SerializeObject(arguments));
        }

        /// <summary>
        /// The operationName should not have play a part in the method signature of the actual WSF provider, as it is a re-entrant mechanism
        /// and return values from the WSF provider should be delivered in separate [operationType]Complete/[operationType]Cancel methods.
        /// </summary>
        /// <param name="operationName">The WSF Provider compliant method name.</param>
        /// <param name="arguments">The arguments parameter gets passed to the WSF Provider method.</param>
        /// <returns>Any return values of the WSF provider method, would not be returned, once the WSF provider is implemented as a 
        /// proper Complete/Cancel type of async provider.
        /// 
        /// Please note, that at the moment async calls need to throw upon WSF provider operationTimeout (which defaults to syncOperationTimeout).
        /// </returns>
        public Task<dynamic> AsyncCall(string operationName, TimeSpan timeout, params object[] arguments) => AsyncCallOrCustomKickoff(timeout, operationName, arguments);
        public Task<dynamic> AsyncCallWithCustomKickoff(TimeSpan timeout, Action<string> kickoffOperation) => AsyncCallOrCustomKickoff(timeout, null, null, kickoffOperation);

        /// <summary>
        /// Either operationName or kickoffOperation must be given; with both null the kickoff call
        /// throws a NullReferenceException after the id is already registered.
        /// </summary>
        private Task<dynamic> AsyncCallOrCustomKickoff(TimeSpan timeout, string operationName, object[] arguments, Action<string> kickoffOperation = null)
        {
            if (!string.IsNullOrEmpty(operationName) && asyncSink == null)
            {
                throw new System.InvalidOperationException("No javascript sink registered for performing asynchronous operations.");
            }

            // Every operation needs a timeout to be removed from the map, otherwise an unanswered
            // call would stay tracked forever.
            if (timeout == TimeSpan.MaxValue)
            {
                throw new System.ArgumentException("Infinite timeout operations are not supported due to state tracking required.");
            }

            var operationGuid = Guid.NewGuid();
            string operationGuidStr = operationGuid.ToString("N");

            var tcs = new TaskCompletionSource<dynamic>();
            // The completion source is registered before the kickoff so that a reply arriving
            // immediately can still find it.
            if (!silentOperationsMap.TryAdd(operationGuid, tcs))
            {
                throw new System.InvalidOperationException("Unexpected duplicate operation guid");
            }

            try
            {
                if (operationName != null)
                {
                    asyncSink.PerformAsyncWsfBridgerOperation(operationName, operationGuid.ToString("N"), arguments);
                }
                else
                {
                    // The custom kickoff receives the id in "N" form (32 hex digits, no dashes),
                    // matching the form the success and failure callbacks parse.
                    kickoffOperation(operationGuidStr);
                }
            }
            catch
            {
                // A kickoff that throws gets no timeout, so its entry is removed here.
                silentOperationsMap.TryRemove(operationGuid, out _);
                throw;
            }

            Delay(timeout).ContinueWith(t =>
            {
                // Only the first of reply or timeout removes the entry; whichever loses does
                // nothing.
                if (!silentOperationsMap.TryRemove(operationGuid, out var ct)) return;

                // The timeout continuation runs on the scheduler given to the constructor.
                tcs.TrySetCanceled();
            }, scheduler);

            return tcs.Task;
        }

        public void SignOnCompleteNotify(string wsfCallbackContext)
        {
            legacyInteropAccessor().SignOnCompleteNotify(wsfCallbackContext);
        }

        /// <summary>
        /// Timer-based delay; a duration of 0 or above Int32.MaxValue milliseconds makes the
        /// Interval setter throw.
        /// </summary>
        private static Task Delay(TimeSpan duration)
        {
            var tcs = new TaskCompletionSource<bool>();
            Timer timer = new Timer();
            timer.Elapsed += delegate { tcs.TrySetResult(true); };
            timer.Interval = duration.TotalMilliseconds;
            timer.AutoReset = false;
            timer.Start();

            return tcs.Task;
        }

        private Func<ILegacyInterop> legacyInteropAccessor;
        private TaskScheduler scheduler;
        private dynamic syncSink;
        private dynamic asyncSink;
        private ConcurrentDictionary<Guid, TaskCompletionSource<dynamic>> silentOperationsMap = new ConcurrentDictionary<Guid, TaskCompletionSource<dynamic>>();
    }
}
