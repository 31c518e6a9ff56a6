/*
 * A field-type injectoid that, when resolved by name from its parent, returns itself, so further
 * member access goes through this wrapper's merged children and wrapped members rather than the
 * raw object.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    [ComVisible(true)]
    public class InjectoidObject : InjectoidBase
    {
        public InjectoidObject(string name, object wrapped = null, params IInjectoid[] children)
          : base(name, wrapped, children)
        {
            this.MemberType = MemberType.Field;
        }

        public override object Resolve(
          BindingFlags invokeAttr,
          Binder binder,
          object[] args,
          ParameterModifier[] modifiers,
          CultureInfo culture,
          string[] namedParameters)
        {
            return this;
        }
    }
}
