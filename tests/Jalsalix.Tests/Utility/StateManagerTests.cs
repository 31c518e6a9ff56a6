/*
 * Checks that a StateManager still runs every OnInitialized handler when one handler unsubscribes
 * another window from a different thread while SetInitialized is running them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalsalix.Tests.ProductLoading;
using Jalsalix.Utility;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class StateManagerTests
    {
        [Fact]
        public void UnsubscribingFromAnotherThreadWaitsForTheHandlersToRun()
        {
            var app = new Application();
            Window first = app.Documents.Add().ActiveWindow, second = app.Documents.Add().ActiveWindow;
            var state = new StateManager(new DockableDouble());
            var ran = new List<Window>();
            state.SetInitializing(first);
            // The first handler waits at most 300 ms for the unsubscribe of the second window,
            // which runs on another thread.
            state.SubscribeOnInitialized(first, w => { ran.Add(w); Task.Run(() => state.UnsubscribeOnInitialized(second)).Wait(300); });
            state.SubscribeOnInitialized(second, w => ran.Add(w));

            state.SetInitialized();

            // The second window's handler still runs, after the first one's.
            Assert.Equal(new[] { first, second }, ran);
        }
    }
}
