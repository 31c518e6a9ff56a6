/*
 * Checks that both the .NET logger and the script logger LoggerJS write into the single log4net
 * file appender, whose file lies under Minerex Calleria/TRIAD/logs, and that each entry names its
 * method.
 */
using System;
using System.IO;
using System.Linq;
using Jalsalix.Utility;
using log4net.Appender;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class LoggerTests
    {
        [Fact]
        public void MessagesReachTheConfiguredLogFile()
        {
            var logger = LoggerFactory.GetLogger(typeof(LoggerTests));
            var text = "entry " + Guid.NewGuid();

            logger.LogInfo("LoggerTests", text);
            new LoggerJS().LogJS("error", "js " + text);

            // Single() fails the test unless exactly one FileAppender is configured.
            var file = log4net.LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Single().File;
            Assert.EndsWith(Path.Combine("Minerex Calleria", "TRIAD", "logs", "JalsalixLog.txt"), file);
            string content;
            // FileShare.ReadWrite allows the file to be read while the appender still has it open
            // for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                content = reader.ReadToEnd();
            }

            Assert.Contains("Method:\tLoggerTests", content);
            Assert.Contains("Text: " + text, content);
            // Script log entries are labeled "[JS]:" followed by their level.
            Assert.Contains("Method:\t[JS]:error", content);
        }
    }
}
