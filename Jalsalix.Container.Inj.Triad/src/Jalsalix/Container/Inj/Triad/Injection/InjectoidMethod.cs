/*
 * A method-type injectoid without children. Resolving it finds the method named by its callable
 * name among its own listed methods and invokes it on the wrapped object with the caller's
 * arguments. The callable name defaults to the injectoid's name, so a wrapped method can appear
 * under another name.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    [ComVisible(true)]
    public class InjectoidMethod : InjectoidBase
    {
        public InjectoidMethod(string name, object wrapped, string callableName = null)
          : base(name, wrapped)
        {
            this.MemberType = MemberType.Method;
            this.CallableName = callableName ?? name;
        }

        public override object Resolve(
          BindingFlags invokeAttr,
          Binder binder,
          object[] args,
          ParameterModifier[] modifiers,
          CultureInfo culture,
          string[] namedParameters)
        {
            // Unlike InvokeMember, no default arguments are filled in here, and a missing method
            // yields null.
            MethodInfo method = this.GetMethod(this.CallableName, BindingFlags.Instance | BindingFlags.Public);
            if (method != null)
                return method.Invoke(this.WrappedObject, invokeAttr, binder, args, culture);
            return null;
        }
    }
}
