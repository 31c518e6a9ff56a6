/*
 * Describes a child injectoid as a read-only, non-indexed property of type object that has a name
 * and nothing else: no accessor methods, no declaring type and no attributes.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    /// <summary>
    /// Names a child injectoid as a property, so script hosts listing properties see it; its value
    /// is reached through InvokeMember, not through this info.
    /// </summary>
    internal class InjectoidPropertyInfo : PropertyInfo
    {
        private readonly string name;

        /// <summary>
        /// The name is stored as given, with no check; Name returns it unchanged.
        /// </summary>
        internal InjectoidPropertyInfo(string propertyName)
        {
            this.name = propertyName;
        }

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// No special attributes: no special name and no default value.
        /// </summary>
        public override PropertyAttributes Attributes
        {
            get
            {
                return PropertyAttributes.None;
            }
        }

        /// <summary>
        /// CanRead true with CanWrite false presents the property as read-only to a host that lists
        /// it, yet no get method backs it: GetGetMethod returns null and GetAccessors an empty
        /// array.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override System.Type PropertyType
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

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            return new MethodInfo[0];
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            return null;
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            return null;
        }

        /// <summary>
        /// An empty parameter array marks the property as non-indexed, so a host does not expect
        /// arguments to read it.
        /// </summary>
        public override ParameterInfo[] GetIndexParameters()
        {
            return new ParameterInfo[0];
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
        /// Both value accessors always throw NotSupportedException, whatever object, index or
        /// culture is passed, so nothing can read or write the value through this descriptor.
        /// </summary>
        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
