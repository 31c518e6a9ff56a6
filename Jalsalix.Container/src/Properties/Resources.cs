namespace Jalsalix.Container.Properties
{
    /// <summary>
    /// The container's strings (in place of the designer class over a Resources.resx).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Title of the add-in's task panes (JalsalixMicrosoftAddin.AddinTitle).
        /// </summary>
        internal static string ContainerTitle
        {
            get { return "Jalsalix"; }
        }
    }
}
