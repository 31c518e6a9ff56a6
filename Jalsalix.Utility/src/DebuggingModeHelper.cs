/*
 * Detects a debugging setup and undoes debugging changes to config files. IsDebuggingMode combines
 * a marker file under common application data with a check for a running Jalsalix.Debugger process
 * into a three-state result. RestoreConfigs searches for 'name_backup.ext' copies of the tracelog,
 * dealproof and log4net configs in three places: the shared settings folder, the first local TRIAD
 * subfolder whose path contains TEMP, and BinaryCache. Each backup found goes back through
 * RestoreFile. RemoveDebuggingModeFile deletes the marker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace Jalsalix.Utility
{
    public static class DebuggingModeHelper
    {
        private const string SETTINGS = @"Minerex Calleria\TRIAD\Settings\";
        private const string DEBUGGING = @"Minerex Calleria\TRIAD\Debugging\";
        private const string ROOT_TRIAD = "TRIAD";
        private const string ROOT_TRIAD_BINARY_CACHE = "BinaryCache";

        private const string TRACELOG = "tracelog.config";
        private const string DEALPROOF = "dealproof.config";
        private const string LOG4NET = "log4net.config";
        private static ILogger logger = LoggerFactory.GetLogger(typeof(DebuggingModeHelper));

        /// <summary>
        /// Returns false with no marker file and true when the marker exists and the debugger runs.
        /// It returns null when the marker exists but the debugger does not run, so callers can
        /// treat that case on its own.
        /// </summary>
        public static bool? IsDebuggingMode()
        {
            bool? isDebuggingMode;

            if (File.Exists(DebuggingModeHelper.GetDebuggingModeFilePath()))
            {
                logger.LogInfo("IsDebuggingMode", "Debugging mode is detected");

                if (!DebuggingModeHelper.IsApplicationRunning("Jalsalix.Debugger"))
                {
                    logger.LogInfo("IsDebuggingMode", "Jalsalix.Debugger is not running");
                    isDebuggingMode = null;
                }
                else
                    isDebuggingMode = true;
            }
            else
                isDebuggingMode = false;
            
            return isDebuggingMode;
        }

        private static string GetDebuggingModeFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DebuggingModeHelper.DEBUGGING, "debuggingMode.xml");
        }

        private static bool IsApplicationRunning(string processName)
        {
            // Process names are matched without the .exe extension; an empty array means none are
            // running.
            Process[] processesByName = Process.GetProcessesByName(processName);
            if (processesByName.Any())
                logger.LogInfo("IsApplicationRunning", "The following " + processName + " processes are detected");
            return processesByName.Length != 0;
        }

        public static void RestoreConfigs(bool remove = true)
        {
            DebuggingModeHelper.RestoreFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SETTINGS, TRACELOG), remove: remove);

            // EnumerateDirectories yields full paths, so 'TEMP' is matched case-sensitively
            // anywhere in the path, and only the first match is used. The call throws
            // DirectoryNotFoundException if the local TRIAD folder does not exist.
            var tmpDir = Directory.EnumerateDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD))
                .Where(dirName => dirName.Contains("TEMP")).FirstOrDefault();

            if (tmpDir != null && Directory.Exists(Path.Combine(tmpDir)))
            {
                // tmpDir is already an absolute path, so Path.Combine discards the parts before it
                // and the search covers tmpDir and all of its subfolders.
                foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, tmpDir), DEALPROOF, System.IO.SearchOption.AllDirectories))
                    DebuggingModeHelper.RestoreFile(file, remove: remove);
                foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, tmpDir), LOG4NET, System.IO.SearchOption.AllDirectories))
                    DebuggingModeHelper.RestoreFile(file, remove: remove);
            }
            // A BinaryCache folder that was never created holds nothing to restore.
            if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, ROOT_TRIAD_BINARY_CACHE)))
            {
                foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, ROOT_TRIAD_BINARY_CACHE), DEALPROOF, System.IO.SearchOption.AllDirectories))
                    DebuggingModeHelper.RestoreFile(file, remove: remove);
                foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, ROOT_TRIAD_BINARY_CACHE), LOG4NET, System.IO.SearchOption.AllDirectories))
                    DebuggingModeHelper.RestoreFile(file, remove: remove);
            }
        }

        private static void RestoreFile(string file, bool remove = true)
        {
            // The backup sits beside the file; for example dealproof.config has the backup
            // dealproof_backup.config in the same folder.
            string backupFile = Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file) + "_backup" + Path.GetExtension(file);
            if (File.Exists(backupFile))
            {
                if (File.Exists(file))
                {
                    // An existing live file is replaced only if it was written after its backup;
                    // an older live file is kept, and a missing one is always restored.
                    if (File.GetLastWriteTime(file) > File.GetLastWriteTime(backupFile))
                        File.Copy(backupFile, file, true);
                }
                else
                    File.Copy(backupFile, file, true);
                // With remove true, the backup is deleted whether or not it was copied back.
                if (!remove)
                    return;
                File.Delete(backupFile);
            }
        }

        public static void RemoveDebuggingModeFile()
        {
            // File.Delete does nothing if the marker is missing, but throws
            // DirectoryNotFoundException if the Debugging folder itself is absent.
            File.Delete(DebuggingModeHelper.GetDebuggingModeFilePath());
        }
    }
}
