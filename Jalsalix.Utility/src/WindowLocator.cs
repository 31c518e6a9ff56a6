using SimpleInjector;
using System;

namespace Jalsalix.Utility
{
    public class WindowLocator
    {
        /// <summary>
        /// Starts as an empty container, so Get only resolves types after RegisterContainer
        /// supplies a populated one.
        /// </summary>
        private Container container = new Container();
        
        public T Get<T>() where T : class
        {
            return container.GetInstance<T>();
        }

        /// <summary>
        /// Set the DI container for this class.
        /// </summary>
        public void RegisterContainer(Container container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container"); // This should never happen!
            }
            this.container = container;
        }
    }
}
