using System;
using System.Threading.Tasks;

namespace Jalsalix.Container.Inj
{
    /// <summary>
    /// The host controller as page script sees it: script registers its sinks and reports the
    /// outcome of asynchronous operations.
    /// </summary>
    public interface IClientHostOperations
    {
        void RegisterSynchronousSink(object sink);

        void RegisterAsynchronousSink(object sink);

        void AsyncOperationSuccess(string operationName, string operationGuid, object result);

        void AsyncOperationFailure(string operationName, string operationGuid, object result);

        void SignOnCompleteNotify(string wsfCallbackContext);
    }

    /// <summary>
    /// The host controller as the host sees it: calls into the sinks page script registered.
    /// </summary>
    public interface IClientScriptExecutor
    {
        dynamic Call(string operationName, params object[] arguments);

        Task<dynamic> AsyncCall(string operationName, TimeSpan timeout, params object[] arguments);

        Task<dynamic> AsyncCallWithCustomKickoff(TimeSpan timeout, Action<string> kickoffOperation);
    }

    /// <summary>
    /// Script operations the host asks of the page.
    /// </summary>
    public interface IClientScriptOperations
    {
        Task<bool> HasValidSession(TimeSpan timeout);

        void LogEventDetails(string eventName, string eventArgs);
    }

    /// <summary>
    /// A failure page script reported for an asynchronous operation.
    /// </summary>
    public class JavaScriptException : Exception
    {
        public JavaScriptException(string message)
            : base(message)
        {
        }
    }
}
