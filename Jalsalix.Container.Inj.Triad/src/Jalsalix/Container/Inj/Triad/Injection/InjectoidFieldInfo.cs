/*
 * A field descriptor that carries only a name, built for a child injectoid so that listings of
 * fields can include it; every other answer is fixed: public, typed object, with no declaring type
 * and no attributes.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    /// <summary>
    /// Names a child injectoid as a field, so script hosts listing fields see it; its value is
    /// reached through InvokeMember, not through this info.
    /// </summary>
    internal class InjectoidFieldInfo : FieldInfo
    {
        private readonly string name;

        /// <summary>
        /// The name is stored as given, unchecked; a null name makes Name null.
        /// </summary>
        internal InjectoidFieldInfo(string fieldName)
        {
            this.name = fieldName;
        }

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Public access makes IsPublic true, so lookups filtering with BindingFlags.Public can
        /// keep this field.
        /// </summary>
        public override FieldAttributes Attributes
        {
            get
            {
                return FieldAttributes.Public;
            }
        }

        /// <summary>
        /// No runtime field backs this descriptor, so there is no handle to give.
        /// </summary>
        public override RuntimeFieldHandle FieldHandle
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override System.Type FieldType
        {
            get
            {
                return typeof(object);
            }
        }

        public override System.Type DeclaringType
        {
            get
            {
                return null;
            }
        }

        public override System.Type ReflectedType
        {
            get
            {
                return null;
            }
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return new object[0];
        }

        public override object[] GetCustomAttributes(System.Type attributeType, bool inherit)
        {
            return new object[0];
        }

        public override bool IsDefined(System.Type attributeType, bool inherit)
        {
            return false;
        }

        /// <summary>
        /// Reading or writing through this descriptor always throws NotSupportedException, so
        /// callers must not use GetValue or SetValue on it.
        /// </summary>
        public override object GetValue(object obj)
        {
            throw new NotSupportedException();
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
