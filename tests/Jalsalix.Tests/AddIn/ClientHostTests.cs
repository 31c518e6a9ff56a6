/*
 * Drives the add-in's script-host bridge from both sides: the executor sends calls toward the
 * page, and PageSinks stands in for the page script that receives them. The constructor starts the
 * site, a document and the add-in, then registers one sinks object for both synchronous and
 * asynchronous operations. An asynchronous call is matched to its reply by the operation guid the
 * sink records, which the test passes back through AsyncOperationSuccess or AsyncOperationFailure.
 * Tests whose outcome depends on a time-out pump the UI message loop until the task completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalsalix.Container;
using Jalsalix.Container.Inj;
using Minerex.Utility;
using Xunit;

namespace Jalsalix.Tests.AddIn
{
    /// <summary>The script-host bridge as the add-in's start-up registers it, with page-script sinks.</summary>
    public class ClientHostTests : AddInFixture
    {
        public class PageSinks
        {
            public string Operation;
            public string Guid;
            public object[] Arguments;

            /// <summary>
            /// Echoes the name and the JSON text so a test sees exactly how the executor serialized
            /// its arguments: Sum with 1 and "a" gives Sum:[1,"a"].
            /// </summary>
            public object PerformSyncWsfBridgerOperation(string operationName, string argumentsJson)
            {
                return operationName + ":" + argumentsJson;
            }

            /// <summary>
            /// Keeps only the latest call; the recorded guid is what a reply must carry to complete
            /// that call's task.
            /// </summary>
            public void PerformAsyncWsfBridgerOperation(string operationName, string operationGuid, object[] arguments)
            {
                Operation = operationName;
                Guid = operationGuid;
                Arguments = arguments;
            }
        }

        private readonly PageSinks sinks = new PageSinks();
        private readonly IClientScriptExecutor executor;
        private readonly IClientHostOperations host;

        public ClientHostTests()
        {
            StartSite();
            OpenDocument();
            Host.StartAddIn();
            executor = JalsalixLocator.Get<IClientScriptExecutor>();
            host = JalsalixLocator.Get<IClientHostOperations>();
            host.RegisterSynchronousSink(sinks);
            host.RegisterAsynchronousSink(sinks);
        }

        /// <summary>Time-outs and continuations run on the add-in's UI scheduler: pump it as Word's message loop does.</summary>
        private static void Pump(TimeSpan most, Func<bool> done)
        {
            var until = DateTime.Now + most;
            // Reaching the deadline ends the loop without failing; the caller's next assertion is
            // what reports the time-out.
            while (!done() && DateTime.Now < until)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void SynchronousCallReachesThePageWithJsonArguments()
        {
            Assert.Equal("Sum:[1,\"a\"]", (string)executor.Call("Sum", 1, "a"));
        }

        [Fact]
        public void AsyncCallIsCompletedByThePage()
        {
            Task<dynamic> call = executor.AsyncCall("Fetch", TimeSpan.FromSeconds(10), "x");
            // Checked as soon as AsyncCall returns, so the page must be reached before the task
            // completes.
            Assert.Equal("Fetch", sinks.Operation);

            host.AsyncOperationSuccess("Fetch", sinks.Guid, "done");

            Assert.Equal("done", (string)call.Result);
        }

        [Fact]
        public void AsyncCallFailureCarriesThePageError()
        {
            Task<dynamic> call = executor.AsyncCall("Fetch", TimeSpan.FromSeconds(10));

            host.AsyncOperationFailure("Fetch", sinks.Guid, "not signed in");

            // Wait wraps the task's fault in an AggregateException; the inner exception holds the
            // page's message, prefixed by the operation name.
            var error = Assert.IsType<JavaScriptException>(Assert.Throws<AggregateException>(() => call.Wait()).InnerException);
            Assert.Equal("Fetch failure: not signed in", error.Message);
        }

        [Fact]
        public void AsyncCallIsCancelledAtItsTimeoutAndLateRepliesAreIgnored()
        {
            string guid = null;
            // The custom kickoff hands over the generated id instead of calling the page, so only
            // the 100 ms time-out can end this call.
            Task<dynamic> call = executor.AsyncCallWithCustomKickoff(TimeSpan.FromMilliseconds(100), id => guid = id);

            Pump(TimeSpan.FromSeconds(10), () => call.IsCompleted);
            Assert.True(call.IsCanceled);
            // A reply that arrives after cancellation leaves the task cancelled, even when it
            // carries the right guid.
            host.AsyncOperationSuccess("late", guid, "ignored");
            Assert.True(call.IsCanceled);
        }
        [Fact]
        public void MainSignOnOpensTheLoginAndEndsCancelledAtItsTimeout()
        {
            var operations = JalsalixLocator.Get<Jalsalix.Container.Word.IContainerOperations>();

            Task<object> signOn = operations.PerformMainSignOn(TimeSpan.FromMilliseconds(200), showWsfContainerWhenDone: true);

            // Exactly one login modal must be open while the sign-on waits.
            var modal = Assert.Single(System.Windows.Forms.Application.OpenForms.OfType<JalsalixModal>());
            Pump(TimeSpan.FromSeconds(10), () => signOn.IsCompleted);
            Assert.True(signOn.IsCanceled);
            modal.Close();
            Pump(TimeSpan.FromMilliseconds(200), () => false); // the kickoff ends once the login closes
        }
    }
}
