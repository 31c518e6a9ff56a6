using System;
using SimpleInjector;

namespace Minerex.Utility
{
    /// <summary>
    /// Static service locator over a single SimpleInjector container; RegisterContainer must run
    /// before Get or ServiceProvider is used, since the field starts as null.
    /// </summary>
    public static class JalsalixLocator
    {
        private static Container container;

        /// <summary>
        /// Gets an instance of a registered implementation by type. 
        /// </summary>
        public static T Get<T>() where T : class
        {
            return container.GetInstance<T>();
        }

        /// <summary>
        /// Gets the registered service provider.
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get { return container; }
        }

        /// <summary>
        /// Registers the simple injector container.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void RegisterContainer(Container container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // A later call replaces the container for every caller; instances already resolved
            // from the old one are kept.
            JalsalixLocator.container = container;
        }
    }
}
