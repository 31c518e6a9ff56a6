// Stand-in for the VSTO runtime's Word factory (Microsoft.Office.Tools.Word.ApplicationFactory): the host
// creates one and hands it to the add-in's constructor; it makes the add-in's task pane collection.
using System;

namespace Microsoft.Office.Tools.Word
{
    public sealed class ApplicationFactory : Factory
    {
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie,
            string identifier, object containerComponent) => new CustomTaskPaneCollection();
    }
}
