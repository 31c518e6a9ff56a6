namespace Jalsalix.Utility.SideBar
{
    /// <summary>
    /// Sizes the side panel and the embedded browser zoom from the system scale and display
    /// settings.
    /// </summary>
    public interface ISideBarAttributes
    {
        /// <summary>
        /// Will adjust the width of the side bar based on the display settings set
        /// </summary>
        int GetSideBarWidth(int width, float systemScale);

        int GetSideBarWidthForStore(int width, float systemScale);


        /// <summary>
        /// Will calculate the web browser trader zoom based on the display setting set
        /// </summary>
        /// <returns>int</returns>
        int CalculateWebBrowserScale(float sysScale, float scaleFactor, float zoom);

        /// <summary>
        /// Takes no zoom value, unlike CalculateWebBrowserScale.
        /// </summary>
        int CalculateWebBrowserScaleAtSignonSequence(float sysScale, float scaleFactor);
    }
}
