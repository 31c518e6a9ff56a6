/*
 * Drives a console session that gathers diagnostic files around one run of Word and packs them
 * into a zip. Main parses options, waits for the menu choice, backs up the dealproof.config and
 * tracelog.config files, raises their logging settings, drops a flag file and waits for winword to
 * start and then to exit. It then restores the configs and removes the flag. Next it copies the
 * selected log files into the context's temp folder, zips that folder into the debugging folder
 * under CommonApplicationData, and deletes the temp folder in a finally block. The steps share one
 * Context that carries the Config, the temp folder path, the start and end times and a
 * StringBuilder that collects the tool's own log; TempTriadBinDir carries the found temp binary
 * folder from backup to edit and restore.
 */
namespace Jalsalix.Debugger
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;

    /// <summary>
    ///  Collects debugging information related to TRIAD installation.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Format strings whose {0} takes a subkey name listed under HKEY_USERS; the full
        /// "HKEY_USERS\..." form suits Registry.GetValue, and the User Shell Folders one is also
        /// cut down to a relative path for Registry.Users.OpenSubKey.
        /// </summary>
        private const string regKeyShellFolders = @"HKEY_USERS\{0}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        private const string regKeyUserShellFolders = @"HKEY_USERS\{0}\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        private const string regValueLocalAppData = "Local AppData";
        /// <summary>
        /// Takes the same HKEY_USERS subkey name in {0}; its ProfileImagePath value is the profile
        /// folder that replaces %USERPROFILE% in an unexpanded Local AppData path.
        /// </summary>
        private const string regKeyProfileList = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}";

        /// <summary>
        /// Set by BackupConfigFiles to the first folder under Local AppData\TRIAD whose path
        /// contains "TEMP", or null; TurnOnLoggingInConfigFiles and RestoreConfigFiles read it, so
        /// the backup has to run before either of them.
        /// </summary>
        public static string TempTriadBinDir { get; set; }

        /// <summary>
        /// Runs every step in a fixed order: the config edits are made while Word is closed, the
        /// times bracket the Word session, the restore follows Word's exit, and the files are
        /// collected only after that.
        /// </summary>
        private static void Main(string[] args)
        {
            Console.Clear();
            Config config;
            try
            {
                config = GetConfig(args);
            }
            catch (Exception e)
            {
                // Passes false for writePressEnter because the options list is printed first and
                // the ENTER prompt follows it.
                ErrorMessage(e.Message, "ERROR", false);
                ShowOptions();
                Console.WriteLine("Press ENTER to quit");
                Console.ReadLine();
                return;
            }

            // Loops until D or Q is typed; O prints the options and any other input only clears
            // the screen and shows the menu again.
            while (true)
            {
                Console.WriteLine("O. Show usage options");
                Console.WriteLine("D. Proceed with collecting debug log");
                Console.WriteLine("Q. Quit");
                var option = Console.ReadLine().ToUpperInvariant();
                if (option == "O")
                {
                    Console.Clear();
                    ShowOptions();
                }
                else if (option == "D")
                {
                    Console.Clear();
                    break;
                }
                else if (option == "Q")
                {
                    return;
                }
                else
                {
                    Console.Clear();
                }
            }

            // From here on, each step writes its progress and errors into the context's debugging
            // log, which IncludeDebuggingLog saves near the end.
            var context = new Context(config);
            LogConfig(context, args);

            // Exits the process if winword is already running, so the config edits below are in
            // place before the next Word start that WaitWordStart watches for.
            EnsureWordNotRunning();
            // Only warns and logs; the run goes on without Administrator rights.
            CheckAdminRights(context);
            // Must precede TurnOnLoggingInConfigFiles: it sets TempTriadBinDir and makes the
            // backups that RestoreConfigFiles later copies back.
            BackupConfigFiles(context);
            TurnOnLoggingInConfigFiles(context);
            SetDebuggingModeFlag(context);
            WaitWordStart();
            // StartTime is taken after Word has started; GetEventLogs keeps only entries later
            // than it and not later than EndTime.
            context.StartTime = DateTime.Now;

            // Stays null if the summary fails, and SaveSummaryLog then writes nothing.
            StringBuilder summaryLog = null;
            try
            {
                summaryLog = IncludeSummaryLog(context);
            }
            catch (Exception e)
            {
                WarningMessage("Error when colecting summary log: " + e.Message);
                LogWarning(context, "Error when colecting summary log: " + e.Message);
                // ignore
            }

            Console.WriteLine("Debugging is in progress. Please reproduce the issue, then close MS Word.");
            // Blocks, polling every 200 ms, until no winword process is left.
            WaitWordExit();

            // The flag removal and the config restore run before any collecting, so Word's configs
            // are back to their backups even if a later step throws.
            RemoveDebuggingModeFlag(context);
            RestoreConfigFiles(context);

            // The finally deletes the temp folder whether zipping succeeds or an exception leaves
            // this block.
            try
            {
                // EndTime is set after Word's exit and the restore, so event log entries written
                // during the restore still fall inside the window.
                context.EndTime = DateTime.Now;
                IncludeDocumentContent(context);
                IncludeJalsalixLogFolderLog(context);
                IncludeTriadFolderLog(context);
                IncludeOtherUsersTriadFolderLog(context);
                IncludeWindowsEventLog(context);
                IncludeInstallationLog(context);
                IncludeDealProofLog(context);
                IncludeLegacyWsiLog(context);
                IncludeStaticContentLog(context);
                IncludeStaticContentNetworkExchangeLog(context);
                IncludeWsiNetworkExchangeLog(context);
                IncludeAwsLog(context);
                // Runs after the other include steps so their warnings are in the saved debugging
                // log; entries added later, such as "Debugging completed", do not reach the file.
                IncludeDebuggingLog(context);
                SaveSummaryLog(context, summaryLog);
                LogInfo(context, "Debugging completed");

                // The zip is built from everything written into the temp folder above.
                var logFilePath = CreateLogFile(context);
                Console.WriteLine("Debugging completed. The log file is located in " + logFilePath + ". Press ENTER to quit.");
                Console.ReadLine();
            }
            finally
            {
                CleanupTempFiles(context);
            }
        }

        /// <summary>
        /// Checks every argument's format before parsing, then builds the Config; any
        /// ArgumentException goes back to Main, which shows the error and the options.
        /// </summary>
        private static Config GetConfig(string[] args)
        {
            ValidateCommandLineParametersFormat(args);
            return CreateConfigObject(GetCommandLineParameters(args));
        }

        private static void ValidateCommandLineParametersFormat(string[] args)
        {
            // Each argument must be a slash, letters, a colon and letters, for example
            // "/IncludeAwsLog:true"; "/IncludeAwsLog:1" or "/IncludeAwsLog" fails, so values with
            // digits or other signs cannot be given on the command line.
            var invalidArg = args.FirstOrDefault(arg => !Regex.IsMatch(arg, @"\A\/[a-zA-Z]+:[a-zA-Z]+\Z", RegexOptions.IgnoreCase));
            if (!string.IsNullOrEmpty(invalidArg))
            {
                throw new ArgumentException("Invalid command line parameter: " + invalidArg);
            }
        }

        private static IDictionary<string, string> GetCommandLineParameters(string[] args)
        {
            // Case-insensitive keys, so "/IncludeAwsLog:true /includeawslog:false" counts as a
            // duplicate.
            var parameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var arg in args)
            {
                // The regex check guarantees one or more colons, so splitting at the first one
                // always works: "/IncludeAwsLog:true" has the colon at index 14, giving the name
                // "IncludeAwsLog" (13 characters from index 1) and the value "true".
                var separatorPos = arg.IndexOf(":");
                var paramName = arg.Substring(1, separatorPos - 1);
                var paramValue = arg.Substring(separatorPos + 1);

                if (parameters.ContainsKey(paramName))
                {
                    throw new ArgumentException("Duplicate parameter: " + paramName);
                }

                parameters.Add(paramName, paramValue);
            }

            return parameters;
        }

        /// <summary>
        /// Fills each public Config property from the command line or, failing that, from
        /// appSettings, checks the value by property type, and finally rejects command line names
        /// that match no option.
        /// </summary>
        private static Config CreateConfigObject(IDictionary<string, string> commandLineParameters)
        {
            var config = new Config();
            var parsedCommandLineParameters = new List<string>();

            foreach (var property in typeof(Config).GetProperties())
            {
                // The attribute's Name is read without a null check, so every public property of
                // Config must carry ConfigOptionSpecificationAttribute or this line throws a
                // NullReferenceException.
                var propertyAttributes = property.GetCustomAttribute<ConfigOptionSpecificationAttribute>();
                var optionName = propertyAttributes.Name;

                // A command line value wins over the config file value; the lookup is
                // case-insensitive on the command line side only.
                var valueString = commandLineParameters.ContainsKey(optionName)
                                      ? commandLineParameters[optionName]
                                      : ConfigurationManager.AppSettings[optionName];

                // A key present in appSettings with an empty value counts as missing, the same as
                // an absent key.
                if (string.IsNullOrEmpty(valueString))
                {
                    throw new ArgumentException("Parameter missing both from config file and command line parameters: " + optionName);
                }

                if (property.PropertyType == typeof(bool))
                {
                    // bool.TryParse ignores case, so "True" and "FALSE" are accepted;
                    // AllowedValues is not consulted for bool properties.
                    if (bool.TryParse(valueString, out var valueBool))
                    {
                        property.SetValue(config, valueBool);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value '" + valueString + "' of the parameter " + optionName);
                    }
                }
                else if (property.PropertyType == typeof(string))
                {
                    // The check ignores case, but the value is stored as typed, which is why the
                    // switch statements on these strings lower-case them first.
                    if (propertyAttributes.AllowedValues != null && !propertyAttributes.AllowedValues.Contains(valueString, StringComparer.InvariantCultureIgnoreCase))
                    {
                        throw new ArgumentException("Invalid value '" + valueString + "' of the parameter " + optionName);
                    }

                    property.SetValue(config, valueString);
                }

                // Names are recorded even for property types that are neither bool nor string,
                // which are left unset.
                parsedCommandLineParameters.Add(optionName);
            }

            // Any command line name left over after all option names are removed is unknown, for
            // example "/Foo:bar".
            var invalidArg = commandLineParameters.Keys.Except(parsedCommandLineParameters, StringComparer.InvariantCultureIgnoreCase).FirstOrDefault();
            if (!string.IsNullOrEmpty(invalidArg))
            {
                throw new ArgumentException("Unknown command line parameter: " + invalidArg);
            }

            return config;
        }

        /// <summary>
        /// Lists every Config option in property order, one line each, after the general usage
        /// text.
        /// </summary>
        private static void ShowOptions()
        {
            var usageInfo = new StringBuilder();
            usageInfo.AppendLine("Debugging options are defined in Jalsalix.Debugger.exe.config file and could be overridden by command line parameters");
            usageInfo.AppendLine("Command line parameters usage:");
            usageInfo.AppendLine("  Jalsalix.Debugger.exe /<parameter1_name>:<parameter1_value> /<parameter2_name>:<parameter2_value> ...");
            usageInfo.AppendLine("Parameters meaning:");

            foreach (var property in typeof(Config).GetProperties())
            {
                usageInfo.AppendLine(GetConfigPropertyDescriptionString(property));
            }

            Console.WriteLine(usageInfo.ToString());
        }

        /// <summary>
        /// Builds a line such as "  IncludeInstallationLog - Adds drafting tools installation logs
        /// ('true', 'false')".
        /// </summary>
        private static string GetConfigPropertyDescriptionString(PropertyInfo property)
        {
            var propertyAttributes = property.GetCustomAttribute<ConfigOptionSpecificationAttribute>();
            var name = propertyAttributes.Name;
            var description = propertyAttributes.Description;
            var allowedValues = propertyAttributes.AllowedValues;

            var propertyInfo = "  " + name + " - " + description;
            // A params array is never null when the constructor is called through an attribute, so
            // the bool fallback is reached only when the attribute lists no values.
            if (allowedValues != null && allowedValues.Length > 0)
            {
                propertyInfo += " (" + string.Join(", ", allowedValues.Select(v => "'" + v + "'")) + ")";
            }
            else if (property.PropertyType == typeof(bool))
            {
                propertyInfo += " ('true', 'false')";
            }

            return propertyInfo;
        }

        /// <summary>
        /// Saves and restores the console colour so only this line is yellow.
        /// </summary>
        private static void WarningMessage(string msg)
        {
            var originalColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("WARNING:" + msg);
            Console.ForegroundColor = originalColor;
        }

        /// <summary>
        /// Like WarningMessage, resets the colour after the red line; the ENTER prompt is optional
        /// because some callers print more text first.
        /// </summary>
        private static void ErrorMessage(string msg, string title = "ERROR", bool writePressEnter = true)
        {
            var originalColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(title + ": " + msg);
            Console.ForegroundColor = originalColor;
            if (writePressEnter)
            {
                Console.WriteLine("Press ENTER to quit");
            }
        }

        /// <summary>
        /// Checks membership of the built-in Administrators role for the current Windows identity
        /// and disposes the identity afterwards.
        /// </summary>
        private static void CheckAdminRights(Context context)
        {
            bool isAdminUser;
            using (var winIdentity = WindowsIdentity.GetCurrent())
            {
                var winPrincipal = new WindowsPrincipal(winIdentity);
                isAdminUser = winPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!isAdminUser)
            {
                WarningMessage("The current user does not have Administrator rights. Some logs may not be possible to retrieve, but most will be collected.");
                LogWarning(context, "The current user does not have Administrator rights");
            }
        }

        /// <summary>
        /// Shared by the flag file and the output zip, so both live in the same Debugging folder
        /// under CommonApplicationData.
        /// </summary>
        private static string GetDebuggingFolderPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Minerex Calleria\TRIAD\Debugging");
        }


        /// <summary>
        /// Sets the debugging mode flag. Creates "debuggingMode.xml" file in %ProgramData%\Minerex Calleria\TRIAD\Debugging folder.
        /// </summary>
        private static void SetDebuggingModeFlag(Context context)
        {
            LogInfo(context, "Setting debugging mode flag");
            try
            {
                var debuggingFolderPath = GetDebuggingFolderPath();
                if (!Directory.Exists(debuggingFolderPath))
                {
                    Directory.CreateDirectory(debuggingFolderPath);
                }

                var debuggingModeFilePath = Path.Combine(debuggingFolderPath, "debuggingMode.xml");
                // An existing flag file is left as is; only a missing one is created empty.
                if (!File.Exists(debuggingModeFilePath))
                {
                    using (File.CreateText(debuggingModeFilePath))
                    {
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e.Message, "ERROR when setting debugging mode flag");
                LogError(context, e);
                // Logging is already switched on in the configs, so they are restored first.
                RestoreConfigFiles(context);
                Console.ReadLine();
                // Exit code 0 is used even on failure.
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// Removes the debugging mode flag. Delete "debuggingMode.xml" file in %ProgramData%\Minerex Calleria\TRIAD\Debugging folder.
        /// </summary>
        private static void RemoveDebuggingModeFlag(Context context)
        {
            // File.Delete does not throw for a missing file, so a flag that was never created
            // gives no error here.
            try
            {
                var debuggingModeFilePath = Path.Combine(GetDebuggingFolderPath(), "debuggingMode.xml");
                LogInfo(context, "Removing debugging mode flag...");
                File.Delete(debuggingModeFilePath);
            }
            catch (Exception e)
            {
                ErrorMessage(e.Message, "ERROR when removing debugging mode flag");
                LogError(context, e);
            }
        }


        /// <summary>
        /// Determines whether the MS Word is running.
        /// </summary>
        private static bool IsWordRunning()
        {
            // Matches processes by the name "winword" without the extension.
            return Process.GetProcessesByName("winword").Any();
        }

        /// <summary>
        /// Exits with code 0 after ENTER when Word is open, before any file has been changed.
        /// </summary>
        private static void EnsureWordNotRunning()
        {
            if (IsWordRunning())
            {
                WarningMessage("MS Word instance is running. Exit all instances of MS Word and run Jalsalix.Debugger again. Now press ENTER to quit.");
                Console.ReadLine();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Polls every 200 ms for up to five minutes; after the timeout warning and ENTER it leaves
        /// the loop, so Main continues the same way as when Word has started.
        /// </summary>
        private static void WaitWordStart()
        {
            Console.WriteLine("Waiting for MS Word to start...");
            var timeout = TimeSpan.FromMinutes(5);
            var waitStartTime = DateTime.Now;
            while (true)
            {
                if (IsWordRunning())
                {
                    Console.WriteLine("MS Word has started. Reproduce the issue and then close MS Word.");
                    break;
                }

                if (DateTime.Now - waitStartTime > timeout)
                {
                    WarningMessage("Waiting MS Word to start timed out after 5 mins. Press ENTER to quit.");
                    Console.ReadLine();
                    break;
                }

                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Has no timeout: it returns only once no winword process remains.
        /// </summary>
        private static void WaitWordExit()
        {
            while (true)
            {
                if (!IsWordRunning())
                {
                    break;
                }

                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Copies each dealproof.config found to dealproof_backup.config beside it, and
        /// tracelog.config to tracelog_backup.config, without replacing a backup that already
        /// exists, so a backup left by an earlier run is kept.
        /// </summary>
        private static void BackupConfigFiles(Context context)
        {
            Console.WriteLine("Backing up TRIAD config files...");
            LogInfo(context, "Backing up TRIAD config files...");
            try
            {
                string backupConfigPath;


                // The next line enumerates Local AppData\TRIAD, which throws if that folder is
                // missing; the catch then ends the run. The "TEMP" match is case-sensitive and
                // takes the first folder found.
                string[] WordConfigFiles = null;

                //Check for temp folder first in case of click to run and get the path of dealproof.config
                TempTriadBinDir = Directory.EnumerateDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD")).Where(dirName => dirName.Contains("TEMP")).FirstOrDefault();

                if (TempTriadBinDir != null && Directory.Exists(TempTriadBinDir))
                {
                    WordConfigFiles = Directory.GetFiles(TempTriadBinDir, "dealproof.config", SearchOption.AllDirectories);

                    // When the temp folder holds no dealproof.config, the BinaryCache folder and
                    // its subfolders are searched instead.
                    if (WordConfigFiles != null && WordConfigFiles.Length == 0)
                    {
                        WordConfigFiles = Directory.GetFiles(Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"TRIAD\BinaryCache"), "dealproof.config", SearchOption.AllDirectories);
                    }
                }
                else
                {
                    WordConfigFiles = Directory.GetFiles(Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"TRIAD\BinaryCache"), "dealproof.config", SearchOption.AllDirectories);
                }

                // Several configs can be found, for example one per cached binary folder; each is
                // backed up beside itself.
                foreach (var configFile in WordConfigFiles)
                {
                    backupConfigPath = Path.Combine(Path.GetDirectoryName(configFile), "dealproof_backup.config");
                    if (!File.Exists(backupConfigPath))
                    {
                        File.Copy(configFile, backupConfigPath);
                    }
                }


                var jalsalixConfig = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "tracelog.config"
                });

                backupConfigPath = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "tracelog_backup.config"
                });

                // A missing tracelog.config is not an error here, and only the first backup is
                // ever made.
                if (File.Exists(jalsalixConfig) && !File.Exists(backupConfigPath))
                {
                    File.Copy(jalsalixConfig, backupConfigPath);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e.Message, "ERROR when backing up config files");
                LogError(context, e);
                Console.ReadLine();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Copies each dealproof_backup.config back over dealproof.config and deletes the backup,
        /// then does the same for tracelog_backup.config, and finally deletes the dealproof.config
        /// copy in the Settings folder. Errors are shown and logged but do not stop the run.
        /// </summary>
        private static void RestoreConfigFiles(Context context)
        {
            Console.WriteLine("Restoring TRIAD config files from backup...");
            LogInfo(context, "Restoring TRIAD config files from backup...");
            string[] WordConfigFiles = null;
            try
            {

                //Check for temp folder first in case of click to run and get the path of dealproof.config
                if (TempTriadBinDir != null && Directory.Exists(TempTriadBinDir))
                {
                    // Mirrors the search in BackupConfigFiles, so the backups made from the temp
                    // folder are the ones found here.
                    WordConfigFiles = Directory.GetFiles(TempTriadBinDir, "dealproof_backup.config", SearchOption.AllDirectories);

                    if (WordConfigFiles != null && WordConfigFiles.Length == 0)
                    {
                        WordConfigFiles = Directory.GetFiles(Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"TRIAD\BinaryCache"), "dealproof_backup.config", SearchOption.AllDirectories);

                    }

                    // Deleting each backup after copying it back means the BinaryCache pass below
                    // only finds backups that this pass has not handled.
                    foreach (var configFile in WordConfigFiles)
                    {
                        var restoredConfigPath = Path.Combine(Path.GetDirectoryName(configFile), "dealproof.config");
                        File.Copy(configFile, restoredConfigPath, true);
                        File.Delete(configFile);
                    }

                }

                //Get the path of dealproof_backup.config in case of MSI

                WordConfigFiles = Directory.GetFiles(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"TRIAD\BinaryCache"), "dealproof_backup.config", SearchOption.AllDirectories);


                // This pass runs in both cases; with no backups left it does nothing.
                foreach (var configFile in WordConfigFiles)
                {
                    var restoredConfigPath = Path.Combine(Path.GetDirectoryName(configFile), "dealproof.config");
                    File.Copy(configFile, restoredConfigPath, true);
                    File.Delete(configFile);
                }

                var jalsalixConfig = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "tracelog.config"
                });

                var backupConfigPath = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "tracelog_backup.config"
                });

                // Without a backup, tracelog.config is left as it is.
                if (File.Exists(backupConfigPath))
                {
                    File.Copy(backupConfigPath, jalsalixConfig, true);
                    File.Delete(backupConfigPath);
                }

                var WordUserSetting = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "dealproof.config"
                });

                // Removes the copy that TurnOnLoggingInConfigFiles makes when exactly one
                // dealproof.config is found.
                if (File.Exists(WordUserSetting))
                {
                    File.Delete(WordUserSetting);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e.Message, "ERROR when restoring up config files");
                LogError(context, e);
            }
        }

        /// <summary>
        /// Sets log4netLogLevel to "0" in every dealproof.config found and turns on tracing in
        /// tracelog.config; on any failure it shows the error, restores the backups and exits.
        /// </summary>
        private static void TurnOnLoggingInConfigFiles(Context context)
        {
            Console.WriteLine("Turning on logging in config files...");
            LogInfo(context, "Turning on logging in config files...");
            XDocument document;
            string[] WordConfigFiles = null;
            string WordConfigPath = null;
            try
            {

                //Check for temp folder first in case of click to run and get the path of dealproof.config
                if (TempTriadBinDir != null && Directory.Exists(TempTriadBinDir))
                {
                    // Uses the same folder choice as BackupConfigFiles, so the files edited are
                    // the ones that were backed up.
                    WordConfigFiles = Directory.GetFiles(TempTriadBinDir, "dealproof.config", SearchOption.AllDirectories);


                    if (WordConfigFiles != null && WordConfigFiles.Length == 0)
                    {
                        WordConfigFiles = Directory.GetFiles(Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"TRIAD\BinaryCache"), "dealproof.config", SearchOption.AllDirectories);
                    }


                }
                else
                {
                    WordConfigFiles = Directory.GetFiles(Path.Combine(
                              Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                              @"TRIAD\BinaryCache"), "dealproof.config", SearchOption.AllDirectories);
                }



                foreach (var configFile in WordConfigFiles)
                {
                    document = XDocument.Load(configFile);

                    // turn on enhanced logging
                    var appSettingsElement = document.Root.Element("appSettings");
                    if (appSettingsElement != null)
                    {
                        // Takes the first <add> whose key is "log4netLogLevel"; if none exists one
                        // is added with value "0", and an element without a value attribute gets
                        // one.
                        var log4netLogLevelElement = appSettingsElement.Elements("add")
                            .FirstOrDefault(el => el.Attribute("key") != null && el.Attribute("key").Value == "log4netLogLevel");
                        if (log4netLogLevelElement == null)
                        {
                            log4netLogLevelElement = new XElement("add");
                            log4netLogLevelElement.Add(new XAttribute("key", "log4netLogLevel"));
                            log4netLogLevelElement.Add(new XAttribute("value", "0"));
                            appSettingsElement.Add(log4netLogLevelElement);
                        }
                        else
                        {
                            if (log4netLogLevelElement.Attribute("value") == null)
                            {
                                log4netLogLevelElement.Add(new XAttribute("value", "0"));
                            }
                            else
                            {
                                log4netLogLevelElement.Attribute("value").SetValue("0");
                            }
                        }

                        // The file is saved only when it has an appSettings element; other files
                        // are left unchanged.
                        document.Save(configFile);
                    }

                    // save file name
                    if (WordConfigFiles.Length == 1)
                    {
                        // With exactly one config, the already edited file is copied to the
                        // Settings folder unless a file is there already; RestoreConfigFiles
                        // deletes it again.
                        WordConfigPath = Path.Combine(new[]
                        {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Minerex Calleria\TRIAD\Settings",
                            "dealproof.config"
                        });

                        if (!File.Exists(WordConfigPath))
                        {
                            File.Copy(configFile, WordConfigPath, true);
                        }
                    }
                }

                var jalsalixConfig = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings",
                    "tracelog.config"
                });

                // Unlike the backup, this load does not check that the file exists, so a missing
                // tracelog.config throws and takes the catch path.
                document = XDocument.Load(jalsalixConfig);

                // turn on JALSALIX log
                var loggingConfigurationElement = document.Root.Element("loggingConfiguration");
                if (loggingConfigurationElement != null)
                {
                    // Sets tracingEnabled to "true" whether or not the attribute was there.
                    if (loggingConfigurationElement.Attribute("tracingEnabled") == null)
                    {
                        loggingConfigurationElement.Add(new XAttribute("tracingEnabled", "true"));
                    }
                    else
                    {
                        loggingConfigurationElement.Attribute("tracingEnabled").SetValue("true");
                    }

                    var logFiltersElement = loggingConfigurationElement.Element("logFilters");
                    if (logFiltersElement != null)
                    {
                        // Only the first child of logFilters that has a maximumPriority attribute
                        // is changed, to "10"; other filters keep their values.
                        var jalsalixDestinationElement = logFiltersElement.Elements()
                            .FirstOrDefault(el => el.Attribute("maximumPriority") != null);
                        if (jalsalixDestinationElement != null)
                        {
                            jalsalixDestinationElement.Attribute("maximumPriority").SetValue("10");
                        }
                    }

                    // As with the dealproof configs, the file is saved only when
                    // loggingConfiguration exists.
                    document.Save(jalsalixConfig);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e.Message, "ERROR when turning on logging in config files");
                LogError(context, e);
                // Configs edited before the failure go back to their backups.
                RestoreConfigFiles(context);
                Console.ReadLine();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Each entry is followed by a blank line so entries stay apart in debuggingLog.log.
        /// </summary>
        private static void LogInfo(Context context, string msg)
        {
            context.DebuggingLogSb.AppendLine("INFO: " + msg);
            context.DebuggingLogSb.AppendLine();
        }

        private static void LogWarning(Context context, string msg)
        {
            context.DebuggingLogSb.AppendLine("WARNING: " + msg);
            context.DebuggingLogSb.AppendLine();
        }

        /// <summary>
        /// Records the message, the exception's full type name and its stack trace.
        /// </summary>
        private static void LogError(Context context, Exception e)
        {
            context.DebuggingLogSb.AppendLine("ERROR: " + e.Message);
            context.DebuggingLogSb.AppendLine("  Exception of type " + e.GetType().FullName);
            context.DebuggingLogSb.AppendLine("  Stack trace: " + e.StackTrace);
            context.DebuggingLogSb.AppendLine();
        }

        /// <summary>
        /// Writes the raw arguments and every resolved option at the top of the debugging log, so
        /// the output shows which settings were used.
        /// </summary>
        private static void LogConfig(Context context, string[] args)
        {
            context.DebuggingLogSb.AppendLine("Command line parameters: " + string.Join(", ", args));
            context.DebuggingLogSb.AppendLine("Config:");
            context.DebuggingLogSb.AppendLine("  IncludedRegistrySettings: " + context.Config.IncludedRegistrySettings);
            context.DebuggingLogSb.AppendLine("  IncludeJalsalixLog: " + context.Config.IncludeJalsalixLog);
            context.DebuggingLogSb.AppendLine("  IncludedTriadFolderContent: " + context.Config.IncludedTriadFolderContent);
            context.DebuggingLogSb.AppendLine("  IncludeTriadFolderContentForOtherUsers: " + context.Config.IncludeTriadFolderContentForOtherUsers);
            context.DebuggingLogSb.AppendLine("  IncludeWindowsEventLog: " + context.Config.IncludeWindowsEventLog);
            context.DebuggingLogSb.AppendLine("  IncludeInstallationLog: " + context.Config.IncludeInstallationLog);
            context.DebuggingLogSb.AppendLine("  IncludeDealProofLog: " + context.Config.IncludeDealProofLog);
            context.DebuggingLogSb.AppendLine("  IncludeLegacyWsiLog: " + context.Config.IncludeLegacyWsiLog);
            context.DebuggingLogSb.AppendLine("  IncludeStaticContentLog: " + context.Config.IncludeStaticContentLog);
            context.DebuggingLogSb.AppendLine("  IncludeStaticContentNetworkExchangeLog: " + context.Config.IncludeStaticContentNetworkExchangeLog);
            context.DebuggingLogSb.AppendLine("  IncludeWsiNetworkExchangeLog: " + context.Config.IncludeWsiNetworkExchangeLog);
            context.DebuggingLogSb.AppendLine("  IncludeAwsLog: " + context.Config.IncludeAwsLog);
            context.DebuggingLogSb.AppendLine();
        }

        /// <summary>
        /// Gathers environment and registry details while Word is running; any exception goes to
        /// Main, which warns and leaves the summary out.
        /// </summary>
        private static StringBuilder IncludeSummaryLog(Context context)
        {
            var summaryLog = new StringBuilder();
            summaryLog.AppendLine();
            summaryLog.AppendLine("OS Information");
            summaryLog.AppendLine(EnvironmentHelper.GetOSInformation());
            summaryLog.AppendLine("EnvironmentInformation");
            summaryLog.AppendLine(EnvironmentHelper.GetEnvironmentInformation());
            summaryLog.AppendLine("Running winword process version");
            summaryLog.AppendLine(EnvironmentHelper.GetProcessVersion("winword"));

            bool? includeEmulationSettings = null;
            // Values are compared in lower case because CreateConfigObject stores them as typed;
            // null or an unknown value falls to the default case.
            switch (context.Config.IncludedRegistrySettings?.ToLowerInvariant())
            {
                case "none":
                    break;
                case "all":
                    includeEmulationSettings = true;
                    break;
                case "default":
                default:
                    includeEmulationSettings = false;
                    break;
            }

            // The heading is written even for "none", which only skips the registry call.
            summaryLog.AppendLine("Feature controls");
            if (includeEmulationSettings != null)
            {
                summaryLog.AppendLine(RegistryHelper.GetBrowserFeatureControl(includeEmulationSettings.Value));
            }

            return summaryLog;
        }

        /// <summary>
        /// Does nothing when the summary was not collected; otherwise puts a header with local and
        /// UTC start and end times before the summary text.
        /// </summary>
        private static void SaveSummaryLog(Context context, StringBuilder summaryLog)
        {
            if (summaryLog == null)
            {
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("Summary Log");
            sb.AppendLine();
            sb.AppendLine("Start time: " + context.StartTime + " (" + TimeZone.CurrentTimeZone.StandardName + ")");
            sb.AppendLine("UTC time: " + TimeZone.CurrentTimeZone.ToUniversalTime(context.StartTime));
            sb.AppendLine();
            sb.AppendLine("End time: " + context.EndTime + " (" + TimeZone.CurrentTimeZone.StandardName + ")");
            sb.AppendLine("UTC time: " + TimeZone.CurrentTimeZone.ToUniversalTime(context.EndTime));

            // Writes summaryLog.log into the temp folder, replacing any file of that name.
            File.WriteAllText(context.TempFolderPath + @"\summaryLog.log", sb.ToString() + summaryLog.ToString());
        }

        private static void IncludeDocumentContent(Context context)
        {
        }

        /// <summary>
        /// Copies the log into the temp folder and then deletes the original, so the next run
        /// starts with a new file; a missing file adds nothing.
        /// </summary>
        private static void IncludeJalsalixLogFolderLog(Context context)
        {
            if (!context.Config.IncludeJalsalixLog)
            {
                return;
            }

            try
            {
                var jalsalixLogPath = Path.Combine(new[]
               {
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Minerex Calleria\TRIAD\logs",
                    "JalsalixLog.txt"
                });


                if (File.Exists(jalsalixLogPath))
                {
                    // File.Copy does not overwrite, so an existing target throws and the step ends
                    // in the warning below.
                    File.Copy(jalsalixLogPath, Path.Combine(context.TempFolderPath, "JalsalixLog.txt"));
                    File.Delete(jalsalixLogPath);
                }

            }
            catch (Exception e)
            {
                WarningMessage("Error while including JALSALIX Log: " + e.Message);
                LogWarning(context, "Error while including JALSALIX Log: " + e.Message);
            }
        }

        /// <summary>
        /// Copies the current user's folder under Local AppData with the depth chosen by
        /// IncludedTriadFolderContent; "none" skips it.
        /// </summary>
        private static void IncludeTriadFolderLog(Context context)
        {
            var searchOption = GetTriadFolderSearchOption(context);
            if (searchOption == null)
            {
                return;
            }

            try
            {
                CopyFolderContent(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Minerex Calleria", "TRIAD"),
                    Path.Combine(context.TempFolderPath, "TriadFolder"),
                    searchOption.Value);
            }
            catch (Exception e)
            {
                WarningMessage("Error while including TRIAD folder content: " + e.Message);
                LogWarning(context, "Error while including TRIAD folder content: " + e.Message);
            }
        }

        private static void IncludeOtherUsersTriadFolderLog(Context context)
        {
            // The other users' folders get the same selection of content as the current user's.
            var searchOption = GetTriadFolderSearchOption(context);
            if (!context.Config.IncludeTriadFolderContentForOtherUsers || searchOption == null)
            {
                return;
            }

            try
            {
                // Used below to skip the entry that points at the running account's own folder.
                var currentUserAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // Users are found as the version switcher tool finds them: the loaded profiles under
                // HKEY_USERS and their Local AppData shell folder.
                foreach (var user in Microsoft.Win32.Registry.Users.GetSubKeyNames())
                {
                    // Shell Folders holds the already expanded path; if it is empty or missing,
                    // the User Shell Folders value is used instead.
                    var appData = Microsoft.Win32.Registry.GetValue(string.Format(regKeyShellFolders, user), regValueLocalAppData, null) as string;
                    if (string.IsNullOrWhiteSpace(appData))
                    {
                        // Read unexpanded: %USERPROFILE% in it stands for that user's profile
                        // folder, not the running account's.
                        using (var key = Microsoft.Win32.Registry.Users.OpenSubKey(string.Format(regKeyUserShellFolders, user).Substring(Microsoft.Win32.Registry.Users.Name.Length + 1)))
                        {
                            appData = key?.GetValue(regValueLocalAppData, null, Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                        }
                        // Needed only when the unexpanded path contains %USERPROFILE%; without a
                        // profile path such an entry is set to null and skipped.
                        var profilePath = Microsoft.Win32.Registry.GetValue(string.Format(regKeyProfileList, user), "ProfileImagePath", null) as string;
                        // For example "%USERPROFILE%\AppData\Local" with the profile path
                        // "C:\Users\x" becomes "C:\Users\x\AppData\Local"; any other variables
                        // left are expanded for the running process.
                        appData = appData != null && (profilePath != null || !appData.Contains("%USERPROFILE%")) ? Environment.ExpandEnvironmentVariables(appData.Replace("%USERPROFILE%", profilePath)) : null;
                    }

                    // Compares paths without trailing slashes and ignoring case, so
                    // "C:\Users\x\AppData\Local\" matches "C:\Users\x\AppData\Local".
                    if (string.IsNullOrWhiteSpace(appData) || string.Equals(appData.TrimEnd('\\', '/'), currentUserAppData.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Each user's files go under a subfolder named after that HKEY_USERS subkey;
                    // an exception from one user ends the loop for all remaining users.
                    CopyFolderContent(
                        Path.Combine(appData, "Minerex Calleria", "TRIAD"),
                        Path.Combine(context.TempFolderPath, "OtherUsersTriadFolder", user),
                        searchOption.Value);
                }
            }
            catch (Exception e)
            {
                WarningMessage("Error while including TRIAD folder content of other users: " + e.Message);
                LogWarning(context, "Error while including TRIAD folder content of other users: " + e.Message);
            }
        }

        /// <summary>
        /// "default" takes the files at the top of the TRIAD folder, "all" adds its subfolders;
        /// "none" gives null.
        /// </summary>
        private static SearchOption? GetTriadFolderSearchOption(Context context)
        {
            // Lower-cases first because the value is kept as typed; a null value is also treated
            // as "default".
            switch (context.Config.IncludedTriadFolderContent?.ToLowerInvariant())
            {
                case "none":
                    return null;
                case "all":
                    return SearchOption.AllDirectories;
                case "default":
                default:
                    return SearchOption.TopDirectoryOnly;
            }
        }

        /// <summary>
        /// Copies the files of a folder, keeping their relative paths; a missing folder adds nothing.
        /// </summary>
        private static void CopyFolderContent(string sourceFolderPath, string targetFolderPath, SearchOption searchOption)
        {
            var sourceFolder = new DirectoryInfo(sourceFolderPath);
            if (!sourceFolder.Exists)
            {
                return;
            }

            // GetFiles with AllDirectories walks the whole tree; TopDirectoryOnly leaves
            // subfolders out.
            foreach (var file in sourceFolder.GetFiles("*", searchOption))
            {
                // Cuts the source folder prefix from the full name: "C:\A\TRIAD\logs\x.txt" with
                // source "C:\A\TRIAD" gives "\logs\x.txt", trimmed to "logs\x.txt".
                var relativePath = file.FullName.Substring(sourceFolder.FullName.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var targetFilePath = Path.Combine(targetFolderPath, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));
                // CopyTo does not overwrite, and any exception stops the loop and goes to the
                // caller's catch.
                file.CopyTo(targetFilePath);
            }
        }

        /// <summary>
        /// Reads two event logs with the same EventLog object and writes both into
        /// windowsEventLog.log, the Application log first.
        /// </summary>
        private static void IncludeWindowsEventLog(Context context)
        {
            if (!context.Config.IncludeWindowsEventLog)
            {
                return;
            }

            EventLog eventLog = new EventLog
            {
                Source = "Windows Logs",
                Log = "Application"
            };

            StringBuilder applicationLogEntry = GetEventLogs(eventLog, context);

            // Changes the object in place to point at the second log before reading it.
            eventLog.Source = "Applications and Services Logs";
            eventLog.Log = "Minerex West";

            StringBuilder minerexWestLogEntry = GetEventLogs(eventLog, context);

            // A log that failed to read contributes just its name line, because GetEventLogs
            // catches its own errors.
            File.WriteAllText(context.TempFolderPath + @"\windowsEventLog.log", applicationLogEntry.ToString() + "\n" + minerexWestLogEntry.ToString());
        }

        /// <summary>
        /// Starts with the log's name and then adds the entries whose TimeGenerated lies after
        /// StartTime and not after EndTime, newest first.
        /// </summary>
        private static StringBuilder GetEventLogs(EventLog log, Context context)
        {
            var eventLogs = new StringBuilder();
            eventLogs.AppendLine(log.Log);
            try
            {
                if (log.Entries.Count > 0)
                {
                    eventLogs.AppendLine();
                    // Walks from the last entry back, which relies on entries being stored oldest
                    // first.
                    for (int i = log.Entries.Count - 1; i >= 0; i--)
                    {
                        // Newer entries after EndTime are skipped; the first entry at or before
                        // StartTime ends the walk, as all earlier ones would be older still.
                        if (log.Entries[i].TimeGenerated > context.EndTime)
                        {
                            continue;
                        }
                        else if (log.Entries[i].TimeGenerated <= context.StartTime)
                        {
                            break;
                        }
                        eventLogs.AppendLine(log.Entries[i].TimeGenerated.ToString());
                        eventLogs.AppendLine("InstanceId: " + log.Entries[i].InstanceId.ToString());
                        eventLogs.AppendLine("EntryType: " + log.Entries[i].EntryType.ToString());
                        eventLogs.AppendLine("Source: " + log.Entries[i].Source);
                        eventLogs.AppendLine("Category: " + log.Entries[i].Category);
                        eventLogs.AppendLine("MachineName: " + log.Entries[i].MachineName);
                        eventLogs.AppendLine("UserName: " + log.Entries[i].UserName);
                        eventLogs.AppendLine("Message: " + log.Entries[i].Message);
                    }

                }
            }
            catch (Exception e)
            {
                // A log that does not exist or cannot be read is left out; the rest is still collected.
                WarningMessage("Error while including " + log.Log + " event log: " + e.Message);
                LogWarning(context, "Error while including " + log.Log + " event log: " + e.Message);
            }

            return eventLogs;
        }
        /// <summary>
        /// Picks the most recently written file of each name pattern in Local AppData\Temp and
        /// copies it into the temp folder under its own name.
        /// </summary>
        private static void IncludeInstallationLog(Context context)
        {

            if (!context.Config.IncludeInstallationLog)
            {
                return;
            }

            try
            {
                DirectoryInfo logLocation = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp"));
                // Files are ordered by LastWriteTime descending, so FirstOrDefault gives the
                // newest match or null when none match.
                FileInfo prereqLogFileInfo = logLocation.GetFiles("TR_Drafting_Tools_Prerequisites*.*", SearchOption.TopDirectoryOnly).OrderByDescending(file => file.LastWriteTime).FirstOrDefault();
                FileInfo TriadLogFileInfo = logLocation.GetFiles("TR_Drafting_Tools_Prerequisites*TRIAD.log", SearchOption.TopDirectoryOnly).OrderByDescending(file => file.LastWriteTime).FirstOrDefault();

                if (prereqLogFileInfo != null)
                {
                    File.Copy(prereqLogFileInfo.FullName, Path.Combine(context.TempFolderPath, prereqLogFileInfo.Name));
                }

                if (TriadLogFileInfo != null)
                {
                    File.Copy(TriadLogFileInfo.FullName, Path.Combine(context.TempFolderPath, TriadLogFileInfo.Name));
                }
            }
            catch (Exception e)
            {
                WarningMessage("Error while including installation Logs: " + e.Message);
                LogWarning(context, "Error while including installation Logs: " + e.Message);
            }

        }

        /// <summary>
        /// Handles two files: Dealproof.log under CommonApplicationData and AnalyzerTrace.log under
        /// Local AppData; each is copied and then deleted, and a missing file is skipped.
        /// </summary>
        private static void IncludeDealProofLog(Context context)
        {
            if (!context.Config.IncludeDealProofLog)
            {
                return;
            }

            try
            {
                var dpLogPath = Path.Combine(new[]
                 {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings\logs",
                    "Dealproof.log"
                });

                // If this copy throws, the AnalyzerTrace.log part below is not reached.
                if (File.Exists(dpLogPath))
                {
                    File.Copy(dpLogPath, Path.Combine(context.TempFolderPath, "Dealproof.log"));
                    File.Delete(dpLogPath);
                }

                var aeTraceLogPath = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Minerex Calleria\TRIAD\logs",
                    "AnalyzerTrace.log"
                });

                if (File.Exists(aeTraceLogPath))
                {
                    File.Copy(aeTraceLogPath, Path.Combine(context.TempFolderPath, "AnalyzerTrace.log"));
                    File.Delete(aeTraceLogPath);
                }

            }
            catch (Exception e)
            {
                WarningMessage("Error while including DealProof/AE Log: " + e.Message);
                LogWarning(context, "Error while including DealProof/AE Log: " + e.Message);
            }
        }

        /// <summary>
        /// Copies container.log into the temp folder and deletes the original; a missing file adds
        /// nothing.
        /// </summary>
        private static void IncludeLegacyWsiLog(Context context)
        {
            if (!context.Config.IncludeLegacyWsiLog)
            {
                return;
            }

            try
            {
                var containerLog = Path.Combine(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Minerex Calleria\TRIAD\Settings\logs\wsf",
                    "container.log"
                });

                if (File.Exists(containerLog))
                {
                    File.Copy(containerLog, Path.Combine(context.TempFolderPath, "container.log"));
                    File.Delete(containerLog);
                }
            }
            catch (Exception e)
            {
                WarningMessage("Error while including Legacy Wsi Log: " + e.Message);
                LogWarning(context, "Error while including Legacy Wsi Log: " + e.Message);
            }
        }

        private static void IncludeStaticContentLog(Context context)
        {
        }

        private static void IncludeStaticContentNetworkExchangeLog(Context context)
        {
        }

        /// <summary>
        /// Copies the whole JalsalixLogs folder in the user profile, subfolders included, keeping
        /// relative paths; a missing folder adds nothing.
        /// </summary>
        private static void IncludeWsiNetworkExchangeLog(Context context)
        {
            if (!context.Config.IncludeWsiNetworkExchangeLog)
            {
                return;
            }

            try
            {
                CopyFolderContent(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "JalsalixLogs"),
                    Path.Combine(context.TempFolderPath, "JalsalixLogs"),
                    SearchOption.AllDirectories);
            }
            catch (Exception e)
            {
                WarningMessage("Error while including WSI network exchange Log: " + e.Message);
                LogWarning(context, "Error while including WSI network exchange Log: " + e.Message);
            }
        }

        private static void IncludeAwsLog(Context context)
        {
        }

        /// <summary>
        /// Saves the collected debugging log as debuggingLog.log; a failure here is only shown on
        /// screen, since the log itself is what is being written.
        /// </summary>
        private static void IncludeDebuggingLog(Context context)
        {
            try
            {
                File.WriteAllText(Path.Combine(context.TempFolderPath, "debuggingLog.log"), context.DebuggingLogSb.ToString());
            }
            catch (Exception e)
            {
                WarningMessage("Error when including debugging log: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the zip in the debugging folder and returns its path for Main to show.
        /// </summary>
        private static string CreateLogFile(Context context)
        {
            var debuggingInfoZipPath = Path.Combine(GetDebuggingFolderPath(), "debuggingInfo.zip");
            // ZipFile.CreateFromDirectory throws if the target exists, so a zip from an earlier
            // run is deleted first.
            if (File.Exists(debuggingInfoZipPath))
            {
                File.Delete(debuggingInfoZipPath);
            }

            // The zip holds the temp folder's contents, not the folder itself.
            ZipFile.CreateFromDirectory(context.TempFolderPath, debuggingInfoZipPath);
            return debuggingInfoZipPath;
        }

        /// <summary>
        /// Deletes the temp folder and everything in it; any error is swallowed so it cannot hide
        /// an exception already leaving Main's try block.
        /// </summary>
        private static void CleanupTempFiles(Context context)
        {
            try
            {
                if (Directory.Exists(context.TempFolderPath))
                {
                    Directory.Delete(context.TempFolderPath, true);
                }
            }
            catch
            {
                // Ignore
            }
        }
    }
}
