/*
 * Defines the JSON shapes for bookmark requests and for flag, link and image results, and turns
 * the results into tab-separated text rows. On deserialization, Newtonsoft.Json enforces the
 * Required settings on the request classes. Each Format method builds an optional header line,
 * then appends one data row that starts with a newline. A caller can therefore ask for the header
 * on the first record only and join the later rows after it. Missing sub-objects become empty
 * cells, and a null argument yields only the header, or an empty string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim
{
    [JsonObject]
    public class BookmarkRequest
    {
        /// <summary>
        /// Required.Always makes deserialization throw a JsonSerializationException when bookmarkId
        /// is absent or null.
        /// </summary>
        [JsonProperty(PropertyName = "bookmarkId", Required = Required.Always)]
        public string BookmarkId { get; set; }

        /// <summary>
        /// Required.AllowNull still demands the range key in the JSON, but its value may be null.
        /// Omitting the key throws.
        /// </summary>
        [JsonProperty(PropertyName = "range", Required = Required.AllowNull)]
        public TextRange Range { get; set; }
    }

    [JsonObject]
    public class BookmarkSubsetsRequest
    {
        /// <summary>
        /// The requests array must be present and non-null. An empty array still passes.
        /// </summary>
        [JsonProperty(PropertyName = "requests", Required = Required.Always)]
        public IList<BookmarkRequest> Requests { get; set; }
    }

    /// <summary>
    /// Carries one range and one link with any number of flags, where FlagLinkPair carries a single
    /// flag.
    /// </summary>
    public class FlagsLinkData
    {
        [JsonProperty]
        public JalsalixRange Range { get; set; }

        [JsonProperty]
        public List<LinkedImage> Flags { get; set; }

        [JsonProperty]
        public JalsalixLink Link { get; set; }

        [JsonProperty]
        public LinkedImage KmFlag { get; set; }

        /// <summary>
        /// A row holds 13 cells when there are no flags, and 12 + 3n cells for n ≥ 1 flags. With
        /// one flag it matches the 15 header labels. Each extra flag pushes Link URL and every
        /// later column three cells to the right, for example 18 cells for two flags.
        /// </summary>
        public static string Format(FlagsLinkData flagsLinkData, bool bIncludeHeader = false)
        {
            // The header has no trailing newline because each data row begins with one. Without
            // the header, the result starts with a newline.
            string strDataRowFormat = bIncludeHeader ? "Flag and Link Pair Information (TABBED DATA):\nKM Flag URL:\tKM Flag Link URL:\tKM Flag WP Box:\tKeyCite Image Count (3 properties per count)\tKeyCite Image URL:\tKeyCite Link URL:\tKeyCite WP Box:\tLink URL:\tLocation:\tLocation Index:\tBookmark Ids:\tPage:\tText:\tStart:\tEnd:" : "";
            if (flagsLinkData != null)
            {
                string flags = null;
                // A null Flags list is written like an empty one: a count of 0, and flags stays
                // null, which string.Format writes as an empty cell.
                if (flagsLinkData.Flags != null && flagsLinkData.Flags.Count > 0)
                {
                    foreach (LinkedImage flag in flagsLinkData.Flags)
                    {
                        // Each flag adds three cells, each closed by a tab; the last tab is dropped
                        // below, as the row format puts one before the {5} placeholder. A null
                        // entry still adds three empty cells, which keeps later columns aligned.
                        flags += string.Format(CultureInfo.InvariantCulture,
                            "{0}\t{1}\t{2}\t",
                            flag != null ? flag.ImageUrl : "",
                            flag != null ? flag.LinkUrl : "",
                            flag != null && flag.WPBoxNumber != null ? flag.WPBoxNumber.BoxNumber.ToString() : "");
                    }
                    // Count > 0 means the loop ran at least once and left at least three tabs, so
                    // flags is non-null and trimming one character is in range.
                    flags = flags.Remove(flags.Length - 1);
                }
                // Bookmark ids are joined with semicolons, so ["b1","b2"] gives the cell b1;b2.
                // Non-empty text is wrapped in double quotes. Range numbers use their own ToString
                // before string.Format sees them.
                strDataRowFormat += string.Format(CultureInfo.InvariantCulture,
                    "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}",
                    flagsLinkData.KmFlag != null ? flagsLinkData.KmFlag.ImageUrl : "",
                    flagsLinkData.KmFlag != null ? flagsLinkData.KmFlag.LinkUrl : "",
                    flagsLinkData.KmFlag != null && flagsLinkData.KmFlag.WPBoxNumber != null ? flagsLinkData.KmFlag.WPBoxNumber.BoxNumber.ToString() : "",
                    flagsLinkData.Flags?.Count ?? 0,
                    flags,
                    flagsLinkData.Link != null ? flagsLinkData.Link.Url : "",
                    flagsLinkData.Range != null ? flagsLinkData.Range.Location.ToString() : "",
                    flagsLinkData.Range != null ? flagsLinkData.Range.LocationIndex.ToString() : "",
                    flagsLinkData.Range != null && flagsLinkData.Range.BookmarkIds != null && flagsLinkData.Range.BookmarkIds.Count > 0 ? string.Join(";", flagsLinkData.Range.BookmarkIds.ToArray()) : "",
                    flagsLinkData.Range != null ? flagsLinkData.Range.Page.ToString() : "",
                    flagsLinkData.Range != null && !string.IsNullOrEmpty(flagsLinkData.Range.Text) ? "\"" + flagsLinkData.Range.Text + "\"" : "",
                    flagsLinkData.Range != null ? flagsLinkData.Range.Start.ToString() : "",
                    flagsLinkData.Range != null ? flagsLinkData.Range.End.ToString() : "");
            }

            return strDataRowFormat;
        }
    }

    /// <summary>
    /// Pairs an image with the document range it belongs to. It has no JSON attributes, so default
    /// Newtonsoft.Json naming applies.
    /// </summary>
    public class LinkedImageWithRange
    {
        public LinkedImage LinkedImage { get; set; }
        public JalsalixRange Range { get; set; }
    }

    /// <summary>
    /// Single-flag counterpart of FlagsLinkData, with a fixed set of columns.
    /// </summary>
    public class FlagLinkPair
    {
        [JsonProperty]
        public JalsalixRange Range { get; set; }

        [JsonProperty]
        public LinkedImage Flag { get; set; }

        [JsonProperty]
        public JalsalixLink Link { get; set; }

        [JsonProperty]
        public LinkedImage KmFlag { get; set; }

        /// <summary>
        /// The row always holds 14 cells, matching the 14 header labels one to one, whether or not
        /// Flag, KmFlag, Link or Range is null.
        /// </summary>
        public static string Format(FlagLinkPair flagLinkPair, bool bIncludeHeader = false)
        {
            string strDataRowFormat = bIncludeHeader ? "Flag and Link Pair Information (TABBED DATA):\nKM Flag URL:\tKM Flag Link URL:\tKM Flag WP Box:\tKeyCite Image URL:\tKeyCite Link URL:\tKeyCite WP Box:\tLink URL:\tLocation:\tLocation Index:\tBookmark Ids:\tPage:\tText:\tStart:\tEnd:" : "";
            if (flagLinkPair != null)
            {
                strDataRowFormat += string.Format(CultureInfo.InvariantCulture,
                    "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}",
                    flagLinkPair.KmFlag != null ? flagLinkPair.KmFlag.ImageUrl : "",
                    flagLinkPair.KmFlag != null ? flagLinkPair.KmFlag.LinkUrl : "",
                    flagLinkPair.KmFlag != null && flagLinkPair.KmFlag.WPBoxNumber != null ? flagLinkPair.KmFlag.WPBoxNumber.BoxNumber.ToString() : "",
                    flagLinkPair.Flag != null ? flagLinkPair.Flag.ImageUrl : "",
                    flagLinkPair.Flag != null ? flagLinkPair.Flag.LinkUrl : "",
                    flagLinkPair.Flag != null && flagLinkPair.Flag.WPBoxNumber != null ? flagLinkPair.Flag.WPBoxNumber.BoxNumber.ToString() : "",
                    flagLinkPair.Link != null ? flagLinkPair.Link.Url : "",
                    flagLinkPair.Range != null ? flagLinkPair.Range.Location.ToString() : "",
                    flagLinkPair.Range != null ? flagLinkPair.Range.LocationIndex.ToString() : "",
                    flagLinkPair.Range != null && flagLinkPair.Range.BookmarkIds != null && flagLinkPair.Range.BookmarkIds.Count > 0 ? string.Join(";", flagLinkPair.Range.BookmarkIds.ToArray()) : "",
                    flagLinkPair.Range != null ? flagLinkPair.Range.Page.ToString() : "",
                    flagLinkPair.Range != null && !string.IsNullOrEmpty(flagLinkPair.Range.Text) ? "\"" + flagLinkPair.Range.Text + "\"" : "",
                    flagLinkPair.Range != null ? flagLinkPair.Range.Start.ToString() : "",
                    flagLinkPair.Range != null ? flagLinkPair.Range.End.ToString() : "");
            }

            return strDataRowFormat;
        }
    }

    /// <summary>
    /// Describes one linked image: its bookmark id, image and link URLs, tooltip, box number and
    /// text content.
    /// </summary>
    public class LinkedImage
    {
        [JsonProperty]
        public string Bookmark { get; set; }

        [JsonProperty]
        public string ImageUrl { get; set; }

        [JsonProperty]
        public string LinkUrl { get; set; }

        [JsonProperty]
        public string Tooltip { get; set; }

        /// <summary>
        /// When null, Format writes an empty box-number cell instead of reading BoxNumber.
        /// </summary>
        [JsonProperty]
        public JalsalixBoxNumber WPBoxNumber { get; set; }

        [JsonProperty]
        public string TextContent { get; set; }

        /// <summary>
        /// Unlike the other two Format methods, bIncludeHeader has no default here, so callers must
        /// pass it. The row always has five cells, one per header label. TextContent is not
        /// written.
        /// </summary>
        public static string Format(LinkedImage linkedImage, bool bIncludeHeader)
        {
            string strDataRowFormat = bIncludeHeader ? "Linked Image Information (TABBED DATA):\nBookmark Id:\tImage URL\tLink URL\tTooltip\tWP Box Number:" : "";
            if (linkedImage != null)
            {
                strDataRowFormat += string.Format(CultureInfo.InvariantCulture,
                    "\n{0}\t{1}\t{2}\t{3}\t{4}",
                    !string.IsNullOrEmpty(linkedImage.Bookmark) ? linkedImage.Bookmark : "",
                    !string.IsNullOrEmpty(linkedImage.ImageUrl) ? linkedImage.ImageUrl : "",
                    !string.IsNullOrEmpty(linkedImage.LinkUrl) ? linkedImage.LinkUrl : "",
                    !string.IsNullOrEmpty(linkedImage.Tooltip) ? linkedImage.Tooltip : "",
                    linkedImage.WPBoxNumber != null ? linkedImage.WPBoxNumber.BoxNumber.ToString() : "");
            }

            // A null linkedImage returns the header alone when requested, otherwise an empty
            // string.
            return strDataRowFormat;
        }
    }
}
