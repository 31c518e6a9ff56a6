/*
 * Checks how the add-in loads a background product and later prolongs its session. A products.xml
 * in the fixture's TRIAD folder maps the product code to a fresh id. The add-in then starts, and
 * the located BackgroundProduct gets a manifest and site addresses carrying the same code and id.
 * The private start-up methods are invoked through Call. After loading, the test checks the
 * window's task pane, the analysis state keyed by window handle and the product's session. A
 * processor registered under the same product id must then see its expiry move later once the
 * session is prolonged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jalsalix.Container;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Word;
using Minerex.Utility;
using Xunit;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace Jalsalix.Tests.AddIn
{
    public class BackgroundTests : AddInFixture
    {
        /// <summary>
        /// Must match between the products.xml key and the manifest's Code and ProductCode, or the
        /// two would name different products.
        /// </summary>
        private const string Code = "BGP";
        /// <summary>
        /// A new id for each test instance, so the ProductId assertion can only pass if the value
        /// came from this test's files.
        /// </summary>
        private readonly string productId = Guid.NewGuid().ToString("D");

        /// <summary>Nothing in the add-in calls these (see the README): they are reached as written.</summary>
        private void Call(string method, params object[] args)
        {
            typeof(ThisAddIn).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Host.AddIn, args);
        }

        [Fact]
        public void LoadedBackgroundProductHasHiddenPaneStateAndProlongedSession()
        {
            StartSite(AllowedPort);
            var document = OpenDocument();
            File.WriteAllText(Path.Combine(Folder, "TRIAD", "products.xml"), "<products><product key=\"" + Code + "\">" + productId + "</product></products>");
            Host.StartAddIn();
            var background = JalsalixLocator.Get<BackgroundProduct>();
            background.ConfigureFeatureManifest(Code, "{\"Manifest\":{\"Id\":\"" + productId + "\",\"Code\":\"" + Code + "\",\"Version\":\"1.0\"}}",
                "{\"Id\":\"" + productId + "\",\"ProductCode\":\"" + Code + "\",\"SiteUri\":\"" + Site.BaseUrl + "products/DraftingAssistant\"," +
                "\"SignOnTokenUri\":\"" + Site.BaseUrl + "v1/session/token?accessToken={0}&regKey={1}\",\"SignOnUri\":\"" + Site.BaseUrl + "signon?token={0}&target={1}\"}",
                "{}", "{}");

            // The null is wrapped in an array so the method receives one null argument; passing
            // null alone would make args itself null.
            Call("LoadBackgroundProduct", new object[] { null });

            var pane = Host.AddIn.CustomTaskPanes.Single();
            Assert.Same(document.ActiveWindow, pane.Window);
            Assert.False(pane.Visible); // the configured visual indication is off
            Assert.Equal(Tuple.Create(true, true), Host.AddIn.BackgroundAnalysisState[document.ActiveWindow.Hwnd]);
            Assert.True(background.IsSessionActive);
            Assert.Equal(productId, background.ProductId);

            var processor = new ParalegalProcessor.ParalegalProcessor(Host.Application, document.ActiveWindow) { SessionTimeout = TimeSpan.FromMinutes(5) };
            processor.TurnOnParalegalProcessing();
            var expiry = processor.SessionExpiresAt;
            JalsalixLocator.Get<ILibraryInitializer>().AddInitializerObjectReference(processor, "ParalegalProcessor", "1.0", productId);
            // Lets the clock advance so a prolonged expiry can be strictly later than the one read
            // above.
            System.Threading.Thread.Sleep(20);

            Call("ProlongBackgroundSession");

            Assert.True(processor.SessionExpiresAt > expiry);
        }
    }
}
