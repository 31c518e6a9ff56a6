using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Jalsalix.Utility.Dpi;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// The legacy viewer pane: a window with a browser that shows a page with the legacy script
    /// object (host, locator, DoInjection, Triad) as its external object. It stays hidden while
    /// ShowAllowed is false, until a page is forced into it.
    /// </summary>
    [ComVisible(true)]
    public class WSFViewerPaneImposter : DpiAwareForm
    {
        private readonly WebBrowser webBrowser;
        private readonly ToolStrip toolbar;

        public WSFViewerPaneImposter(object scriptObject)
        {
            SuspendLayout();
            toolbar = new ToolStrip { Dock = DockStyle.Top };
            var closeButton = new ToolStripButton("Close");
            closeButton.Click += (sender, e) => Hide();
            toolbar.Items.Add(closeButton);

            webBrowser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                MinimumSize = new Size(20, 20),
                ScriptErrorsSuppressed = true,
                ObjectForScripting = scriptObject
            };

            Controls.Add(webBrowser);
            Controls.Add(toolbar);
            ClientSize = new Size(984, 562);
            ShowIcon = false;
            Text = string.Empty;
            ResumeLayout(false);
        }

        /// <summary>
        /// While false the pane is kept hidden, whoever asks to show it.
        /// </summary>
        public bool ShowAllowed { get; set; } = true;

        /// <summary>
        /// How the pane was last shown.
        /// </summary>
        public ViewerPaneOption LastOption { get; private set; } = ViewerPaneOption.None;

        public bool ShowToolbar
        {
            get
            {
                return toolbar.Visible;
            }
            set
            {
                toolbar.Visible = value;
            }
        }

        public void SetSize(int width, int height, bool center)
        {
            ClientSize = new Size(width, height);
            if (center)
            {
                StartPosition = FormStartPosition.CenterScreen;
                Rectangle area = Screen.FromControl(this).WorkingArea;
                Location = new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
            }
        }

        /// <summary>
        /// Shows the url in the pane, whatever ShowAllowed said before; the browser control is the
        /// pane's only content control.
        /// </summary>
        public void ForceShowViewerPane(string url, ViewerPaneType paneType, ViewerPaneOption option, bool modal)
        {
            LastOption = option;
            ShowAllowed = true;
            webBrowser.Navigate(url);
            if (modal)
            {
                ShowDialog();
            }
            else
            {
                Show();
                Activate();
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && ShowAllowed);
        }
    }
}
