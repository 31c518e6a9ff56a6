/*
 * Chunk holds one piece of document text with its place: the story it sits in, its start and end
 * positions, its page and its sequence number. It can also render itself as a tab-separated debug
 * row. Under opt-in serialization, only the members marked JsonProperty reach JSON, and Chunks
 * carries lists of it to and from JSON.
 */
namespace Jalsalix.DocumentShim.DocumentChunk
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Newtonsoft.Json;
	using Jalsalix.DocumentShim.DocumentObjects;

	[JsonObject(MemberSerialization.OptIn)]
	public class Chunk
	{
		[JsonProperty]
		public int SequenceNumber { get; set; }

		[JsonProperty]
		public Location TextLocation { get; set; }

		[JsonProperty]
		public int PositionStart { get; set; }

		[JsonProperty]
		public int PositionEnd { get; set; }

		/// <summary>
		/// Length has no JsonProperty, so under opt-in serialization it is not written, and a chunk
		/// read back from JSON keeps the int default of 0.
		/// </summary>
		public int Length { get; set; }

		[JsonProperty]
		public string Text { get; set; }

		/// <summary>
		/// This should contain Text with ALL nonbraking characters since ".Text" method
		/// freaks away even VERY IMPORTANT nonbraking spaces. Use this property whenever you need ALL insvisible formatting characters
		/// </summary>
		[JsonProperty]
		public string TextWithNonbreakingChars { get; set; }

		[JsonProperty]
		public int Index { get; set; }

		[JsonProperty]
		public int Page { get; set; }

		[JsonProperty]
		public int ReferencePosition { get; set; }

		[JsonProperty]
		public List<JalsalixRange> PlainTextContentControls { get; set; }


		/// <summary>
		/// Compares seven fields: both positions, Length, TextLocation, Page, SequenceNumber and
		/// Text. Index, ReferencePosition, TextWithNonbreakingChars and PlainTextContentControls
		/// play no part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Chunk))
			{
				return false;
			}

			var compareToPosition = (Chunk)obj;
			return (PositionStart == compareToPosition.PositionStart &&
					PositionEnd == compareToPosition.PositionEnd &&
					Length == compareToPosition.Length &&
					TextLocation == compareToPosition.TextLocation &&
					Page == compareToPosition.Page &&
					SequenceNumber == compareToPosition.SequenceNumber &&
					Text == compareToPosition.Text
					);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public enum Location
		{
			Body,
			Footnote,
			Endnote,
			TOC,
		}

		/// <summary>
		/// Example: SequenceNumber 3, Body, positions 10 to 15, Length 5, Text "hello", Index 0,
		/// Page 1 and ReferencePosition 0 add the row "\n3\tBody\t10\t15\t5\t\"hello\"\t0\t1\t0". A
		/// null or empty Text leaves its column blank, and a null chunk yields only the header, or
		/// nothing when bIncludeHeader is false.
		/// </summary>
		public static string Format(Chunk chunk, bool bIncludeHeader = false)
		{
			var sHeader = bIncludeHeader ? "Chunk Information (TABBED DATA):\nSequence Number:\tText Location:\tPosition Start:\tPosition End:\tLength:\tText:\tIndex:\tPage:\tReference Position:" : "";
			if (chunk != null)
			{
				sHeader += String.Format(CultureInfo.InvariantCulture, "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}",
							chunk.SequenceNumber.ToString(), chunk.TextLocation.ToString(), chunk.PositionStart.ToString(), chunk.PositionEnd.ToString(), chunk.Length.ToString(),
							(!string.IsNullOrEmpty(chunk.Text) ? "\"" + chunk.Text + "\"" : ""), chunk.Index.ToString(), chunk.Page.ToString(), chunk.ReferencePosition.ToString());
			}
			return sHeader;
		}
	}
}
