/*
 * Registers the client script operations implementation as one shared instance in the Simple
 * Injector container.
 */
using SimpleInjector;
using Minerex.Utility;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj
{
    public static class Bootstrapper
    {
        public static void RegisterServices(SimpleInjector.Container container)
        {
            container.RegisterSingleton<IClientScriptOperations, ClientScriptOperations>();
        }

    }


}
