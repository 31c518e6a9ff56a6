/*
 * Developer key chords plus a routing URL rewrite. Each chord method acts only if the chord is
 * held at the moment of the call, since it polls WPF Keyboard state rather than handling a key
 * event. The two configure methods flip a flag on the ITriadConfig resolved from JalsalixLocator,
 * so the container must already be registered, and they tell the user a restart is needed.
 * BuildRoutingNavigationUrl ignores the keyboard and tags routing URLs with a desktop redirect.
 */
using System;
using System.Windows.Input;
using Minerex.Utility;

namespace Jalsalix.Utility
{
    public class CommonUtil : ICommonUtil
    {
        /// <summary>
        /// Shows the requested routing URL.
        /// </summary>
        public Uri ShowRequestedRoutingUrl(string routeUri)
        {
            // Shift-Alt-R
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.R))
            {
                // Throws UriFormatException if routeUri is not an absolute URI. When the chord is
                // not held the method returns null, so callers must check.
                return new Uri(routeUri);
            }

            return null;
        }

        /// <summary>
        /// Configures the environment setter.
        /// </summary>
        public void ConfigureEnvironmentSetter()
        {
            // Shift-Alt-E
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.E))
            {
                var config = JalsalixLocator.Get<ITriadConfig>();
                // Toggles rather than sets, so using the chord twice restores the original value.
                config.ShowEnvironmentSetter = !config.ShowEnvironmentSetter;
                System.Windows.Forms.MessageBox.Show("Environment Setter configuration changed.  You will need to restart the word processor for setting to take effect.");
            }
        }

        public void ConfigureBackgroundSetter()
        {
            // Ctrl-Alt-B
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.B))
            {
                var config = JalsalixLocator.Get<ITriadConfig>();
                config.ShowBackgroundSetter = !config.ShowBackgroundSetter;
                System.Windows.Forms.MessageBox.Show("Background Setter configuration changed.  You will need to restart the word processor for setting to take effect.");
            }
        }

        /// <summary>
        /// Builds the routing navigation URL.
        /// </summary>
        /// <param name="routeUrl">The route URL.</param>
        /// <param name="newUrl">The new URL.</param>
        public bool BuildRoutingNavigationUrl(Uri routeUrl, out Uri newUrl)
        {
            // The path test ignores case but the redirectTo test does not. A URL that already
            // carries redirectTo is returned unchanged, so the parameter is never appended twice.
            if (routeUrl.AbsoluteUri.ToLower().Contains("/routing/") &&
                !routeUrl.AbsoluteUri.Contains("redirectTo"))
            {
                UriBuilder scb = new UriBuilder(routeUrl);

                if (scb.Query != null && scb.Query.Length > 1)
                {
                    // UriBuilder.Query includes the leading '?', which is stripped before
                    // appending; for example '?a=1' becomes 'a=1&redirectTo=desktop'. Length > 1
                    // treats a bare '?' as no query.
                    scb.Query = scb.Query.Substring(1) + "&redirectTo=desktop";
                }
                else
                {
                    scb.Query = "redirectTo=desktop";
                }

                newUrl = scb.Uri;

                return true;
            }
            else
            {
                // newUrl is assigned on both branches; false tells the caller that no rewrite
                // happened.
                newUrl = routeUrl;

                return false;
            }
        }
    }
}
