/*
 * Tests two browser settings: how SideBarAttributes turns scale factors into the browser's page
 * scale, compared against the sign-on calculation, and whether RegistryManager writes the IE11
 * emulation value under the current user's FEATURE_BROWSER_EMULATION key.
 */
using Jalsalix.Utility;
using Jalsalix.Utility.SideBar;
using Microsoft.Win32;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class BrowserTests
    {
        [Fact]
        public void PageScaleAppliesSystemScaleOnceLikeSignOn()
        {
            var attributes = new SideBarAttributes();

            // A system scale of 1.25 with both other factors at 1.0 gives a page scale of 125.
            Assert.Equal(125, attributes.CalculateWebBrowserScale(1.25f, 1.0f, 1.0f));
            Assert.Equal(attributes.CalculateWebBrowserScaleAtSignonSequence(1.5f, 1.25f), attributes.CalculateWebBrowserScale(1.5f, 1.25f, 1.0f));
        }

        [Fact]
        public void BrowserEmulationIsWrittenWhereTheBrowserReadsIt()
        {
            const string keyPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // A unique executable name means the test never touches an emulation value that was
            // already there.
            string app = "jx-test-" + System.Guid.NewGuid().ToString("N") + ".exe";

            new RegistryManager().SetBrowserEmulationValue(BrowserEmulationType.IE11, app);

            using (var key = Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                // IE11 emulation is stored as 11000 under the executable's name.
                Assert.Equal(11000, key?.GetValue(app));
                key.DeleteValue(app);
            }
        }
    }
}
