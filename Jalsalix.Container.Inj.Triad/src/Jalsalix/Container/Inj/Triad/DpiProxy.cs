/*
 * Wraps a form so that host code and page script reach it through IReflect: every member query is
 * answered from the form's runtime type, and the two calls that act on the form, ShowDialog and
 * InvokeMember, go through RunOnFormThread so they run on the thread that owns the form's handle.
 * WrappedObject and IsDisposed read the form directly on the caller's thread.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Hands out a form that runs on the thread of its DPI context: every call, from the host or
    /// from page script through IReflect, is run on that form's thread.
    /// </summary>
    [ComVisible(true)]
    public class DpiProxy : IReflect
    {
        /// <summary>
        /// The only state: every member below reads or calls this one form, so one proxy serves
        /// exactly one form.
        /// </summary>
        private readonly Form form;

        public DpiProxy(Form form)
        {
            this.form = form;
        }

        public Form WrappedObject
        {
            get
            {
                return form;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return form.IsDisposed;
            }
        }

        public DialogResult ShowDialog()
        {
            return RunOnFormThread(() => form.ShowDialog());
        }

        /// <summary>
        /// From another thread, Control.Invoke blocks until func has run on the form's thread and
        /// returns its boxed result, which is cast back to T; an exception thrown by func reaches
        /// the caller. On the owning thread, or before the form has a handle, func runs directly.
        /// </summary>
        private T RunOnFormThread<T>(Func<T> func)
        {
            if (form.InvokeRequired)
            {
                return (T)form.Invoke(func);
            }

            return func();
        }

        /// <summary>
        /// Reports the form's concrete type, so a script host treats the proxy as that form type.
        /// </summary>
        public Type UnderlyingSystemType
        {
            get
            {
                return form.GetType();
            }
        }

        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            return form.GetType().GetField(name, bindingAttr);
        }

        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            return form.GetType().GetFields(bindingAttr);
        }

        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            return form.GetType().GetMember(name, bindingAttr);
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return form.GetType().GetMembers(bindingAttr);
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
        {
            return form.GetType().GetMethod(name, bindingAttr);
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return form.GetType().GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            return form.GetType().GetMethods(bindingAttr);
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return form.GetType().GetProperties(bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            return form.GetType().GetProperty(name, bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return form.GetType().GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        /// <summary>
        /// The target argument is ignored and the call always goes to the wrapped form; for
        /// example, script calling Show on the proxy runs form.Show on the form's thread.
        /// </summary>
        public object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            return RunOnFormThread(() => form.GetType().InvokeMember(name, invokeAttr, binder, form, args, modifiers, culture, namedParameters));
        }
    }
}
