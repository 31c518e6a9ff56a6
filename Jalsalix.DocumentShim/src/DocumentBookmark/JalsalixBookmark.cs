using Jalsalix.DocumentShim.DocumentObjects;
using Newtonsoft.Json;
using System.Globalization;

namespace Jalsalix.DocumentShim.DocumentBookmark
{
    /// <summary>
    /// Represents a parsed drafting bookmark nested location
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JalsalixBookmark
    {
        /// <summary>
        /// The bookmark resource id
        /// </summary>
        [JsonProperty]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        [JsonProperty]
        public JalsalixRange Range { get; set; }

        /// <summary>
        ///  Format the provided bookmark object as tab delimited data with a header.
        /// </summary>
        /// <param name="jalsalixBookmark"> Bookmark object </param>
        /// <param name="bIncludeHeader">  Whether or not to include the header </param>
        /// <returns></returns>
        public static string Format(JalsalixBookmark jalsalixBookmark, bool bIncludeHeader = false)
        {
            // The header line has no leading newline, and each record starts with one. A null
            // bookmark gives only the header, or an empty string.
            string output = bIncludeHeader ? "Bookmark Information (TABBED DATA):\nBookmark ID:\tLocation:\tLocation Index:\tBookmark Ids:\tPage:\tText:\tStart:\tEnd:" : "";

            if (jalsalixBookmark != null)
            {
                output += string.Format(
                    CultureInfo.InvariantCulture,
                    "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                    jalsalixBookmark.Id,
                    jalsalixBookmark.Range != null ? jalsalixBookmark.Range.Location.ToString() : "",
                    jalsalixBookmark.Range != null ? jalsalixBookmark.Range.LocationIndex.ToString() : "",
                    (jalsalixBookmark.Range != null && jalsalixBookmark.Range.BookmarkIds != null && jalsalixBookmark.Range.BookmarkIds.Count > 0) ? string.Join(";", jalsalixBookmark.Range.BookmarkIds.ToArray()) : "",
                    jalsalixBookmark.Range != null ? jalsalixBookmark.Range.Page.ToString() : "",
                    (jalsalixBookmark.Range != null && !string.IsNullOrEmpty(jalsalixBookmark.Range.Text)) ? "\"" + jalsalixBookmark.Range.Text + "\"" : "",
                    jalsalixBookmark.Range != null ? jalsalixBookmark.Range.Start.ToString() : "",
                    jalsalixBookmark.Range != null ? jalsalixBookmark.Range.End.ToString() : "");
            }

            return output;
        }
    }
}
