namespace Jalsalix.Debugger
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Holds the state of one debugging session: the options, the run log and the temporary folder
    /// the gathered logs are collected in before they are zipped.
    /// </summary>
    internal class Context
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class and creates its temporary folder.
        /// </summary>
        /// <param name="config">The options of the session.</param>
        public Context(Config config)
        {
            this.Config = config;
            this.DebuggingLogSb = new StringBuilder();
            this.TempFolderPath = Path.Combine(Path.GetTempPath(), "Jalsalix.Debugger." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.TempFolderPath);
        }


        /// <summary>
        /// Gets the options of the session.
        /// </summary>
        public Config Config { get; }


        /// <summary>
        /// Gets the run log, saved as debuggingLog.log at the end.
        /// </summary>
        public StringBuilder DebuggingLogSb { get; }


        /// <summary>
        /// Gets or sets the time Word was seen running.
        /// </summary>
        public DateTime StartTime { get; set; }


        /// <summary>
        /// Gets or sets the time Word was seen closed.
        /// </summary>
        public DateTime EndTime { get; set; }


        /// <summary>
        /// Gets the temporary folder the gathered logs are copied to.
        /// </summary>
        public string TempFolderPath { get; }
    }
}
