/*
 * Each test runs against a fresh temporary data folder set up by the base class, and builds new
 * containers to show what the config reads from and writes to TriadConfig.xml there.
 */
using System.IO;
using Jalsalix.Utility;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class TriadConfigTests : UserFolder
    {
        [Fact]
        public void SettingsAreSeededFromShippedFileAndWrittenBack()
        {
            // No file exists yet, so resolving the config has to create it with the shipped
            // defaults asserted below.
            var config = NewContainer().GetInstance<ITriadConfig>();

            Assert.True(File.Exists(Path.Combine(TriadFolder, "TriadConfig.xml")));
            Assert.Equal("http://localhost:8081/", config.GetCurrentUrl());
            Assert.Equal(400, config.Width);

            config.Width = 520;
            config.OneLog = true;

            // A second container reads the file again, so the new values must have been saved by
            // the setters alone.
            var reread = NewContainer().GetInstance<ITriadConfig>();
            Assert.Equal(520, reread.Width);
            Assert.True(reread.OneLog);
        }

        [Fact]
        public void CorruptFileIsKeptAsBackupAndReplacedByInstalledCopy()
        {
            Directory.CreateDirectory(TriadFolder);
            // The XML is cut off and cannot be parsed.
            File.WriteAllText(Path.Combine(TriadFolder, "TriadConfig.xml"), "<settings><container>");

            var config = NewContainer().GetInstance<ITriadConfig>();

            Assert.Equal(100, config.Scale);
            // Exactly one backup matching the pattern must hold the damaged text unchanged.
            var backup = Assert.Single(Directory.GetFiles(TriadFolder, "TriadConfig *.xml.bak"));
            Assert.Equal("<settings><container>", File.ReadAllText(backup));
        }
    
        [Fact]
        public void CommentInEnvironmentIsSkipped()
        {
            Directory.CreateDirectory(TriadFolder);
            File.WriteAllText(Path.Combine(TriadFolder, "TriadConfig.xml"),
                "<settings><environment defaultEnvironment=\"prod\"><!-- local site --><url env=\"prod\">http://localhost:8081/</url></environment></settings>");

            Assert.Equal("http://localhost:8081/", NewContainer().GetInstance<ITriadConfig>().GetCurrentUrl());
        }

        [Fact]
        public void ConfigsAreRestoredWithoutBinaryCache()
        {
            Directory.CreateDirectory(TriadFolder);

            // Passes only if restoring with false raises nothing when the folder holds no files.
            Assert.Null(Record.Exception(() => DebuggingModeHelper.RestoreConfigs(false)));
        }
    }
}
