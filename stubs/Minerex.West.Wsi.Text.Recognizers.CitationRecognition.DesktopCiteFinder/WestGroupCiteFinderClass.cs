// Stand-in for the West citation recognizer COM server (DesktopCiteFinder): sessions with options, FindCites, and the
// connection point through which it reports each citation to IWestGroupCiteFinderEvent sinks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder
{
    public class WestGroupCiteFinderClass : IConnectionPointContainer
    {
        private readonly EventConnectionPoint events;
        private IWestGroupCiteFinderOptions4 options;
        private PublicationTable table;

        public WestGroupCiteFinderClass()
        {
            events = new EventConnectionPoint(this);
        }

        /// <summary>
        /// Starts a session with the given options (the second argument, custom publications, is not used here).
        /// </summary>
        public void InitSession(IWestGroupCiteFinderOptions4 options, object customPublications)
        {
            InitSession2(options, customPublications, null);
        }

        /// <summary>
        /// Starts a session with the given options and link product. The local jurisdiction files are read here;
        /// a missing file throws.
        /// </summary>
        public void InitSession2(IWestGroupCiteFinderOptions4 options, object customPublications, IWestGroupCiteLinkOptions3 linkOptions)
        {
            table = PublicationTable.Get(linkOptions?.ProductName, options.LocalJurisdictionPubsFile, options.LocalJurisdictionAbbrvFile);
            this.options = options;
        }

        /// <summary>
        /// Ends the session, if one is open.
        /// </summary>
        public void EndSession()
        {
            options = null;
            table = null;
        }

        /// <summary>
        /// Reports every citation of the text that the session's options ask for to the advised sinks, in text
        /// order, before it returns.
        /// </summary>
        public void FindCites(string text)
        {
            if (options == null)
            {
                throw new InvalidOperationException("FindCites needs a session: call InitSession first.");
            }
            foreach (Citation cite in new Recognizer(table, options).Recognize(text))
            {
                events.Raise(cite);
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IWestGroupCiteFinderEvent).GUID)
            {
                throw new ArgumentException("No connection point for " + riid);
            }
            ppCP = events;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        private sealed class EventConnectionPoint : IConnectionPoint
        {
            private readonly IConnectionPointContainer container;
            private readonly Dictionary<int, IWestGroupCiteFinderEvent> sinks = new Dictionary<int, IWestGroupCiteFinderEvent>();
            private int lastCookie;

            public EventConnectionPoint(IConnectionPointContainer container)
            {
                this.container = container;
            }

            public void Raise(Citation cite)
            {
                foreach (var sink in new List<IWestGroupCiteFinderEvent>(sinks.Values))
                {
                    sink.FoundCite(cite);
                }
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                sinks.Add(pdwCookie = ++lastCookie, (IWestGroupCiteFinderEvent)pUnkSink);
            }

            public void Unadvise(int dwCookie)
            {
                if (!sinks.Remove(dwCookie))
                {
                    throw new ArgumentException("Unknown connection " + dwCookie);
                }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = typeof(IWestGroupCiteFinderEvent).GUID;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = container;
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
    }
}
