/*
 * Exposes a named tree of injectoids to late-bound callers through IReflect, merging each node's
 * child injectoids with the reflected public members of its wrapped object. The listing methods
 * put children first and then drop any later entry whose name was already seen, so a child hides a
 * wrapped member of the same name. InvokeMember resolves a name the same way: a matching child
 * answers through its own Resolve, otherwise the wrapped object's single public instance member is
 * read, set or called. Subclasses set MemberType and CallableName after this constructor runs and
 * choose what Resolve returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    [ComVisible(true)]
    public abstract class InjectoidBase : MarshalByRefObject, IInjectoid, IReflect
    {
        /// <summary>
        /// Child injectoids keyed by their Name, one entry per name; adding a child with an
        /// existing name replaces the earlier one.
        /// </summary>
        private Dictionary<string, IInjectoid> children;
        private object _wrappedObject;
        public abstract object Resolve(
          BindingFlags invokeAttr,
          Binder binder,
          object[] args,
          ParameterModifier[] modifiers,
          CultureInfo culture,
          string[] namedParameters);

        public string Name { get; private set; }

        public MemberType MemberType { get; protected set; }

        public string CallableName { get; protected set; }

        public object WrappedObject
        {
            get
            {
                return GetWrappedObject();
            }
            protected set
            {
                this._wrappedObject = value;
            }
        }

        /// <summary>
        /// Subclasses can override this to compute the wrapped object on each read; every listing
        /// and InvokeMember path reads it through the WrappedObject property.
        /// </summary>
        protected virtual object GetWrappedObject()
        {
            return this._wrappedObject;
        }

        protected void AddChild(IInjectoid child)
        {
            this.children[child.Name] = child;
        }

        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so it is not disconnected
        /// while proxies to it are held.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public InjectoidBase(string name, object wrapped = null, params IInjectoid[] childArray)
        {
            this.Name = name;
            this.MemberType = MemberType.Field;
            this.WrappedObject = wrapped;
            // The wrapped object learns of this wrapper here, before any subclass constructor body
            // has set MemberType or CallableName.
            if (wrapped is IInjectoidAware injectoidAware)
                injectoidAware.AddWrappingInjector(this);
            // Null children are skipped, and with duplicate names the last one wins: children
            // named x, y, x leave two entries, with the second x under x.
            this.children = childArray.Aggregate(new Dictionary<string, IInjectoid>(), (collection, item) =>
              {
                  if (item != null)
                      collection[item.Name] = item;
                  return collection;
              });
        }

        /// <summary>
        /// Of the IReflect members, only GetFields, GetMethods, GetProperties, GetMethod(name,
        /// bindingAttr) and InvokeMember return data; the rest throw NotSupportedException.
        /// </summary>
        public Type UnderlyingSystemType
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            throw new NotSupportedException();
        }

        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            // Field-type children are listed by name only and placed before the wrapped type's
            // fields, so Distinct keeps the child when names clash.
            IEnumerable<InjectoidFieldInfo> childFields = this.children.Values.Where(value => value.MemberType == MemberType.Field).Select(item => new InjectoidFieldInfo(item.Name));
            // bindingAttr filters only the wrapped object's own fields; children are listed
            // regardless of it.
            FieldInfo[] array = this.WrappedObject != null ? this.WrappedObject.GetType().GetFields(bindingAttr) : new FieldInfo[0];

            IEnumerable<FieldInfo> concat = childFields.Concat<FieldInfo>(array);
            return concat.Distinct(new FieldInfoEqualityComparer()).ToArray();
        }

        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            throw new NotSupportedException();
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            throw new NotSupportedException();
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            throw new NotSupportedException();
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
        {
            // GetMethods keeps one entry per name, so overloads of a wrapped method reduce to
            // whichever one reflection returned first.
            return this.GetMethods(bindingAttr).Where(mi => mi.Name == name).FirstOrDefault();
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            // Each method-type child becomes an InjectoidMethodInfo holding its public name,
            // callable name and wrapped object, so invoking the listed method reaches the child's
            // target.
            IEnumerable<InjectoidMethodInfo> childMethods = this.children.Values.Where(value => value.MemberType == MemberType.Method).Select(item => new InjectoidMethodInfo(item.Name, item.CallableName, item.WrappedObject));
            MethodInfo[] array = this.WrappedObject != null ? this.WrappedObject.GetType().GetMethods(bindingAttr) : new MethodInfo[0];

            IEnumerable<MethodInfo> concat = childMethods.Concat<MethodInfo>(array);
            return concat.Distinct(new MethodInfoEqualityComparer()).ToArray();
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            IEnumerable<InjectoidPropertyInfo> childProperties = this.children.Values.Where(value => value.MemberType == MemberType.Property).Select(item => new InjectoidPropertyInfo(item.Name));

            PropertyInfo[] array = this.WrappedObject != null ? this.WrappedObject.GetType().GetProperties(bindingAttr) : new PropertyInfo[0];

            IEnumerable<PropertyInfo> concat = childProperties.Concat<PropertyInfo>(array);
            return concat.Distinct(new PropertyInfoEqualityComparer()).ToArray();
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            throw new NotSupportedException();
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            throw new NotSupportedException();
        }

        public virtual object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            // A missing name yields the default pair, whose null key and value make the check
            // below fail; children take priority over the wrapped object's members.
            KeyValuePair<string, IInjectoid> keyValuePair = this.children.FirstOrDefault(item => item.Key == name);
            if (!keyValuePair.Equals(new KeyValuePair<string, IInjectoid>()))
                return keyValuePair.Value.Resolve(invokeAttr, binder, args, modifiers, culture, namedParameters);
            if (this.WrappedObject != null)
            {
                // Only public instance members of the wrapped object's runtime type count here,
                // whatever invokeAttr says.
                MemberInfo[] member = this.WrappedObject.GetType().GetMember(name, BindingFlags.Instance | BindingFlags.Public);
                // A name matching several members, such as an overloaded method, is treated as
                // ambiguous and gives null, as does an unknown name.
                if (member.Length > 1)
                    return null;
                if (member.Length == 0)
                    return null;
                MemberInfo memberInfo = member[0];
                MethodInfo methodInfo;
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    FieldInfo fieldInfo = memberInfo as FieldInfo;
                    if (fieldInfo != null)
                        return fieldInfo.GetValue(this.WrappedObject);
                    return null;
                }
                if (memberInfo.MemberType == MemberTypes.Property)
                {
                    PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                    // Exactly one argument sets the property and returns the assigned value; any
                    // other argument count reads it.
                    if (args.Length == 1)
                    {
                        if (propertyInfo != null)
                        {
                            propertyInfo.SetValue(this.WrappedObject, args[0]);
                            return args[0];
                        }
                    }
                    else
                    {
                        if (propertyInfo == null)
                            return null;
                        return propertyInfo.GetValue(this.WrappedObject);
                    }
                }
                // Any member that is neither a field, a property nor a method gives null here.
                methodInfo = memberInfo as MethodInfo;
                if (methodInfo == null)
                    return null;
                // The target argument is ignored; methods always run on the wrapped object, with
                // omitted trailing arguments filled in.
                return methodInfo.Invoke(this.WrappedObject, invokeAttr, binder, GenerateOptionalParms(methodInfo, args), culture);
            }
            return null;
        }

        /// <summary>
        /// Pads the caller's arguments to the method's parameter count: each missing parameter
        /// takes its declared default, or null when it has none. For M(int a, string s, int b = 5)
        /// called with [1], the result is [1, null, 5]. Surplus arguments pass through unchanged.
        /// </summary>
        private object[] GenerateOptionalParms(MethodInfo mi, object[] parms)
        {
            object[] objArray = parms;
            if (mi.GetParameters().Length != parms.Length)
            {
                objArray = parms.Concat(mi.GetParameters().Skip(parms.Length).Select(a => !a.HasDefaultValue ? null : a.DefaultValue)).ToArray();
            }
            return objArray;
        }
    }
}
