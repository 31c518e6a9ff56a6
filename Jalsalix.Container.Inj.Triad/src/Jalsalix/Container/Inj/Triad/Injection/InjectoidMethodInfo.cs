/*
 * A synthetic MethodInfo that publishes a child method under its public name. It forwards
 * parameter lookup and invocation to the public instance method named by the callable name on the
 * captured instance. InjectoidBase.GetMethods builds one for each method-type child, so late-bound
 * listing and calls reach the child's target object. Metadata members return fixed values or null,
 * and MethodHandle and GetMethodImplementationFlags throw NotSupportedException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    internal class InjectoidMethodInfo : MethodInfo
    {
        /// <summary>
        /// The name callers see; internalName selects the real method on the instance.
        /// </summary>
        private readonly string name;
        private readonly string internalName;
        private readonly object obj;
        /// <summary>
        /// Taken from the instance at construction and reported as both the declaring and the
        /// reflected type.
        /// </summary>
        private System.Type type;

        internal InjectoidMethodInfo(string methodName, string callableName, object instance)
        {
            this.name = methodName;
            this.obj = instance;
            this.type = instance.GetType();
            this.internalName = callableName;
        }

        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get
            {
                // Returns null rather than an empty provider, as do GetBaseDefinition and both
                // GetCustomAttributes overloads, so callers must check before use.
                return null;
            }
        }

        public override RuntimeMethodHandle MethodHandle
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override MethodAttributes Attributes
        {
            get
            {
                // Reported as public only, so flag-based checks such as IsStatic or IsVirtual come
                // out false.
                return MethodAttributes.Public;
            }
        }

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        public override System.Type DeclaringType
        {
            get
            {
                return this.type;
            }
        }

        public override System.Type ReflectedType
        {
            get
            {
                return this.type;
            }
        }

        public override MethodInfo GetBaseDefinition()
        {
            return null;
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return null;
        }

        public override object[] GetCustomAttributes(System.Type attributeType, bool inherit)
        {
            return null;
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            throw new NotSupportedException();
        }

        public override ParameterInfo[] GetParameters()
        {
            // A callable name with no public instance method behind it has no parameters; of
            // overloads, the first one counts, as in InjectoidBase.GetMethods.
            return this.type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == this.internalName)?.GetParameters() ?? new ParameterInfo[0];
        }

        /// <summary>
        /// The obj argument is ignored; the call always goes to the instance captured at
        /// construction.
        /// </summary>
        public override object Invoke(
          object obj,
          BindingFlags invokeAttr,
          Binder binder,
          object[] parameters,
          CultureInfo culture)
        {
            // Like InjectoidMethod.Resolve, a callable name with no public instance method gives null,
            // and the first of its overloads is called.
            return this.type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == this.internalName)?.Invoke(this.obj, invokeAttr, binder, parameters, culture);
        }

        public override bool IsDefined(System.Type attributeType, bool inherit)
        {
            return false;
        }
    }
}
