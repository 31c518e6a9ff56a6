/*
 * Holds a name-to-delegate map that callers fill and read, and an event that MakeCallbacks raises
 * with a string argument. Raising it with no subscribers does nothing, and MakeCallbacks never
 * consults the map.
 */
using System.Collections.Generic;

namespace Jalsalix.Container.Inj.Triad
{
    public class ViewerEventClass
    {
        private readonly Dictionary<string, ViewerEventDelegate> _viewerEventNameMap;

        public event ViewerEventDelegate OnViewerEvent;

        public ViewerEventClass()
        {
            _viewerEventNameMap = new Dictionary<string, ViewerEventDelegate>();
        }

        public Dictionary<string, ViewerEventDelegate> GetViewerEventMap => _viewerEventNameMap;

        public void MakeCallbacks(string param)
        {
            if (this.OnViewerEvent != null)
                this.OnViewerEvent(param);
        }
    }
}
