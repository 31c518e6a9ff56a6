/*
 * HyperlinkManager hands hyperlink and flag work to an IDomOperations instance. Each insert method
 * first splits its items into a body-and-TOC group, an endnote group and a footnote group. It then
 * orders each group from the end backwards, joins the groups in that order and passes the whole
 * list on in one call. The read and delete methods forward to IDomOperations. The one exception is
 * GetTextHyperLinksByRegEx, which can make a second call per link to fill FormattedText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim.HyperlinkManager
{
	public class HyperlinkManager : IHyperlinkManager
	{
		private readonly IDomOperations domOperations;
		private readonly ITextFormatter textFormatter;

		public HyperlinkManager(IDomOperations domOperations, ITextFormatter textFormatter)
		{
			this.domOperations = domOperations;
			this.textFormatter = textFormatter;
		}

		[Obsolete("This method is deprecated, please use InsertFlagsAndLinks")]
		public void InsertLinks(IEnumerable<JalsalixLink> links)
		{
			// Items are routed by Range.Location, so Range must be set on every link. Body and TOC
			// share the first group, so TOC links are ordered together with body links by Start
			// alone.
			var bodyLinks = links.Where(link => link.Range.Location == DocumentChunk.Chunk.Location.Body || link.Range.Location == DocumentChunk.Chunk.Location.TOC).ToList();
			var endnoteLinks = links.Where(link => link.Range.Location == DocumentChunk.Chunk.Location.Endnote).ToList();
			var footnoteLinks = links.Where(link => link.Range.Location == DocumentChunk.Chunk.Location.Footnote).ToList();

			// Specs require that we process text from the end down to the beginning. Additionally, endnotes are placed before footnotes
			bodyLinks = bodyLinks.OrderByDescending(x => x.Range.Start).ToList();
			// Example: endnote links at (LocationIndex 1, Start 3), (2, 9) and (2, 1) come out as
			// (2, 9), (2, 1), (1, 3), that is, the highest note first and then the highest Start
			// within that note. Body links at Start 5, 40 and 12 come out as 40, 12, 5.
			endnoteLinks = endnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();
			footnoteLinks = footnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();

			var sortedLinks = new List<JalsalixLink>();
			sortedLinks.AddRange(bodyLinks);
			sortedLinks.AddRange(endnoteLinks);
			sortedLinks.AddRange(footnoteLinks);
			// IDomOperations receives one list: all body and TOC items, then endnotes, then
			// footnotes.
			domOperations.InsertLinks(sortedLinks);
		}

		/// <summary>
		/// Same grouping and ordering as InsertLinks, applied to FlagsLinkData items; the three
		/// flags pass through unchanged, and the Task comes straight from IDomOperations.
		/// </summary>
		public Task InsertMultipleFlagsAndALink(IEnumerable<FlagsLinkData> flagsLinkData, bool insertSpaceAfterFlag, bool keepUnderline, bool useNewUKFlags = false)
		{

			var bodyLinks = flagsLinkData.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Body || flp.Range.Location == DocumentChunk.Chunk.Location.TOC).ToList();
			var endnoteLinks = flagsLinkData.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Endnote).ToList();
			var footnoteLinks = flagsLinkData.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Footnote).ToList();

			// Specs require that we process text from the end down to the beginning. Additionally, endnotes are placed before footnotes
			bodyLinks = bodyLinks.OrderByDescending(x => x.Range.Start).ToList();
			endnoteLinks = endnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();
			footnoteLinks = footnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();

			var sortedLinks = new List<FlagsLinkData>();
			sortedLinks.AddRange(bodyLinks);
			sortedLinks.AddRange(endnoteLinks);
			sortedLinks.AddRange(footnoteLinks);
			return domOperations.InsertMultipleFlagsAndALink(sortedLinks, insertSpaceAfterFlag, keepUnderline, useNewUKFlags);
		}

		/// <summary>
		/// Same grouping and ordering again, here for FlagLinkPair items; unlike
		/// InsertMultipleFlagsAndALink, keepUnderline defaults to true.
		/// </summary>
		public Task InsertFlagsAndLinks(IEnumerable<FlagLinkPair> flagLinkPairs, bool insertSpaceAfterFlag, bool keepUnderline = true, bool useNewUKFlags = false)
		{
			var bodyLinks = flagLinkPairs.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Body || flp.Range.Location == DocumentChunk.Chunk.Location.TOC).ToList();
			var endnoteLinks = flagLinkPairs.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Endnote).ToList();
			var footnoteLinks = flagLinkPairs.Where(flp => flp.Range.Location == DocumentChunk.Chunk.Location.Footnote).ToList();

			// Specs require that we process text from the end down to the beginning. Additionally, endnotes are placed before footnotes
			bodyLinks = bodyLinks.OrderByDescending(x => x.Range.Start).ToList();
			endnoteLinks = endnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();
			footnoteLinks = footnoteLinks.OrderByDescending(x => x.Range.LocationIndex).ThenByDescending(x => x.Range.Start).ToList();

			var sortedLinks = new List<FlagLinkPair>();
			sortedLinks.AddRange(bodyLinks);
			sortedLinks.AddRange(endnoteLinks);
			sortedLinks.AddRange(footnoteLinks);
			return domOperations.InsertFlagsAndLinks(sortedLinks, insertSpaceAfterFlag, keepUnderline, useNewUKFlags);
		}

		internal IEnumerable<JalsalixLink> GetAllTextLinks()
		{
			return domOperations.GetTextHyperLinksFromDoc();
		}

		/// <summary>
		/// Returns the same sequence IDomOperations gave it. With useFormattedText, each link that
		/// has a Range and a Text gets its FormattedText filled and its Text trimmed; links lacking
		/// either are left as they are.
		/// </summary>
		public IEnumerable<JalsalixLink> GetTextHyperLinksByRegEx(string regEx, bool useFormattedText)
		{
			IEnumerable<JalsalixLink> links = domOperations.GetTextHyperLinksByRegEx(regEx);


			if (useFormattedText)
			{

				foreach (var link in links)
				{
					if (link.Range != null)
					{
						if (link.Range.Text != null)
						{
							// The subrange starts at offset 0 and spans the untrimmed text length,
							// because trimming happens only after this call. Example: Text " site
							// " asks for offset 0 and length 6, then becomes "site".
							var formattedRange = domOperations.GetSubrangeByOffsetAndLength(link.Range, 0, link.Range.Text.Length,false,true);
							link.Range.FormattedText = formattedRange.FormattedText;
							link.Range.Text = link.Range.Text.Trim();
						}
					}
				}
			}

			return links;
		}

		/// <summary>
		/// The delete calls pass straight to IDomOperations; keepUnderline defaults to false for
		/// both regex-based deletes.
		/// </summary>
		public IEnumerable<JalsalixRange> DeleteTextHyperLinksByRegEx(string regEx, bool keepUnderline = false)
		{
			return domOperations.DeleteTextHyperLinksByRegEx(regEx, keepUnderline);
		}

		public JalsalixRange DeleteTextHyperLinksByRange(JalsalixRange range)
		{
			return domOperations.DeleteTextHyperLinksByRange(range);
		}

		public void DeleteLegacyLinks(string regEx, bool keepUnderline = false)
		{
			domOperations.DeleteLegacyLinks(regEx, keepUnderline);
		}
	}
}
