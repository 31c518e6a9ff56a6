using Microsoft.Office.Interop.Word;

namespace Jalsalix.Container.Inj.Triad.XDomain
{
    /// <summary>
    /// Returns the word processor window that is active now; window singletons requested without a
    /// window are kept for this one.
    /// </summary>
    public delegate Window ActiveWindow();
}
