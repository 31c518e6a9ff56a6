using System;
using System.Threading.Tasks;

namespace Jalsalix.Container.Word
{
    /// <summary>
    /// Sign-on and side-bar switching of the container (implemented by ContainerOperations).
    /// </summary>
    public interface IContainerOperations
    {
        Task<object> PerformMainSignOn(TimeSpan timeout, bool showWsfContainerWhenDone);

        void ToggleSideBars(bool showJalsalixSidebar, bool showWsfSidebar);
    }
}
