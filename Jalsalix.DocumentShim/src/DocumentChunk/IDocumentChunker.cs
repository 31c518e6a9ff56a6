/*
 * Contract for splitting a document into chunks, optionally between two bookmarks, and for
 * narrowing given chunks to local citations by jurisdiction and product view id. The WordChunk
 * variants accept a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;

namespace Jalsalix.DocumentShim.DocumentChunk
{
    public interface IDocumentChunker
    {
        Chunks GetChunks(string startBkmk = null, string endBkmk = null);
        IEnumerable<WordChunk> GetChunksAsync(CancellationToken cancellationToken = default(CancellationToken));
        Chunks GetLocalCiteChunks(Chunks chunks, string jurisdiction, string productViewId);
        List<WordChunk> GetLocalCiteChunksAsync(IList<WordChunk> chunks, string jurisdiction, string productViewId,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
