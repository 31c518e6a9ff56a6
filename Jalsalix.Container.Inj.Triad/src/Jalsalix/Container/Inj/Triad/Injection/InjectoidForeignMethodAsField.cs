/*
 * A field-type injectoid whose value comes from a supplied CallableMethod: each resolution ignores
 * its arguments, calls the delegate and returns its result, or null when no delegate was given.
 * Its callable name is its own name, and the wrapped object's members stay reachable through the
 * base class.
 */
using System.Globalization;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    public class InjectoidForeignMethodAsField : InjectoidBase
    {
        private CallableMethod Method;

        public InjectoidForeignMethodAsField(
          string name,
          object wrapped,
          CallableMethod callableMethod,
          params IInjectoid[] children)
          : base(name, wrapped, children)
        {
            this.MemberType = MemberType.Field;
            this.CallableName = name;
            this.Method = callableMethod;
        }

        public override object Resolve(
          BindingFlags invokeAttr,
          Binder binder,
          object[] args,
          ParameterModifier[] modifiers,
          CultureInfo culture,
          string[] namedParameters)
        {
            if (this.Method != null)
                return this.Method.Invoke();
            return null;
        }
    }
}
