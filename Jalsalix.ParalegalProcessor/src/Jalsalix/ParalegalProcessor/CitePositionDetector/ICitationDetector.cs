using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Jalsalix.DocumentShim.DocumentCitations;

namespace Jalsalix.ParalegalProcessor.CitePositionDetector
{
    /// <summary>
    /// Finds the citations visible in a document window and their screen coordinates (implemented by
    /// CitationDetector).
    /// </summary>
    public interface ICitationDetector
    {
        IList<CobaltDraftingCitation> FindVisibleCitations(ConcurrentBag<CobaltDraftingCitation> citations, CancellationToken cancellationToken = default);

        IList<CiteCoordinates> GetCiteCoordinates(IList<CobaltDraftingCitation> citations, CancellationToken cancellationToken = default);

        IList<CobaltDraftingCitation> GetCitesWithCoordinates(IList<CobaltDraftingCitation> citations);
    }
}
