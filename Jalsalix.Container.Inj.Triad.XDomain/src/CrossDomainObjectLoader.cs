/*
 * Runs inside the child domain and does the reflection work for the proxy: it resolves an assembly
 * by name, finds a type by full name and invokes a constructor or static member on it. The
 * creation methods wrap CallMethod and turn a null result into an exception.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.XDomain
{
    public class CrossDomainObjectLoader : MarshalByRefObject
    {
        private AppDomain ApplicationDomain { get; set; }

        public CrossDomainObjectLoader(AppDomain appDomain)
        {
            ApplicationDomain = appDomain;
        }

        /// <summary>
        /// Returning null gives the remoting proxy an unlimited lease, so callers in another domain
        /// can keep using it without it expiring.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Creation

        public object CreateObject(string name, string typename, params object[] parameters)
        {
            // An empty member name with CreateInstance makes InvokeMember run the constructor
            // matching the parameters.
            object result = CallMethod(name, typename, "", BindingFlags.CreateInstance, parameters);
            if (result == null)
            {
                throw new Exception("Failed to initialize '" + typename + "'. Assembly name: " + name + ".");
            }
            return result;
        }

        public object CreateObjectViaFactory(string name, string typename, string methodName, params object[] parameters)
        {
            object result = CallMethod(name, typename, methodName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, parameters);
            if (result == null)
            {
                throw new Exception("Failed to initialize '" + typename + "' by '" + methodName + "' method. Assembly name: " + name + ".");
            }
            return result;
        }

        #endregion

        #region Methods invocation

        public object CallMethod(string name, string typename, string methodName, BindingFlags bindingFlags, params object[] parameters)
        {
            var assName = new AssemblyName(name);
            var type = GetAssembly(assName).GetLoadableTypes().Where(ty=>ty.FullName == typename).FirstOrDefault();
            // A type missing from the assembly yields null instead of an exception.
            if (type == null)
            {
                return null;
            }

            // No target object is passed, so only constructors and static members can be invoked.
            return type.InvokeMember(methodName, bindingFlags, null, null, parameters);
        }

        #endregion

        #region Assembly resolving

        protected Assembly GetAssembly(AssemblyName name)
        {
            // Reuses an already loaded assembly whose first name segment matches (Compare of 1 or
            // more), whatever its version, and loads by name only when none matches.
            return ApplicationDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Compare(name) >= 1) ?? 
                ApplicationDomain.Load(name);
        }

        #endregion

        public void SetDomainData(string name, object data)
        {
            ApplicationDomain.SetData(name, data);
        }
    }
}
