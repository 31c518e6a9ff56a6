/*
 * COM-visible IDockable for Word that mostly forwards docking, undocking, focus and sidebar
 * visibility to Globals.ThisAddIn. SpawnApplication does its own work: it takes the drafting
 * assistant feature from feature storage, configures environment and background settings, chooses
 * a dock position and asks the add-in for a new instance. The other members pass their arguments
 * through unchanged, leaving their meaning to the add-in.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using Minerex.Utility;
using Jalsalix.Utility;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.Container.Word
{
    [ComVisible(true)]
    public class Dockable : IDockable
    {
        private readonly ITriadConfig config;
        private readonly IFeaturesStorage featuresStorage;

        public Dockable(ITriadConfig config, IFeaturesStorage featuresStorage)
        {
            this.config = config;
            this.featuresStorage = featuresStorage;
        }

        /// <summary>
        /// Docks the active JALSALIX CTP
        /// </summary>
        public void DockApplication(string identifier = null)
        {
            // A null identifier is passed through unchanged; how the add-in treats null decides
            // which pane is docked.
            Globals.ThisAddIn.DockCustomTaskPane(identifier);
        }

        public void HideContainer()
        {
        }

        public void OpenFeatureInContainer(string returnUrl, string feature)
        {
        }

        /// <summary>
        /// Calls CTP SetFocus
        /// </summary>
        public void SetContainerInFocus()
        {
            Globals.ThisAddIn.SetFocus();
        }


        /// <summary>
        /// Used to load a new instance of JALSALIX Word vs.
        /// loading in CTP instance
        /// </summary>
        public void SpawnApplication(bool docked = true)
        {
            CommonUtil commonUtil = new CommonUtil();
            // Feature lookup happens before any configuration, so the feature must be in storage
            // first; the new instance opens at this feature's SiteUri.
            Feature feature = featuresStorage.Features["btnDraftingAssistant"];

            // Configure the environment information
            commonUtil.ConfigureEnvironmentSetter();

            // Configure background setting
            commonUtil.ConfigureBackgroundSetter();

            // docked true gives the left dock position, false gives floating; e.g.
            // SpawnApplication(false) opens a floating pane.
            MsoCTPDockPosition pos = docked ? MsoCTPDockPosition.msoCTPDockPositionLeft : MsoCTPDockPosition.msoCTPDockPositionFloating;
            // Passes this object and the resolved document-open handler so the new instance can
            // dock itself and hook document opening.
            Globals.ThisAddIn.SpawnNewJalsalixAddinInstance(feature.SiteUri, feature, this, JalsalixLocator.Get<IDocOpenEventSetter>(), true, pos);
        }

        /// <summary>
        /// Undocks the active JALSALIX CTP
        /// </summary>
        public void UndockApplication(string identifier = null)
        {
            Globals.ThisAddIn.UndockCustomTaskPane(identifier);
        }
        public void ToggleActiveSideBar(bool showJalsalixSidebar)
        {
            Globals.ThisAddIn.ToggleActiveSideBar(showJalsalixSidebar);
        }

        /// <summary>
        /// Window here is the Word interop Window, through the alias in the using directives, not a
        /// WinForms or WPF window.
        /// </summary>
        public void ToggleSideBar(Window window, bool show)
        {
            Globals.ThisAddIn.ToggleSideBar(window, show);
        }

        /// <summary>
        /// taskPane is typed as object and handed to the add-in as is; the add-in decides what it
        /// accepts.
        /// </summary>
        public bool GetSideBarVisibility(object taskPane)
        {
            return Globals.ThisAddIn.GetSideBarVisibility(taskPane);
        }
    }
}
