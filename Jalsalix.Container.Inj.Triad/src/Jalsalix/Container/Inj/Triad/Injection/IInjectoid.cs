/*
 * COM-visible wrapper around a single member of an object. Through IReflect, late-bound callers
 * can reach the wrapper. Resolve takes the same arguments as IReflect.InvokeMember, so it can
 * serve an invoke on the wrapped member.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
  [ComVisible(true)]
  public interface IInjectoid : IReflect
  {
    string Name { get; }
    MemberType MemberType { get; }
    object WrappedObject { get; }
    string CallableName { get; }
    object Resolve(BindingFlags invokeAttr, Binder binder, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters);
  }
}
