/*
 * Wraps a script object from a COM host together with a receiver object and invokes it by late
 * binding. InvokeMethod calls a named member on JsMethod through reflection, passing Object ahead
 * of the caller's arguments. Call uses InvokeMethod with the member name "call". The class is
 * COM-visible, so the host can reach it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Jalsalix.Utility;

namespace Jalsalix.DocumentShim
{
    [ComVisible(true)]
    public class JSCallable
    {
        public string CallbackId { get; set; }
        public string DocId { get; set; }
        public object JsMethod { get; set; }
        public int CallbackType { get; set; }
        public object Object { get; set; }

        public JSCallable() { }

        public JSCallable(object jso)
        {
            JsMethod = jso;
        }
        public JSCallable(object obj, object method)
        {
            Object = obj;
            JsMethod = method;
        }

        public void Call(params object[] p)
        {
            InvokeMethod("call", p);
        }

        /// <summary>
        /// Type.InvokeMember looks up the member by name on JsMethod's runtime type. With "call",
        /// JavaScript treats the first argument as the this value, so Object becomes the receiver.
        /// Any exception from the invoke is logged, and the method then returns null.
        /// </summary>
        public object InvokeMethod(string methodName, params object[] p)
        {
            var objType = JsMethod.GetType();
            var param = new object[1 + p.Length];
            param[0] = Object;
            p.CopyTo(param, 1);
            try
            {
                return objType.InvokeMember(methodName,
                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                    null, JsMethod, param);
            }
            catch (Exception e)
            {
                LoggerFactory.GetLogger().LogError(e.Message, e);
            }
            return null;
        }
    }
}
