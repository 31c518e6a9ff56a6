using Microsoft.Office.Interop.Word;

namespace Jalsalix.DocumentShim.Word
{
    /// <summary>
    /// Word enum values boxed once, for the Word calls that take them as objects passed by
    /// reference.
    /// </summary>
    internal static class WordEnumObjects
    {
        public static object CollapseToEnd = WdCollapseDirection.wdCollapseEnd;
    }
}
