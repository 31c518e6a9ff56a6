using System.Windows.Forms;

namespace Jalsalix.Utility.Dpi
{
    /// <summary>
    /// Creates forms in the best DPI awareness context (implemented by DpiFormLauncher).
    /// </summary>
    public interface IDpiFormLauncher
    {
        Form RunInBestContext(System.Func<Form> formCreateFunc, bool isModal = false);
    }
}
