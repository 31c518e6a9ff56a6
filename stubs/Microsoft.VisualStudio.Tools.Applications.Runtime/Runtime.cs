// Stand-in for the VSTO runtime (Microsoft.VisualStudio.Tools.Applications.Runtime): the attribute that marks
// an add-in's entry class and the interface through which the host starts and stops it.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the class the host creates to load the add-in (VSTO's ThisAddIn).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// The calls a host makes on an add-in's entry object, in this order: Initialize, FinishInitialization
    /// (the add-in's Startup event follows), and OnShutdown when it unloads (Shutdown event).
    /// </summary>
    public interface IEntryPoint
    {
        /// <summary>hostContext gives the host's objects (GetService(typeof(Word.Application)) gives the application).</summary>
        void Initialize(IServiceProvider hostContext);
        void FinishInitialization();
        void OnShutdown();
    }
}
