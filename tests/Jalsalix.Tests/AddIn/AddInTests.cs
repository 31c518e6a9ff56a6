using System;
using System.Linq;
using System.Xml.Linq;
using Jalsalix.Container;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Word;
using Jalsalix.Utility;
using Microsoft.Office.Core;
using Minerex.Utility;
using Xunit;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace Jalsalix.Tests.AddIn
{
    /// <summary>
    /// Each test starts the site and opens a document before starting the add-in, and reads state
    /// back through JalsalixLocator once start-up has run.
    /// </summary>
    public class AddInTests : AddInFixture
    {
        /// <summary>
        /// A fresh array on every read, so each assertion sees the panes as they are at that
        /// moment.
        /// </summary>
        private CustomTaskPane[] Panes => Host.AddIn.CustomTaskPanes.Cast<CustomTaskPane>().ToArray();

        [Fact]
        public void StartupFillsFeaturesFromSiteAndBuildsRibbon()
        {
            StartSite();
            OpenDocument();
            // The site must be up before start-up, because the features and ribbon are built from
            // what it returns.
            Host.StartAddIn();

            Assert.Same(JalsalixLocator.Get<RibbonV2>(), Host.Ribbon);
            var features = JalsalixLocator.Get<IFeaturesStorage>().Features;
            Assert.Equal(new Uri(Site.BaseUrl + "products/DraftingAssistant"), features["btnDraftingAssistant"].SiteUri);
            Assert.Equal("Cite Check", features["btnCiteCheck"].Label);
            Assert.Equal(new Uri(Site.BaseUrl + "login"), features[ThisAddIn.LoginRibbonId].SiteUri);

            var buttons = XDocument.Parse(Host.RibbonXml).Descendants().Where(e => e.Name.LocalName == "button").ToList();
            // The login button comes first, then the products in site order, then btnDEMO.
            Assert.Equal(new[] { "btnLogin", "btnDraftingAssistant", "btnCiteCheck", "btnDEMO" }, buttons.Select(b => (string)b.Attribute("id")));
            // buttons[1] is btnDraftingAssistant, and its label comes from the feature's display
            // name rather than its id.
            Assert.Equal("Drafting Assistant", (string)buttons[1].Attribute("label"));
        }

        [Fact]
        public void OfflineStartupUsesCachedProducts()
        {
            StartSite();
            OpenDocument();
            Host.StartAddIn();
            // Disposing the first host and stopping the site leaves the second host only what the
            // first run cached.
            Host.Dispose();
            StopSite();

            using (var second = new WordStandIn.WordHost())
            {
                string path = System.IO.Path.Combine(Folder, "offline.txt");
                System.IO.File.WriteAllText(path, "Offline.");
                second.Open(path);
                second.StartAddIn();
                Assert.Contains("id=\"btnCiteCheck\"", second.RibbonXml);
                Assert.Equal(new Uri(Site.BaseUrl + "products/CiteCheck"), JalsalixLocator.Get<IFeaturesStorage>().Features["btnCiteCheck"].SiteUri);
            }
        }

        [Fact]
        public void RibbonClickOpensProductPaneWithInjector()
        {
            // A site on AllowedPort lets the product URL pass validation; with StartSite() alone a
            // click opens no pane.
            StartSite(AllowedPort);
            var document = OpenDocument();
            string productId = Guid.NewGuid().ToString("D");
            // The key must match the feature id; the text becomes the ribbon worker's
            // CurrentProductId.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Folder, "TRIAD", "products.xml"), "<products><product key=\"DraftingAssistant\">" + productId + "</product></products>");
            Host.StartAddIn();

            Host.Click("btnDraftingAssistant");

            var pane = Assert.Single(Panes);
            Assert.True(pane.Visible);
            Assert.Equal(JalsalixMicrosoftAddin.AddinTitle, pane.Title);
            Assert.Same(document.ActiveWindow, pane.Window);
            var control = Assert.IsType<JalsalixMicrosoftAddin>(pane.Control);
            var injector = Assert.IsAssignableFrom<IInjector>(control.GetIeWebBrowser().ObjectForScripting);
            Assert.Equal(new Uri(Site.BaseUrl + "products/DraftingAssistant"), injector.Feature.SiteUri);
            // The control is named with a fresh GUID, and the injector carries the same value as
            // its identifier.
            Assert.True(Guid.TryParse(control.Name, out _));
            Assert.Equal(control.Name, injector.Identifier);
            Assert.Equal(productId, control.WindowLocator.Get<WindowRibbonWorker>().CurrentProductId);
        }

        [Fact]
        public void NoPaneWhenProductUrlFailsValidation()
        {
            StartSite();
            OpenDocument();
            Host.StartAddIn();

            Host.Click("btnCiteCheck");

            Assert.Empty(Panes);
        }

        [Fact]
        public void DockableCallsChangeThePane()
        {
            StartSite(AllowedPort);
            OpenDocument();
            Host.StartAddIn();
            Host.Click("btnDraftingAssistant");
            var pane = Panes.Single();
            var dockable = JalsalixLocator.Get<IDockable>();

            // These steps run in order, each from the state the previous one left: floating,
            // docked left, hidden, then shown again by focusing.
            dockable.UndockApplication();
            Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionFloating, pane.DockPosition);
            dockable.DockApplication(pane.Control.Name);
            Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionLeft, pane.DockPosition);
            dockable.ToggleActiveSideBar(false);
            Assert.False(dockable.GetSideBarVisibility(pane));
            dockable.SetContainerInFocus();
            Assert.True(dockable.GetSideBarVisibility(pane));
        }

        [Fact]
        public void DocOpenEventOpensProductInNextDocument()
        {
            StartSite(AllowedPort);
            OpenDocument();
            Host.StartAddIn();
            Host.Click("btnDraftingAssistant");

            // With closeOldContainer true, the next opened document takes over the one pane
            // instead of adding a second.
            JalsalixLocator.Get<IDocOpenEventSetter>().SetDocOpenEvent(null, null, closeOldContainer: true);
            var second = OpenDocument("Another document.");

            var pane = Assert.Single(Panes);
            Assert.Same(second.ActiveWindow, pane.Window);
            Assert.Equal("DraftingAssistant", ((IInjector)((JalsalixMicrosoftAddin)pane.Control).GetIeWebBrowser().ObjectForScripting).Feature.Id);
        }

        [Fact]
        public void LoginOpensModalThatPageScriptCloses()
        {
            StartSite(AllowedPort);
            OpenDocument();
            Host.StartAddIn();

            Host.Click(ThisAddIn.LoginRibbonId);

            var modal = System.Windows.Forms.Application.OpenForms.OfType<JalsalixModal>().Single();
            var browser = modal.Controls.OfType<System.Windows.Forms.WebBrowser>().Single();
            var injector = Assert.IsAssignableFrom<IInjector>(browser.ObjectForScripting);
            Assert.Equal(ThisAddIn.LoginRibbonId, JalsalixLocator.Get<IFeaturesStorage>().GetFeatureById(injector.Feature.Id).RibbonId);

            injector.CloseModal();

            Assert.True(modal.IsDisposed);
            // Login also creates a pane, which stays hidden once the modal closes.
            Assert.False(Panes.Single().Visible);
        }
        [Fact]
        public void HostOperationsShowBrowserDialogWithInjectorForDocumentShim()
        {
            StartSite(AllowedPort);
            OpenDocument();
            Host.StartAddIn();
            // Any object serves as the document shim; the injector must hand back this very
            // reference.
            var docShim = new object();

            var dialog = (System.Windows.Forms.Form)JalsalixLocator.Get<Jalsalix.Interop.IHostOperations>()
                .ShowBrowserDialog(docShim, "Dialog", Site.BaseUrl + "products/CiteCheck", false, true, "{}");

            Assert.True(dialog.Visible);
            Assert.Equal("Dialog", dialog.Text);
            var injector = Assert.IsAssignableFrom<IInjector>(dialog.Controls.OfType<System.Windows.Forms.WebBrowser>().Single().ObjectForScripting);
            Assert.Same(docShim, injector.DocumentShim);
            // Closed here so the dialog does not outlive the test.
            dialog.Close();
        }

        [Fact]
        public void ClosingTheDocumentRemovesItsPane()
        {
            StartSite(AllowedPort);
            var document = OpenDocument();
            Host.StartAddIn();
            Host.Click("btnDraftingAssistant");
            Assert.Single(Panes);

            // Word's Close takes its optional arguments by ref; Type.Missing leaves each at Word's
            // default.
            object missing = Type.Missing;
            document.Close(ref missing, ref missing, ref missing);

            Assert.Empty(Panes);
        }
    }
}
