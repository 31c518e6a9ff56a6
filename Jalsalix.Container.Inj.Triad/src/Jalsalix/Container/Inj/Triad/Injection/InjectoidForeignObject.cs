/*
 * A field-type injectoid that, when resolved by name from its parent, returns the wrapped object
 * itself rather than this wrapper, so callers then work on the raw object.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    [ComVisible(true)]
    public class InjectoidForeignObject : InjectoidBase
    {
        public InjectoidForeignObject(string name, object wrapped = null, params IInjectoid[] children)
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
            return this.WrappedObject;
        }
    }
}
