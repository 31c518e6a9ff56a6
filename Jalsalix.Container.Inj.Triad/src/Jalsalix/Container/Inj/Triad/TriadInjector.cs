/*
 * Wraps a parent IInjector and forwards nearly every property, event and call to it, adding one
 * lookup of its own. The constructor passes the parent and children to the base class, then adds a
 * child for GetLoadedAssembly bound to this instance. GetLoadedAssembly looks up an object by key
 * under the current window's product id. If that misses, it retries with a short name for a fixed
 * set of legacy keys. Resolve hands back this injector itself, and Dispose disposes the parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Interop;
using Jalsalix.NuGetClient;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", 
        "SA1602:EnumerationItemsMustBeDocumented", Justification = "Reviewed. Triad Interface does not need documentation.")]
    [ComVisible(true)]
    public class TriadInjector : InjectoidBase, IInjector, IDisposable
    {
        /// <summary>
        /// Target of every forwarding member, set once in the constructor from the same injector
        /// given to the base class.
        /// </summary>
        private IInjector parent;

        public object DocumentShim
        {
            get
            {
                return parent.DocumentShim;
            }

            // Assigned values are not stored, so reads always come from the parent.
            private set
            {
            }
        }

        public object ParalegalProcessor
        {
            get
            {
                return parent.ParalegalProcessor;
            }

            private set
            {
            }
        }

        public ITriadConfig JalsalixConfig
        {
            get
            {
                return parent.JalsalixConfig;
            }

            private set
            {
            }
        }

        public Feature Feature
        {
            get
            {
                return parent.Feature;
            }
        }
                
        public object JalsalixBrowser
        {
            get
            {
                return parent.JalsalixBrowser;
            }

            // Writes go straight to the parent, so setting the value here changes it for every
            // other holder of that parent.
            set
            {
                parent.JalsalixBrowser = value;
            }
        }

        public string Identifier
        {
            get
            {
                return parent.Identifier;
            }

            set
            {
                parent.Identifier = value;
            }
        }

        public TriadInjector(IInjector parentInjector, params IInjectoid[] children) : base(string.Empty, parentInjector, children)
        {
            // Set before AddChild so that the forwarding members can reach the parent from the
            // first call.
            this.parent = parentInjector;

            // Overriding the parent IInjector method because we need to resolve the ProductId in this logic
            AddChild(new InjectoidMethod("GetLoadedAssembly", this));
        }

        /// <summary>
        /// Handlers are attached to the parent's event itself, so the parent raises them, and
        /// removing one needs the same delegate instance.
        /// </summary>
        public event EventCloseModalForm CloseModalForm
        {
            add
            {
                parent.CloseModalForm += value;
            }

            remove
            {
                parent.CloseModalForm -= value;
            }
        }

        public void CloseModal()
        {
            parent.CloseModal();
        }

        public void CloseSpinner()
        {
            parent.CloseSpinner();
        }

        public bool ExecuteJavascriptCallback(string callbackMethod, string successCallback, string failureCallback, string[] args)
        {
            return parent.ExecuteJavascriptCallback(callbackMethod, successCallback, failureCallback, args);
        }

        /// <summary>
        /// The parent is not cleared afterwards, so each call forwards to parent.Dispose again.
        /// </summary>
        public void Dispose()
        {
            if (parent != null)
            {
                parent.Dispose();
            }
        }

        /// <summary>
        /// Assembly Object resolver
        /// </summary>
        /// <param name="key">Assembly name to resolve</param>
        /// <returns>CSharp object</returns>
        public object GetLoadedAssembly(string key)
        {
            var resolver = JalsalixLocator.Get<IObjectLibrary>();
            // The product id comes from the ribbon worker of the current window's locator, so the
            // same key can resolve differently per window.
            var productId = JalsalixLocator.Get<CurrentWindowLocator>().Invoke().Get<WindowRibbonWorker>().CurrentProductId;

            // First attempt uses the key exactly as given.
            var loadedObject = resolver.GetObject(key, productId);
            if (loadedObject != null)
            {
                return loadedObject;
            }

            // Maps fully qualified legacy names to the short keys the library is tried with on a
            // miss; it is rebuilt on every call that reaches this point.
            Dictionary<string, string> legacyAssemblies = new Dictionary<string, string>
            {
                { "Drafting.AnalyzerEngine.AnalyzerEngine", "AnalyzerEngine" },
                { "Drafting.ServiceIntegration.ServiceIntegrationClient", "ServiceIntegrationClient" },
                { "Drafting.ServiceIntegration.OnePassServiceIntegration", "OnePassServiceIntegration" },
                { "Drafting.Utility.WinUtil", "WinUtil" },
                { "Drafting.Utility.Util", "Util" },
                { "Drafting.Utility.DataProtector", "DataProtector" }
            };

            // For example, "Drafting.Utility.Util" misses on the first lookup, matches here and is
            // retried as "Util" under the same product id.
            if (legacyAssemblies.TryGetValue(key, out var legacyKeyName))
            {
                return resolver.GetObject(legacyKeyName, productId);
            }

            // Null when the key is not in the map, or when its short name also fails to resolve.
            return null;
        }

        /// <inheritdoc />
        public override object Resolve(BindingFlags invokeAttr, Binder binder, object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
        {
            // Ignores every argument and returns this instance as the resolved object.
            return this;
        }
    }
}
