/*
 * Converts side bar widths between stored and on-screen sizes and computes browser zoom
 * percentages from scale factors.
 */
using System;

namespace Jalsalix.Utility.SideBar
{
    public class SideBarAttributes : ISideBarAttributes
    {
        /// <summary>
        /// Store to screen: 300 at system scale 1.25 gives 375, and GetSideBarWidthForStore divides
        /// to turn 375 back into 300.
        /// </summary>
        public int GetSideBarWidth(int width, float systemScale)
        {
            return (int)Math.Round(width * systemScale);
        }

        public int GetSideBarWidthForStore(int width, float systemScale)
        {
            return (int)Math.Round(width / systemScale);
        }

        /// <summary>
        /// The sign-on scale times the user zoom; for example factor 1.0, system 1.25, zoom 1.0
        /// gives 125.
        /// </summary>
        public int CalculateWebBrowserScale(float systemScale, float scaleFactor, float zoom)
        {
            return (int)Math.Round(scaleFactor * systemScale * zoom * 100, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Same product without the user zoom; AwayFromZero rounds 112.5 up to 113.
        /// </summary>
        public int CalculateWebBrowserScaleAtSignonSequence(float systemScale, float scaleFactor)
        {
            return (int)Math.Round(systemScale * scaleFactor * 100, MidpointRounding.AwayFromZero);
        }
    }
}
