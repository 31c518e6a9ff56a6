using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// The ribbon state shared by all windows, exposed to page script as Triad.GlobalRibbonWorker.
    /// Nothing in the code calls a member of it.
    /// </summary>
    [ComVisible(true)]
    public class GlobalRibbonWorker
    {
    }
}
