using Jalsalix.DocumentShim.DocumentObjects;
using System.Collections.Generic;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim.TableOfAuthority
{
    public class Toa
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Toa"/> class.
        /// </summary>
        public Toa()
        {
            // The list is created up front so callers can Add without a null check. A setter can
            // still put null back.
            Categories = new List<ToaCategory>();
        }

        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        public List<ToaCategory> Categories { get; set; }

        /// <summary>
        /// The ID of the workflow using this TOA/TOC
        /// </summary>
        public string WorkflowId { get; set; }

        /// <summary>
        /// The flags used throughout generating the TOA
        /// </summary>
        public bool IncludePagesHeading { get; set; }
        /// <summary>
        /// These flags are plain settings with no checks. Empty strings and default fonts pass
        /// through unchanged.
        /// </summary>
        public bool IncludePageLinks { get; set; }
        public string PagesHeadingText { get; set; }
        public bool InsertTitle { get; set; }
        public string Id { get; set; }
        public bool Passim { get; set; }
        public string TabLeader { get; set; }
        public ToaFont ToaHeadingFont { get; set; }
        public ToaFont ToaEntryFont { get; set; }
        public JalsalixLineSpacing LineSpacing { get; set; }
    }

    public class ToaCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToaCategory"/> class.
        /// </summary>
        public ToaCategory()
        {
            // Starts empty. A category with no citations is still a valid object.
            Citations = new List<ToaEntry>();
        }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>
        /// The heading.
        /// </value>
        public string Heading { get; set; }

        /// <summary>
        /// Gets or sets the citations.
        /// </summary>
        /// <value>
        /// The citations.
        /// </value>
        public List<ToaEntry> Citations { get; set; }

        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int CategoryId { get; set; }
    }

    public class ToaEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToaEntry"/> class.
        /// </summary>
        public ToaEntry()
        {
            // Both lists start empty. OtherInstances holds further ToaEntry objects, so entries
            // can nest to any depth.
            PageNumbers = new List<int>();
            OtherInstances = new List<ToaEntry>();
        }

        /// <summary>
        /// Gets or sets the cite id.
        /// </summary>
        /// <value>
        /// The cite id.
        /// </value>
        public string CiteId { get; set; }

        /// <summary>
        /// Gets or sets the document guid.
        /// </summary>
        /// <value>
        /// The document guid.
        /// </value>
        public string DocGuid { get; set; }

        /// <summary>
        /// Gets or sets the ContentType.
        /// </summary>
        /// <value>
        /// The ContentType.
        /// </value>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string TOAText { get; set; }

        /// <summary>
        /// Gets or sets the TOA formatted text.
        /// </summary>
        /// <value>
        /// The TOA formatted text.
        /// </value>
        public string TOAFormattedText { get; set; }

        /// <summary>
        /// Gets or sets the page numbers.
        /// </summary>
        /// <value>
        /// The page numbers.
        /// </value>
        public List<int> PageNumbers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [user generated].
        /// </summary>
        /// <value>
        /// <c>true</c> if [user generated]; otherwise, <c>false</c>.
        /// </value>
        public bool UserGenerated { get; set; }

        /// <summary>
        /// Gets or sets the short form text
        /// </summary>
        public string ShortFormValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to skip the TOA tag creation
        /// </summary>
        public bool SkipTagCreation { get; set; }

        /// <summary>
        /// Gets or sets a List of cases that occur later in the Document to pull the short form citation from.
        /// </summary>
        public List<ToaEntry> OtherInstances { get; set; }
    }

    public class ToaFont
    {
        public string FontName { get; set; }
        public float FontSize { get; set; }
        /// <summary>
        /// Italics and Bold are ints, not bools, unlike the bool flags on ranges.
        /// </summary>
        public int Italics { get; set; }
        public JalsalixUnderline Underline { get; set; }
        public int Bold { get; set; }
    }
}
