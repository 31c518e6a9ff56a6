using System.Collections.Generic;
using System.Threading.Tasks;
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
            var state = new StateManager(new Dockable());
            var ran = new List<Window>();
            state.SetInitializing(first);
            state.SubscribeOnInitialized(first, w => { ran.Add(w); Task.Run(() => state.UnsubscribeOnInitialized(second)).Wait(300); });
            state.SubscribeOnInitialized(second, w => ran.Add(w));

            state.SetInitialized();

            Assert.Equal(new[] { first, second }, ran);
        }

        private class Dockable : IDockable
        {
            public void DockApplication(string identifier = null) { }
            public void HideContainer() { }
            public void OpenFeatureInContainer(string returnUrl, string feature) { }
            public void SetContainerInFocus() { }
            public void SpawnApplication(bool docked = true) { }
            public void UndockApplication(string identifier = null) { }
            public void ToggleActiveSideBar(bool showJalsalixSidebar) { }
            public void ToggleSideBar(Window window, bool show) { }
            public bool GetSideBarVisibility(object taskPane) => false;
        }
    }
}
