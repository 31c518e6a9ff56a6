// Stand-in for the VSTO runtime's add-in base (Microsoft.Office.Tools.AddInBase in Microsoft.Office.Tools.Common):
// the host starts and stops the add-in through IEntryPoint, as the VSTO runtime does, and the add-in raises
// Startup and Shutdown.
using System;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    /// <summary>The runtime's object factory handed to an add-in's constructor.</summary>
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie,
            string identifier, object containerComponent);
    }

    /// <summary>What the host asks a loaded add-in for.</summary>
    public interface IAddInExtension
    {
        /// <summary>Gives the add-in's ribbon (IRibbonExtensibility) when asked for that interface's Guid, else null.</summary>
        object RequestService(Guid serviceGuid);
    }

    public abstract class AddInBase : IEntryPoint, IAddInExtension
    {
        private IServiceProvider hostContext;

        /// <summary>The form of VSTO's generated constructor: ThisAddIn(factory, serviceProvider) : base(factory, serviceProvider, "AddIn", "ThisAddIn").</summary>
        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            hostContext = serviceProvider;
            CustomTaskPanes = factory?.CreateCustomTaskPaneCollection(serviceProvider, null, "CustomTaskPanes", "CustomTaskPanes", this) ?? new CustomTaskPaneCollection();
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The add-in's task panes.</summary>
        public CustomTaskPaneCollection CustomTaskPanes { get; protected set; }

        /// <summary>The host's object of the given type (the Word application for typeof(Application)).</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)hostContext?.GetService(type);

        /// <summary>Called by the host first; VSTO's generated code takes the host items here.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>Called by the host once initialized; raises Startup.</summary>
        protected virtual void FinishInitialization() => OnStartup();

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        /// <summary>Called by the host when it unloads the add-in; raises Shutdown and removes the task panes.</summary>
        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
            CustomTaskPanes?.Dispose();
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected virtual object RequestService(Guid serviceGuid) => serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            this.hostContext = hostContext ?? this.hostContext;
            Initialize();
        }

        void IEntryPoint.FinishInitialization() => FinishInitialization();
        void IEntryPoint.OnShutdown() => OnShutdown();
        object IAddInExtension.RequestService(Guid serviceGuid) => RequestService(serviceGuid);
    }
}
