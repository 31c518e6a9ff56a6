/*
 * Runs the version switcher tool as a separate mono process with its data folder redirected. It
 * checks that a product code and version on the command line end up as the Target of a per-product
 * VersionConfig.xml, that bad arguments only print a message, and that /all writes into another
 * user's profile found through the registry. VersionConfig, product code lookup and the XML
 * wrapper are also tested directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Jalsalix.VersionSwitcher;
using Jalsalix.VersionSwitcher.ConfigOperations;
using Xunit;

namespace Jalsalix.Tests.VersionSwitcher
{
    public class VersionSwitcherToolTests
    {
        private const string DemoProductId = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

        private static string NewTempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call yields a new folder
            // name.
            var folder = Path.Combine(Path.GetTempPath(), "jx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the tool as a user does, with its Local AppData folder pointed at <paramref name="dataHome"/>.
        /// </summary>
        private static string RunTool(string dataHome, string arguments, string userProfile = null)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalsalix.VersionSwitcherTool.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Pointing this variable at dataHome sends the tool's Local AppData writes into the
            // test's folder.
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            if (userProfile != null)
            {
                info.EnvironmentVariables["USERPROFILE"] = userProfile;
            }
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the child while the test waits on it.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void CommandLineSetsTargetVersionOfProductCode()
        {
            var dataHome = NewTempFolder();

            var output = RunTool(dataHome, "productCode=DEMO version=2.5.1 /c");

            // On success the tool prints nothing.
            Assert.Equal("", output.Trim());
            var file = Path.Combine(dataHome, "NORVALE", "Configs", DemoProductId, "VersionConfig.xml");
            Assert.Equal("2.5.1", XDocument.Load(file).Root.Element("Target").Value);
        }

        [Fact]
        public void AllUsersExpandsUserShellFolderWithThatUsersProfile()
        {
            var own = NewTempFolder();
            var other = NewTempFolder();
            // A fake SID that is unique per run keeps these registry keys from clashing with other
            // runs.
            var sid = "s-1-5-21-jx-" + Guid.NewGuid().ToString("N");
            var profileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid;
            using (var key = Microsoft.Win32.Registry.Users.CreateSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"))
            {
                // The ExpandString kind leaves %USERPROFILE% unexpanded in the stored value, so
                // the tool must expand it for that user.
                key.SetValue("Local AppData", "%USERPROFILE%/local", Microsoft.Win32.RegistryValueKind.ExpandString);
                key.Flush();
            }
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(profileList))
            {
                key.SetValue("ProfileImagePath", other);
                key.Flush();
            }
            try
            {
                // The tool's own USERPROFILE points at a different folder, so a write under it
                // would mean the variable came from the process rather than from the ProfileList
                // entry.
                RunTool(NewTempFolder(), "productCode=DEMO version=1.2.3 /all", own);
            }
            finally
            {
                // Passing false keeps cleanup from throwing if a key is missing, and the finally
                // block removes the keys even when the tool fails.
                Microsoft.Win32.Registry.Users.DeleteSubKeyTree(sid, false);
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(profileList, false);
            }

            var file = Path.Combine("local", "NORVALE", "Configs", DemoProductId, "VersionConfig.xml");
            Assert.Equal("1.2.3", XDocument.Load(Path.Combine(other, file)).Root.Element("Target").Value);
            Assert.False(File.Exists(Path.Combine(own, file)));
        }

        [Theory]
        [InlineData("version=1.2", "No product id or product code specified.")]
        [InlineData("productId=not-a-guid version=1.2", "Invalid product id format.")]
        [InlineData("productCode=DEMO", "Product version is not specified.")]
        [InlineData("productCode=DEMO version=5", "Invalid product version.")]
        [InlineData("productCode=NOPE version=1.2", "Invalid product code: NOPE.")]
        public void CommandLineErrorsArePrinted(string arguments, string message)
        {
            var dataHome = NewTempFolder();

            Assert.Equal(message, RunTool(dataHome, arguments).Trim());
            // The absence of a NORVALE folder shows that a rejected command leaves nothing on
            // disk.
            Assert.False(Directory.Exists(Path.Combine(dataHome, "NORVALE")));
        }

        [Fact]
        public void VersionConfigRefusesValueThatIsNoVersion()
        {
            var config = new VersionConfig(DemoProductId, false, new XConfigOperationsWrapper(), NewTempFolder());

            Assert.Throws<ArgumentException>(() => config[ConfigProperty.Current] = "latest");
            // The refused value is not stored, so Current stays unset.
            Assert.Null(config[ConfigProperty.Current]);
        }

        [Fact]
        public void ProductCodeResolvesThroughProductsFile()
        {
            Assert.True(VersionConfig.TryGetProductId(new XConfigOperationsWrapper(), "DEMO", out var productId));
            Assert.Equal(DemoProductId, productId);
            Assert.False(VersionConfig.TryGetProductId(new XConfigOperationsWrapper(), "NOPE", out _));
        }

        [Fact]
        public void WrapperRefusesFileWithWrongRoot()
        {
            var folder = NewTempFolder();
            File.WriteAllText(Path.Combine(folder, "VersionConfig.xml"), "<Other />");
            var wrapper = new XConfigOperationsWrapper();
            wrapper.Init(folder, "VersionConfig");

            // Init did not throw, so the wrong root is only detected when a value is first read.
            var error = Assert.Throws<Exception>(() => wrapper.GetValue("Target"));
            Assert.Contains("<VersionConfig>", error.Message);
        }
    }
}
