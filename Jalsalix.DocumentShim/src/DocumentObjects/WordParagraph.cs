/*
 * Ties a live Word interop Range to its story Location, its index within that story and its
 * reference position; every property is virtual, so a subclass can override it.
 */
using Microsoft.Office.Interop.Word;
using Jalsalix.DocumentShim.DocumentChunk;

namespace Jalsalix.DocumentShim.DocumentObjects
{
	public class WordParagraph
	{
		public virtual Range Range { get; set; }
		public virtual Chunk.Location Location { get; set; }
		public virtual int LocationIndex { get; set; }
		public virtual int ReferencePosition { get; set; }
	}
}
