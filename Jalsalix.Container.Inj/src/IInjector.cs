using System;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj
{
    /// <summary>
    /// Raised when page script asks the hosting form to close.
    /// </summary>
    public delegate void EventCloseModalForm();

    /// <summary>
    /// The object page script reaches as its host: the product objects, the configuration and the
    /// calls back into the host window.
    /// </summary>
    public interface IInjector : IDisposable
    {
        event EventCloseModalForm CloseModalForm;

        object DocumentShim { get; }

        object ParalegalProcessor { get; }

        ITriadConfig JalsalixConfig { get; }

        Feature Feature { get; }

        object JalsalixBrowser { get; set; }

        string Identifier { get; set; }

        void CloseModal();

        void CloseSpinner();

        bool ExecuteJavascriptCallback(string callbackMethod, string successCallback, string failureCallback, string[] args);
    }
}
