/*
 * Registers one ClientHostController in a SimpleInjector container and maps two of its interfaces
 * onto that instance.
 */
using SimpleInjector;
using Jalsalix.Container.Inj;

namespace Jalsalix.Container
{
    public static class Bootstrapper
    {
        public static void RegisterServices(SimpleInjector.Container container)
        {
            //singleton instances shared across the application
            container.RegisterSingleton<ClientHostController>();
            // These delegates resolve the concrete singleton, so both interfaces share one
            // instance and its pending-operation state.
            container.RegisterSingleton<IClientHostOperations>(() => container.GetInstance<ClientHostController>());
            container.RegisterSingleton<IClientScriptExecutor>(() => container.GetInstance<ClientHostController>());
        }
    }
}
