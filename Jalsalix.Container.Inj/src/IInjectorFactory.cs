using System;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj
{
    /// <summary>
    /// Builds the injector handed to a browser: for a word processor window (IE or WebView2 host),
    /// or for a browser dialog that only carries a document shim.
    /// </summary>
    public interface IInjectorFactory
    {
        IInjector Create(object application, object window, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, IntPtr handle, WindowLocator windowLocator, string identifier = null);

        IInjector Create(object docShim, IClientHostOperations host);

        IInjector CreateWebView(object application, object window, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, IntPtr handle, WindowLocator windowLocator, string identifier = null);
    }
}
