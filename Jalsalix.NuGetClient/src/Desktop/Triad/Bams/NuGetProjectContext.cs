/*
 * Supplies the project context that NuGet package-management calls expect, forwarding its log and
 * error messages to a NuGet logger such as JalsalixLoggerAdapter. The execution context and
 * source-control provider are always null, and file conflicts always resolve to prompting the
 * user. The remaining properties only store whatever callers assign to them.
 */
using NuGet.ProjectManagement;
using NuGet.Packaging;

using NuGetLogger = NuGet.Common.ILogger;
using System.Xml.Linq;

namespace Desktop.Triad.Bams {

    internal class NuGetProjectContext : INuGetProjectContext {

        private readonly NuGetLogger _logger;

        public NuGetProjectContext(NuGetLogger logger) {
            _logger = logger;
        }

        public ExecutionContext ExecutionContext {
            get { return null; }
        }

        public PackageExtractionContext PackageExtractionContext { get; set; }
        public XDocument OriginalPackagesConfig { get; set; }
        public ISourceControlManagerProvider SourceControlManagerProvider {
            get { return null; }
        }

        public void Log(MessageLevel level, string message, params object[] args) {
            // Formatting happens only when args are supplied, so text with literal braces and no
            // args passes through unchanged; with args, "{0} done" and "x" become "x done".
            if (args.Length > 0) {
                message = string.Format(message, args);
            }

            switch (level) {
                case MessageLevel.Debug: {
                    _logger.LogDebug(message);
                    break;
                }
                case MessageLevel.Info: {
                    // Info goes to LogMinimal, which JalsalixLoggerAdapter turns into an
                    // information-level entry.
                    _logger.LogMinimal(message);
                    break;
                }
                case MessageLevel.Warning: {
                    _logger.LogWarning(message);
                    break;
                }
                case MessageLevel.Error: {
                    _logger.LogError(message);
                    break;
                }
                // Any other level is ignored and produces no output.
                default:
                    break;
            }
        }

        public void ReportError(string message) {
            _logger.LogError(message);
        }

        /// <summary>
        /// This is virtual so a subclass can answer differently; the base class always returns
        /// PromptUser.
        /// </summary>
        public virtual FileConflictAction ResolveFileConflict(string message) {
            return FileConflictAction.PromptUser;
        }

        public NuGetActionType ActionType { get; set; }

        public TelemetryServiceHelper TelemetryService { get; set; }
    }
}
