// Stand-in for the "Microsoft Internet Controls" type library interop (Interop.SHDocVw): the
// browser automation interface and command ids that the WinForms WebBrowser's ActiveX instance
// answers on Windows. Only the members the code calls are declared.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    public enum OLECMDID
    {
        OLECMDID_OPTICAL_ZOOM = 63
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DONTPROMPTUSER = 2
    }

    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(0x1f6)]
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaIn, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaOut);
    }

    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [CoClass(typeof(InternetExplorerClass))]
    public interface InternetExplorer : IWebBrowser2
    {
    }

    [ComImport]
    [Guid("0002DF01-0000-0000-C000-000000000046")]
    [ClassInterface(ClassInterfaceType.None)]
    public class InternetExplorerClass
    {
    }
}
