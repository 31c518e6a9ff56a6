/*
 * JalsalixRange is a serializable data shape for a stretch of document text. It carries the
 * range's positions and story location, its character formatting and page, and lists of linked
 * images, hyperlinks, bookmark ids and plain-text content controls. Every member is virtual, and
 * every member except FormattingSteps goes to JSON. Format renders a range as a tab-separated
 * debug row. HyperlinkManager orders links by Location, LocationIndex and Start before passing
 * them on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim.DocumentObjects
{
	[JsonObject]
	public class JalsalixRange
	{
		[JsonProperty]
		public virtual int Start { get; set; }

		[JsonProperty]
		public virtual int End { get; set; }

		[JsonProperty]
		public virtual string Text { get; set; }

		[JsonProperty]
		public virtual Chunk.Location Location { get; set; }

		[JsonProperty]
		public virtual int LocationIndex { get; set; }

		[JsonProperty]
		public virtual int ReferencePosition { get; set; }


		[JsonProperty]
		public virtual bool Bold { get; set; }

		[JsonProperty]
		public virtual bool Italic { get; set; }

		[JsonProperty]
		public virtual JalsalixUnderline Underline { get; set; }

		[JsonProperty]
		public virtual bool SmallCaps { get; set; }

		[JsonProperty]
		public virtual string FontName { get; set; }

		[JsonProperty]
		public virtual float FontSize { get; set; }

		/// <summary>
		/// Font Color RGB: #FF0000 for red, etc.
		/// </summary>
		[JsonProperty]
		public virtual string FontColor { get; set; }

		[JsonProperty]
		public virtual int Page { get; set; }


		[JsonProperty]
		public virtual string FormattedText { get; set; }

		/// <summary>
		/// JsonIgnore keeps this out of JSON, so on a range read back from JSON FormattingSteps
		/// stays null.
		/// </summary>
		[JsonIgnore]
		public virtual IEnumerable<FormattingStep> FormattingSteps { get; set; }

		[JsonProperty]
		public virtual List<LinkedImage> LinkedImages { get; set; }

		[JsonProperty]
		public virtual List<JalsalixLink> Hyperlinks { get; set; }

		/// <summary>
		/// Get and set bookmark ids. NOTE: Cannot add bookmarks - just get ids.
		/// </summary>
		[JsonProperty]
		public virtual List<string> BookmarkIds { get; set; }

		/// <summary>
		/// Content controls created without Developer Tools - have Tag only, Type of retrieved content control is PlainText
		/// If Tag exists it means that content control created from Developer Tools
		/// </summary>
		[JsonProperty]
		public virtual List<JalsalixRange> PlainTextContentControls { get; set; }

		[JsonProperty]
		public virtual JalsalixContentControl ParentContentControl { get; set; }

		/// <summary>
		/// This is nullable, so it can be left unset as well as being true or false.
		/// </summary>
		[JsonProperty]
		public virtual bool? IsEndOfRowMark { get; set; }

		/// <summary>
		/// Example: Footnote, LocationIndex 2, BookmarkIds "a" and "b", Page 3, Text "hi", Start 5,
		/// End 7 add the row "\nFootnote\t2\ta;b\t3\t\"hi\"\t5\t7". A null or empty bookmark list,
		/// or an empty Text, leaves its column blank, and a null range adds no row.
		/// </summary>
		public static string Format(JalsalixRange jalsalixRange, bool bIncludeHeader = false)
		{
			var sHeader = bIncludeHeader ? "Range Information (TABBED DATA):\nLocation:\tLocation Index:\tBookmark Ids:\tPage:\tText:\tStart:\tEnd:" : "";
			if (jalsalixRange != null)
			{
				sHeader += string.Format(CultureInfo.InvariantCulture, "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
					jalsalixRange.Location.ToString(),
					jalsalixRange.LocationIndex.ToString(),
					jalsalixRange.BookmarkIds != null && jalsalixRange.BookmarkIds.Count > 0 ? string.Join(";", jalsalixRange.BookmarkIds.ToArray()) : "",
					jalsalixRange.Page.ToString(),
					!String.IsNullOrEmpty(jalsalixRange.Text) ? "\"" + jalsalixRange.Text + "\"" : "",
					jalsalixRange.Start.ToString(),
					jalsalixRange.End.ToString());
			}
			return sHeader;
		}
	}
}
