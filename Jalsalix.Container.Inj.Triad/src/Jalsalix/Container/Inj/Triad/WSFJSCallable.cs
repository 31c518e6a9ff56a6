/*
 * Bridges calls in both directions between .NET and script: WSFJSCallable invokes a script
 * function by reflection, and JSCallback lets script invoke a .NET delegate through DoCallback.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalsalix.Container.Inj.Triad
{
    [ComVisible(true)]
    public class WSFJSCallable
    {
        public string CallbackId { get; set; }

        public string DocId { get; set; }

        public object JsMethod { get; set; }

        public int CallbackType { get; set; }

        public object Object { get; set; }

        public WSFJSCallable()
        {
        }

        public WSFJSCallable(object jso)
        {
            JsMethod = jso;
        }

        public WSFJSCallable(object obj, object method)
        {
            Object = obj;
            JsMethod = method;
        }

        public void Call(params object[] p)
        {
            InvokeMethod("call", p);
        }

        /// <summary>
        /// Calls methodName on JsMethod with Object put first in the argument list, so Call(a, b)
        /// becomes call(Object, a, b) and Object is bound as the function's this. JsMethod must be
        /// set, because GetType runs before the try; any failure inside the invocation is swallowed
        /// and gives null.
        /// </summary>
        public object InvokeMethod(string methodName, params object[] p)
        {
            Type t = JsMethod.GetType();
            object[] parameters = new object[p.Length + 1];
            parameters[0] = Object;
            p.CopyTo(parameters, 1);

            try
            {
                return t.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, JsMethod, parameters);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }

    [ComVisible(true)]
    public class JSCallback
    {
        public delegate void Callback();
        Callback _cb;

        public JSCallback(Callback cb)
        {
            _cb = cb;
        }

        /// <summary>
        /// Throws if the wrapper was built with a null delegate.
        /// </summary>
        public void DoCallback()
        {
            _cb();
        }
    }
}
