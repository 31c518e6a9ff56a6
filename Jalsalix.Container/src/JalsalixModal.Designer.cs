namespace Jalsalix.Container
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;

    partial class JalsalixModal
    {
        /// <summary>
        /// Disposes the form and all the components used.
        /// </summary>
        /// <param name="disposing"> True to dispose managed resources. </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Init the form. no event handling
        /// </summary>
        private void InitializeComponent(bool webView2 = false)
        {
            if (webView2)
            {
                this.webView2 = new WebView2();
                ((System.ComponentModel.ISupportInitialize)(this.webView2)).BeginInit();
            }
            else
            {
                this.ieWebBrowserModal = new WebBrowser();
            }

            this.SuspendLayout();
            // webView2

            if (webView2)
            {
                this.webView2.CreationProperties = null;
                this.webView2.DefaultBackgroundColor = Color.White;
                this.webView2.Dock = DockStyle.Fill;
                this.webView2.Location = new Point(0, 0);
                this.webView2.Name = "webView";
                this.webView2.Size = new Size(724, 542);
                this.webView2.TabIndex = 0;
                this.webView2.ZoomFactor = 1D;
                this.webView2.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(this.WebView2ModalDocumentCompleted);
            }
            else
            {
                // ieWebBrowserModal
                //
                this.ieWebBrowserModal.Dock = DockStyle.Fill;
                this.ieWebBrowserModal.Location = new Point(0, 0);
                this.ieWebBrowserModal.MinimumSize = new Size(20, 20);
                this.ieWebBrowserModal.Name = "ieWebBrowserModal";
                this.ieWebBrowserModal.Size = new Size(724, 542);
                this.ieWebBrowserModal.TabIndex = 1;
                this.ieWebBrowserModal.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.IeWebBrowserModalDocumentCompleted);
            }
            // JalsalixModal
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(724, 542);

            if (webView2)
            {
                this.Controls.Add(this.webView2);
            }
            else
            {
                this.Controls.Add(this.ieWebBrowserModal);
            }

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JalsalixModal";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.TopMost = true;
            this.Load += new EventHandler(this.JalsalixModal_Load);

            if (webView2)
            {
                ((System.ComponentModel.ISupportInitialize)(this.webView2)).EndInit();
            }

            this.ResumeLayout(false);
        }
    }
}
