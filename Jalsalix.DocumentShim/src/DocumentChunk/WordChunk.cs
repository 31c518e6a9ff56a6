/*
 * WordChunk ties a piece of text and its story location to a live Word interop Range. It reads
 * Start, End and Text from that Range for its debug row, for equality and for its hash, so each of
 * these needs Range to be set.
 */
namespace Jalsalix.DocumentShim.DocumentChunk
{
	using System.Globalization;
	using Microsoft.Office.Interop.Word;
	using Newtonsoft.Json;

	public class WordChunk
	{
		[JsonProperty]
		public int SequenceNumber { get; set; }
		[JsonProperty]
		public Chunk.Location Location { get; set; }
		[JsonProperty]
		public string Text { get; set; }
		[JsonProperty]
		public int LocationIndex { get; set; }
		[JsonProperty]
		public int ReferencePosition { get; set; }
		[JsonProperty]
		public Range Range { get; set; }

		public static string Format(WordChunk chunk, bool bIncludeHeader = false)
		{
			var sHeader = bIncludeHeader ? "Chunk Information (TABBED DATA):\nSequence Number:\tText Location:\tPosition Start:\tPosition End:\tLength:\tText:\tIndex:\tReference Position:" : "";
			if (chunk != null)
			{
				// The Length column is Range.Text.Length rather than a stored value, and unlike
				// Chunk.Format this row has no Page column.
				sHeader += string.Format(CultureInfo.InvariantCulture, "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
					chunk.SequenceNumber.ToString(), chunk.Location.ToString(), chunk.Range.Start.ToString(), chunk.Range.End.ToString(), chunk.Range.Text.Length.ToString(),
					!string.IsNullOrEmpty(chunk.Text) ? "\"" + chunk.Text + "\"" : "", chunk.LocationIndex.ToString(), chunk.ReferencePosition.ToString());
			}
			return sHeader;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			var compareTo = (WordChunk)obj;
			return (Location == compareTo.Location && Range.Start == compareTo.Range.Start && Range.End == compareTo.Range.End && Range.Text == compareTo.Range.Text);
		}

		/// <summary>
		/// The hash is made from Location and the live Range's Start and End, so equal chunks hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			// Multiplication binds tighter than XOR. Example: Footnote (1), Start 10, End 20 gives
			// (397 ^ 10) = 391, then 391 * 397 = 155227, then 155227 ^ 20 = 155215.
			return ((int)Location * 397 ^ Range.Start) * 397 ^ Range.End;
		}
	}
}
