/*
 * Logs info messages under a category prefixed "[JS]:", and skips calls where the type or message
 * is null or empty.
 */
namespace Jalsalix.Utility
{
    public class LoggerJS
    {
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(LoggerJS));

        public void LogJS(string type, string msg)
        {
            if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(msg))
                s_logger.LogInfo("[JS]:" + type, msg);
        }
    }
}
