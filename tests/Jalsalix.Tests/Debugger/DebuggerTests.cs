using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Jalsalix.Tests.Debugger
{
    /// <summary>
    /// Runs Jalsalix.Debugger as a user does: a process with arguments and typed input, its Local AppData
    /// and profile folders pointed at a temp folder; the TRIAD settings live in CommonApplicationData.
    /// </summary>
    public class DebuggerTests : IDisposable
    {
        /// <summary>
        /// Tracing off and a maximum priority of 2; the logging test expects true and 10 while Word
        /// runs, then this exact text again.
        /// </summary>
        private const string TraceLog =
            "<configuration>\n  <loggingConfiguration tracingEnabled=\"false\">\n    <logFilters>\n" +
            "      <add name=\"Priority\" minimumPriority=\"0\" maximumPriority=\"2\" />\n    </logFilters>\n" +
            "  </loggingConfiguration>\n</configuration>";

        /// <summary>
        /// The log level of 2 here is expected to read 0 while Word runs.
        /// </summary>
        private const string DealProofConfig =
            "<configuration>\n  <appSettings>\n    <add key=\"log4netLogLevel\" value=\"2\" />\n  </appSettings>\n</configuration>";

        private static readonly string TriadFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Minerex Calleria", "TRIAD");

        private static readonly string TraceLogPath = Path.Combine(TriadFolder, "Settings", "tracelog.config");

        /// <summary>
        /// Deleted before and after each test, so an opened zip can only come from the current run.
        /// </summary>
        private static readonly string ZipPath = Path.Combine(TriadFolder, "Debugging", "debuggingInfo.zip");

        private readonly string tempFolder;
        private readonly string dataHome;
        private readonly string dealProofPath;
        private readonly string previousTraceLog;
        /// <summary>
        /// Null keeps the inherited event log setting; a test sets it before RunSession to give the
        /// program its own store.
        /// </summary>
        private string eventLogStore;

        public DebuggerTests()
        {
            // The N format gives the GUID without hyphens.
            tempFolder = Path.Combine(Path.GetTempPath(), "jx-" + Guid.NewGuid().ToString("N"));
            dataHome = Path.Combine(tempFolder, "data");
            // Under dataHome, which is the program's Local AppData once StartDebugger sets
            // XDG_DATA_HOME.
            dealProofPath = Path.Combine(dataHome, "TRIAD", "BinaryCache", "1.0", "dealproof.config");
            Directory.CreateDirectory(Path.GetDirectoryName(dealProofPath));
            File.WriteAllText(dealProofPath, DealProofConfig);

            // Null records that no file existed, so Dispose deletes the test's copy instead of
            // writing an old one back.
            previousTraceLog = File.Exists(TraceLogPath) ? File.ReadAllText(TraceLogPath) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(TraceLogPath));
            File.WriteAllText(TraceLogPath, TraceLog);
            File.Delete(ZipPath);
        }

        public void Dispose()
        {
            if (previousTraceLog == null)
            {
                File.Delete(TraceLogPath);
            }
            else
            {
                File.WriteAllText(TraceLogPath, previousTraceLog);
            }

            File.Delete(ZipPath);
            Directory.Delete(tempFolder, true);
        }

        private Process StartDebugger(string exe, string arguments)
        {
            // The program path is quoted so a folder with spaces stays one argument; the option
            // text is appended as given.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Lets mono resolve Windows-style paths that use backslashes or a different case.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HOME and XDG_DATA_HOME move the profile and Local AppData folders into the temp
            // folder.
            info.EnvironmentVariables["HOME"] = tempFolder;
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            if (eventLogStore != null)
            {
                // Mono keeps event logs as folders here; a log without one does not exist.
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogStore;
            }
            return Process.Start(info);
        }

        /// <summary>
        /// Returns every line read during this call, up to and including the first line containing
        /// text. Lines read by earlier calls are gone, so markers must be awaited in the order the
        /// program prints them. Each line gets up to 120 s, and a null line means standard output
        /// has closed.
        /// </summary>
        private static string ReadUntil(Process process, string text)
        {
            var output = "";
            while (true)
            {
                var line = process.StandardOutput.ReadLineAsync();
                // A run that waits for input never coming is ended, and the test fails.
                if (!line.Wait(120000) || line.Result == null)
                {
                    process.Kill();
                    throw new Xunit.Sdk.XunitException("Output ended before '" + text + "':\n" + output);
                }

                output += line.Result + "\n";
                if (line.Result.Contains(text))
                {
                    return output;
                }
            }
        }

        /// <summary>
        /// Chooses "D", starts a stand-in Word (a native program named winword.exe, which
        /// Process.GetProcessesByName("winword") finds), runs <paramref name="whileWordRuns"/>, ends Word and
        /// presses ENTER at the end.
        /// </summary>
        private void RunSession(string arguments, Action whileWordRuns)
        {
            var winword = Path.Combine(tempFolder, "winword.exe");
            // Mono's File.Copy keeps the execute permission.
            File.Copy("/bin/sleep", winword);

            using (var debugger = StartDebugger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalsalix.Debugger.exe"), arguments))
            {
                debugger.StandardInput.WriteLine("D");
                ReadUntil(debugger, "Waiting for MS Word to start");
                // The argument 600 keeps sleep alive for ten minutes, far longer than any check;
                // Kill ends it below.
                using (var word = Process.Start(new ProcessStartInfo(winword, "600") { UseShellExecute = false }))
                {
                    try
                    {
                        ReadUntil(debugger, "Debugging is in progress");
                        whileWordRuns();
                    }
                    finally
                    {
                        // In finally, so Word ends even when the check throws, and the debugger is
                        // not left waiting for it.
                        word.Kill();
                        word.WaitForExit();
                    }
                }

                ReadUntil(debugger, "Debugging completed");
                // Answers the final ENTER prompt; the program must then exit within 30 s.
                debugger.StandardInput.WriteLine();
                Assert.True(debugger.WaitForExit(30000));
            }
        }

        [Fact]
        public void SessionZipsDebuggingLogSummaryLogAndChosenTriadFolderContent()
        {
            // The current user's TRIAD folder, with one file at the top and one in a subfolder.
            var triadContent = Path.Combine(dataHome, "Minerex Calleria", "TRIAD");
            Directory.CreateDirectory(Path.Combine(triadContent, "sub"));
            File.WriteAllText(Path.Combine(triadContent, "top.txt"), "top");
            File.WriteAllText(Path.Combine(triadContent, "sub", "inner.txt"), "inner");

            RunSession("/IncludeTriadFolderContent:default", () => { });

            using (var zip = ZipFile.OpenRead(ZipPath))
            {
                // Separators are normalized, since entry names may hold backslashes.
                var names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
                Assert.Contains("summaryLog.log", names);
                Assert.Contains("TriadFolder/top.txt", names);
                // "default" leaves out the subfolders that "all" adds.
                Assert.DoesNotContain("TriadFolder/sub/inner.txt", names);
                using (var reader = new StreamReader(zip.GetEntry("debuggingLog.log").Open()))
                {
                    var log = reader.ReadToEnd();
                    Assert.Contains("Command line parameters: /IncludeTriadFolderContent:default", log);
                    Assert.Contains("INFO: Restoring TRIAD config files from backup...", log);
                }
            }
        }

        /// <summary>
        /// Ends with a backslash so a SID can be appended directly.
        /// </summary>
        private const string ProfileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";

        /// <summary>
        /// Creates the key under HKEY_USERS if it is missing and writes Local AppData as a string.
        /// The value is made expandable when the path holds a variable such as %USERPROFILE%.
        /// </summary>
        private static void SetLocalAppData(string userKey, string path)
        {
            using (var key = Microsoft.Win32.Registry.Users.CreateSubKey(userKey))
            {
                // Windows keeps User Shell Folders values as expandable strings.
                key.SetValue("Local AppData", path, path.Contains("%") ? Microsoft.Win32.RegistryValueKind.ExpandString : Microsoft.Win32.RegistryValueKind.String);
                // Mono's registry writes to disk later unless flushed; the program reads it from disk.
                key.Flush();
            }
        }

        [Fact]
        public void OtherUsersTriadFoldersAreFoundThroughTheirShellFoldersAndTheCurrentUserIsLeftOut()
        {
            var otherAppData = Path.Combine(tempFolder, "other");
            Directory.CreateDirectory(Path.Combine(otherAppData, "Minerex Calleria", "TRIAD"));
            File.WriteAllText(Path.Combine(otherAppData, "Minerex Calleria", "TRIAD", "other.txt"), "other");
            Directory.CreateDirectory(Path.Combine(dataHome, "Minerex Calleria", "TRIAD"));
            File.WriteAllText(Path.Combine(dataHome, "Minerex Calleria", "TRIAD", "own.txt"), "own");
            // This user's Local AppData is set under User Shell Folders, while the self key below
            // uses Shell Folders.
            SetLocalAppData(@"s-1-5-21-jx-other\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", otherAppData);
            // This SID's folder is dataHome, the current user's own, so the zip must leave it out
            // of OtherUsersTriadFolder while own.txt still appears under TriadFolder.
            SetLocalAppData(@"s-1-5-21-jx-self\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", dataHome);
            // A third user's folder names his profile, which the profile list holds.
            var thirdProfile = Path.Combine(tempFolder, "third");
            Directory.CreateDirectory(Path.Combine(thirdProfile, "local", "Minerex Calleria", "TRIAD"));
            File.WriteAllText(Path.Combine(thirdProfile, "local", "Minerex Calleria", "TRIAD", "third.txt"), "third");
            // %USERPROFILE% must resolve to the ProfileImagePath written below, giving
            // thirdProfile/local.
            SetLocalAppData(@"s-1-5-21-jx-third\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", "%USERPROFILE%/local");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ProfileList + "s-1-5-21-jx-third"))
            {
                key.SetValue("ProfileImagePath", thirdProfile);
                key.Flush();
            }
            try
            {
                RunSession("/IncludeTriadFolderContentForOtherUsers:true", () => { });
            }
            finally
            {
                // The false argument keeps a missing key from throwing, so the cleanup also
                // succeeds after a partial setup.
                Microsoft.Win32.Registry.Users.DeleteSubKeyTree("s-1-5-21-jx-other", false);
                Microsoft.Win32.Registry.Users.DeleteSubKeyTree("s-1-5-21-jx-self", false);
                Microsoft.Win32.Registry.Users.DeleteSubKeyTree("s-1-5-21-jx-third", false);
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(ProfileList + "s-1-5-21-jx-third", false);
            }

            using (var zip = ZipFile.OpenRead(ZipPath))
            {
                var names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
                // Other users' files are grouped under their SID.
                Assert.Contains("OtherUsersTriadFolder/s-1-5-21-jx-other/other.txt", names);
                Assert.Contains("OtherUsersTriadFolder/s-1-5-21-jx-third/third.txt", names);
                Assert.Contains("TriadFolder/own.txt", names);
                Assert.DoesNotContain(names, n => n.Contains("jx-self"));
            }
        }

        [Fact]
        public void LoggingIsTurnedOnWhileWordRunsAndRestoredAfter()
        {
            RunSession("", () =>
            {
                // Read inside the callback, while Word runs, so the edited settings are seen
                // rather than the restored ones.
                var traceLog = System.Xml.Linq.XDocument.Load(TraceLogPath).Root.Element("loggingConfiguration");
                Assert.Equal("true", traceLog.Attribute("tracingEnabled").Value);
                Assert.Equal("10", traceLog.Element("logFilters").Element("add").Attribute("maximumPriority").Value);
                var level = System.Xml.Linq.XDocument.Load(dealProofPath).Root.Element("appSettings").Element("add");
                Assert.Equal("0", level.Attribute("value").Value);
            });

            // Compared as exact text: the originals must come back unchanged, and the backup
            // copies must be gone.
            Assert.Equal(TraceLog, File.ReadAllText(TraceLogPath));
            Assert.Equal(DealProofConfig, File.ReadAllText(dealProofPath));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(dealProofPath), "*_backup.config"));
            Assert.False(File.Exists(Path.Combine(TriadFolder, "Settings", "tracelog_backup.config")));
        }

        [Fact]
        public void MissingAddInEventLogStillGivesZipWithApplicationLog()
        {
            eventLogStore = Path.Combine(tempFolder, "eventlog");
            // Only the Application log exists in this store, so the add-in's own event log is
            // missing.
            Directory.CreateDirectory(Path.Combine(eventLogStore, "Application"));

            RunSession("", () => { });

            using (var zip = ZipFile.OpenRead(ZipPath))
            using (var reader = new StreamReader(zip.GetEntry("windowsEventLog.log").Open()))
            {
                // The zip still holds the event log entry, and its text starts with Application.
                Assert.StartsWith("Application", reader.ReadToEnd());
            }
        }

        [Fact]
        public void MissingTraceLogStopsRunAndRestoresEditedConfigs()
        {
            // Without tracelog.config, turning logging on fails; the program must report it and
            // stop at the ENTER prompt without Word ever being started.
            File.Delete(TraceLogPath);

            using (var debugger = StartDebugger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalsalix.Debugger.exe"), ""))
            {
                debugger.StandardInput.WriteLine("D");
                Assert.Contains("ERROR when turning on logging in config files", ReadUntil(debugger, "Press ENTER to quit"));
                debugger.StandardInput.WriteLine();
                Assert.True(debugger.WaitForExit(30000));
            }

            // dealproof.config must read as it did before the run, with no backup file left beside
            // it.
            Assert.Equal(DealProofConfig, File.ReadAllText(dealProofPath));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(dealProofPath), "*_backup.config"));
        }

        /// <summary>
        /// Each row gives the arguments, an option to drop from the config file (or null) and the
        /// expected error. The second row shows that parameter names are compared regardless of
        /// case.
        /// </summary>
        [Theory]
        [InlineData("/IncludeAwsLog:1", null, "Invalid command line parameter: /IncludeAwsLog:1")]
        [InlineData("/IncludeAwsLog:true /includeawslog:false", null, "Duplicate parameter: includeawslog")]
        [InlineData("/NoSuchOption:true", null, "Unknown command line parameter: NoSuchOption")]
        [InlineData("", "IncludeAwsLog", "Parameter missing both from config file and command line parameters: IncludeAwsLog")]
        [InlineData("/IncludeAwsLog:maybe", null, "Invalid value 'maybe' of the parameter IncludeAwsLog")]
        [InlineData("/IncludeTriadFolderContent:some", null, "Invalid value 'some' of the parameter IncludeTriadFolderContent")]
        public void ArgumentErrorPrintsUsage(string arguments, string optionLeftOutOfConfig, string message)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalsalix.Debugger.exe");
            if (optionLeftOutOfConfig != null)
            {
                // A copy of the program whose config file lacks the option.
                var copy = Path.Combine(tempFolder, "Jalsalix.Debugger.exe");
                File.Copy(exe, copy);
                // Drops every config line holding the option name in quotes, so the option is
                // missing from both the file and the command line.
                File.WriteAllLines(copy + ".config", File.ReadAllLines(exe + ".config").Where(l => !l.Contains("\"" + optionLeftOutOfConfig + "\"")));
                exe = copy;
            }

            using (var debugger = StartDebugger(exe, arguments))
            {
                var output = ReadUntil(debugger, "Press ENTER to quit");
                debugger.StandardInput.WriteLine();
                Assert.True(debugger.WaitForExit(30000));

                Assert.Contains("ERROR: " + message, output);
                Assert.Contains("Command line parameters usage:", output);
                Assert.Contains("  IncludeTriadFolderContent - Selects which content of TRIAD folder", output);
                // An argument error must stop the run before any logging setting is changed.
                Assert.Equal(TraceLog, File.ReadAllText(TraceLogPath));
            }
        }
    }
}
