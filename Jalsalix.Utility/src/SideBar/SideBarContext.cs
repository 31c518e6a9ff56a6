/*
 * Bundles the owner user control with its WebBrowser and WebView2 browser controls.
 */
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace Jalsalix.Utility.SideBar
{
    public class SideBarContext
    {
        public UserControl Owner { get; set; }

        public WebBrowser WebBrowser { get; set; }

        public WebView2 WebView2 { get; set; }
    }
}
