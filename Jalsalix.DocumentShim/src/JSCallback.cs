/*
 * COM-visible wrapper that lets script code run a parameterless .NET delegate, given at
 * construction, through DoCallback.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace Jalsalix.DocumentShim
{
    [ComVisible(true)]
    public class JSCallback
    {

        public delegate void Callback();
        private Callback cb;

        public JSCallback(Callback callback)
        {
            cb = callback;
        }

        // method invoked from JS script
        public void DoCallback()
        {
            cb();
        }

    }
}
