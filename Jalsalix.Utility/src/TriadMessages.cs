/*
 * Fixed message names, all sharing one prefix, for session, product, feature, sign-off and display
 * events.
 */
namespace Jalsalix.Utility
{
    public static class TriadMessages
    {
        /// <summary>
        /// These fields are static but neither readonly nor const, so an assignment anywhere
        /// changes the value for every later reader.
        /// </summary>
        public static string GoHome = "tr.jalsalix.com/goHome";
        public static string SessionExpired = "tr.jalsalix.com/sessionExpired";
        public static string SessionExpiring = "tr.jalsalix.com/sessionExpiring";
        public static string SessionExtend = "tr.jalsalix.com/extendSession";
        public static string ProductChange = "tr.jalsalix.com/productChange";
        public static string FeatureClicked = "tr.jalsalix.com/featureClicked";
        public static string SignOff = "tr.jalsalix.com/signOff";
        public static string SignOffStatus = "tr.jalsalix.com/signOffStatus";
        public static string ReloadProduct = "tr.jalsalix.com/reloadProduct";
        public static string ReadyToDisplay = "tr.jalsalix.com/readyToDisplay";
        public static string TaskPaneVisibilityChanged = "tr.jalsalix.com/taskPaneVisibilityChanged";
    }
}
