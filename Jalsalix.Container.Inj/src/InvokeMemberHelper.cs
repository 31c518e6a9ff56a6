using System.Reflection;

namespace Jalsalix.Container.Inj
{
    /// <summary>
    /// Calls a script function object as the script engine hands it to the host.
    /// </summary>
    public static class InvokeMemberHelper
    {
        /// <summary>
        /// Invokes memberName on disp, or disp itself when memberName is null (its default call,
        /// DISPID 0). Script objects that implement IReflect are called through it; other objects
        /// through late binding.
        /// </summary>
        public static object InvokeDispMethod(object disp, string memberName, params object[] args)
        {
            args = args ?? new object[0];
            if (disp is IReflect reflect)
            {
                return reflect.InvokeMember(memberName ?? string.Empty, BindingFlags.InvokeMethod, null, disp, args, null, null, null);
            }

            return disp.GetType().InvokeMember(memberName ?? "[DISPID=0]", BindingFlags.InvokeMethod, null, disp, args);
        }
    }
}
