/*
 * Exposes to COM the host objects handed in at construction: the document shim, processor, host
 * operations, dockable, feature and optional assembly map. It also offers spinner helpers and a
 * way to call back into JavaScript. Script registers a callback object, and
 * ExecuteJavascriptCallback then passes the arguments to it as one JSON array string. If the
 * callback throws, it is dropped, so later calls return false until a new one is registered. The
 * spinner helper is built from the application handle and closed on dispose.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Jalsalix.Utility;
using Jalsalix.Utility.Spinner;


namespace Jalsalix.Container.Inj
{

    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind to the public members
    /// either by name or through the vtable.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Injector : IInjector, IDisposable
    {

        public event EventCloseModalForm CloseModalForm;
        private object documentShim;
        private object paralegalProcessor;
        /// <summary>
        /// Stays null when no map, or an empty map, is passed in.
        /// </summary>
        private Dictionary<string, object> loadedAssemblies;
        private readonly SpinnerHelper spinnerHelper;
        private object wordPerfectApplication;
        /// <summary>
        /// Held as dynamic so that invoking it is resolved at run time against whatever object
        /// script supplied.
        /// </summary>
        private dynamic javascriptCallback;
        private IClientHostOperations hostController;
        private IntPtr appHandle;
        public string Identifier { get; set; }


        public object JalsalixBrowser { get; set; }

        public Injector(object documentShim, object paralegalProcessor, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, IClientHostOperations hostController, IntPtr appHandle, Feature feature = null, object WordPerfectApplication = null, Dictionary<string, object> assemblyList = null, string identifier = null)
        {
            this.documentShim = documentShim;
            this.paralegalProcessor = paralegalProcessor;
            Dockable = dockable;
            DocOpenEventSetter = docOpenEventSetter;
            Feature = feature;
            Identifier = identifier;

            if (WordPerfectApplication != null)
            {
                this.wordPerfectApplication = WordPerfectApplication;
            }

            if (assemblyList != null && assemblyList.Count > 0)
            {
                this.loadedAssemblies = assemblyList;
            }

            this.hostController = hostController;
            this.appHandle = appHandle;
            spinnerHelper = new SpinnerHelper(this.appHandle); 
        }

        [Obsolete]
        [ComVisible(true)]
        public string UpdateProductButtons(string productButtons)
        {
            // Always returns an empty string and ignores its input.
            return string.Empty;            
        }

        public void RegisterJavascriptCallback(object callbackFunction)
        {
            javascriptCallback = callbackFunction;
        }

        [ComVisible(false)]
        public bool ExecuteJavascriptCallback(string callbackMethod, string successCallback, string failureCallback, string[] args)
        {
            bool result = false;

            if (javascriptCallback != null)
            {
                try
                {
                    // args is serialized to one JSON array string, e.g. ["a","b"], while the other
                    // three strings pass through unchanged.
                    javascriptCallback(callbackMethod, successCallback, failureCallback, JsonConvert.SerializeObject(args));
                    result = true;
                }
                catch (Exception ex)
                {
                    // Reset js callback if the callback failed TAX-2076
                    javascriptCallback = null;
                    // The exception still reaches the caller after the callback has been cleared.
                    throw ex;
                }
            }

            // False means no callback is registered, whereas a failing callback throws rather than
            // returning false.
            return result;
        }

        public void DisplaySpinner(string spinnerOrientation, string labelText = "")
        {
            spinnerHelper.DisplaySpinner(spinnerOrientation, labelText);
        }

        public void CloseSpinner()
        {
            spinnerHelper.CloseSpinner();
        }

        public object DocumentShim
        {
            get
            {
                return documentShim;
            }
        }

        public object ParalegalProcessor
        {
            get
            {
                return paralegalProcessor;
            }
        }

        public object HostController
        {
            get
            {
                return hostController;
            }
        }

        public Dictionary<string, object> LoadedAssemblies
        {
            get
            {
                return loadedAssemblies;
            }
        }

        public object GetLoadedAssembly(string key)
        {
            try
            {
                // A missing key, a null key, or a null map when none was supplied all land in the
                // catch and give null.
                return loadedAssemblies[key];
            }
            catch (Exception)
            {

                return null;
            }
        }

        public ITriadConfig JalsalixConfig
        {
            get
            {
                // Resolved from the service locator on every read rather than cached.
                return Minerex.Utility.JalsalixLocator.Get<ITriadConfig>();
            }
        }

        public Feature Feature { get; private set; }

        public IDockable Dockable { get; private set; }

        public IDocOpenEventSetter DocOpenEventSetter { get; private set; }

        #region IInvokeJS
        public void CloseModal()
        {
            CloseModalForm();
        }
        #endregion

        public void Dispose()
        {
            // Disposal only closes the spinner, and the other held objects are not released here.
            spinnerHelper.CloseSpinner();
        }
    }
}
