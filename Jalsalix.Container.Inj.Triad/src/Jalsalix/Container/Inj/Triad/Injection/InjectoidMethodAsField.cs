/*
 * A field-type injectoid whose wrapped object is recomputed on every access: GetWrappedObject
 * calls the stored CallableMethod, so the base class's member listing and InvokeMember act on the
 * method's current result. Resolving it returns the wrapper itself, so a parent's caller keeps
 * working through this IReflect. The callable name defaults to the injectoid's name.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    public class InjectoidMethodAsField : InjectoidBase
    {
        private CallableMethod Method;

        public InjectoidMethodAsField(
          string name,
          object wrapped,
          string callableName = null,
          params IInjectoid[] children)
          : base(name, wrapped, children)
        {
            this.MemberType = MemberType.Field;
            this.CallableName = callableName ?? name;
            // Without a CallableMethod, the field's value is the result of the wrapped object's
            // public parameterless method named by the callable name.
            this.Method = () => wrapped.GetType().GetMethod(this.CallableName, Type.EmptyTypes).Invoke(wrapped, null);
        }

        /// <summary>
        /// Each read of WrappedObject calls the method anew. With the first constructor, that
        /// reflects on the wrapped object and invokes its parameterless method every time.
        /// </summary>
        protected override object GetWrappedObject()
        {
            return this.Method.Invoke();
        }

        public InjectoidMethodAsField(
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

        /// <summary>
        /// Returns this wrapper rather than the method's result, so member access on it reaches the
        /// members of the result current at that moment.
        /// </summary>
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
