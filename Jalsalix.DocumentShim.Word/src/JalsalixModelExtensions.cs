/*
 * Converts between Jalsalix model values and Word interop enums, and reads or renames a document's
 * table-of-authorities categories. Most conversions fall back to a fixed default where no mapping
 * applies, so callers get a value rather than an exception. Content-control levels and types are
 * mapped by their numeric values.
 */
using System;
using System.Drawing;
using Microsoft.Office.Interop.Word;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim.Word
{
    public static class JalsalixModelExtensions
    {
        /// <summary>
        /// Only Single maps to a Word underline; every other value becomes none.
        /// </summary>
        public static WdUnderline ToWordEnum(this JalsalixUnderline underline)
        {
            var wdUnderline = WdUnderline.wdUnderlineNone;
            if (underline == JalsalixUnderline.Single)
            {
                wdUnderline = WdUnderline.wdUnderlineSingle;
            }
            return wdUnderline;
        }

        /// <summary>
        /// Only Single and Double are mapped; any other spacing value falls through the switch and
        /// stays single.
        /// </summary>
        public static WdLineSpacing ToWordEnum(this JalsalixLineSpacing lineSpacing)
        {
            var wdLineSpacing = WdLineSpacing.wdLineSpaceSingle;
            switch (lineSpacing)
            {
                case JalsalixLineSpacing.Single:
                    wdLineSpacing = WdLineSpacing.wdLineSpaceSingle;
                    break;
                case JalsalixLineSpacing.Double:
                    wdLineSpacing = WdLineSpacing.wdLineSpaceDouble;
                    break;
            }
            return wdLineSpacing;
        }

        /// <summary>
        /// The reverse map is just as narrow: double, dotted or any other Word underline reads back
        /// as None.
        /// </summary>
        public static JalsalixUnderline ToJalsalixUnderline(this WdUnderline underline)
        {
            var jalsalixUnderline = JalsalixUnderline.None;
            if (underline == WdUnderline.wdUnderlineSingle)
            {
                jalsalixUnderline = JalsalixUnderline.Single;
            }
            return jalsalixUnderline;
        }

        /// <summary>
        /// First tries the string as a WdColor member name or number, ignoring case, and only then
        /// as a .NET color name.
        /// </summary>
        public static WdColor ToWordColor(this string color)
        {
            WdColor wordColor = WdColor.wdColorBlack;
            // Try parsing the given string directly (WdColors in string format)
            if (!Enum.TryParse(color, true, out wordColor) && !string.IsNullOrWhiteSpace(color))
            {
                // Try parsing a color name, like "Blue"
                Color colorByName = Color.FromName(color);
                // A known color is packed as Word's RGB integer with red in the low byte. For
                // example, Blue (R 0, G 0, B 255) gives 255 * 65536 = 16711680.
                if (colorByName.IsKnownColor)
                {
                    // Convert as below http://stackoverflow.com/questions/3970441/word-color-of-the-font-to-vb-color
                    wordColor = (WdColor)(colorByName.R + (256 * colorByName.G) + (65536 * colorByName.B));
                }
            }
            // When the parse fails and the name is unknown, blank or null, this returns the enum's
            // default value, because TryParse overwrites the initial black.
            return wordColor;
        }

        /// <summary>
        /// Only TOA entry and TOA fields are recognized; every other Word field type becomes
        /// Unknown.
        /// </summary>
        public static JalsalixFieldType ToJalsalixFieldType(this WdFieldType type)
        {
            var jalsalixFieldType = JalsalixFieldType.Unknown;
            if (type == WdFieldType.wdFieldTOAEntry)
            {
                jalsalixFieldType = JalsalixFieldType.ToaEntry;
            }
            else if (type == WdFieldType.wdFieldTOA)
            {
                jalsalixFieldType = JalsalixFieldType.Toa;
            }
            else
            {
                jalsalixFieldType = JalsalixFieldType.Unknown;
            }
            return jalsalixFieldType;
        }

        /// <summary>
        /// Matching ignores case. "underscores" maps to Word's line leader, "none" to spaces, and
        /// any unrecognized text to dots. A null string throws from ToLower.
        /// </summary>
        public static WdTabLeader ToWordTabLeader(this string tabLeader)
        {
            switch (tabLeader.ToLower())
            {
                case "dots":
                    return WdTabLeader.wdTabLeaderDots;
                case "dashes":
                    return WdTabLeader.wdTabLeaderDashes;
                case "underscores":
                    return WdTabLeader.wdTabLeaderLines;
                case "none":
                    return WdTabLeader.wdTabLeaderSpaces;
                default:
                    return WdTabLeader.wdTabLeaderDots;
            }
        }
        /// <summary>
        /// Maps by numeric value: the number is formatted as text and parsed into the Word enum, so
        /// matching levels must share numbers in both enums. For example, a level whose value is 1
        /// becomes the Word level whose value is 1.
        /// </summary>
        public static WdContentControlLevel ToWordEnum(this JalsalixLevel level)
        {
            if (Enum.TryParse(((int)level).ToString(), out WdContentControlLevel wdLevel))
            {
                return wdLevel;
            }
            return WdContentControlLevel.wdContentControlLevelInline;
        }

        /// <summary>
        /// The same numeric mapping in the opposite direction, with inline as the fallback.
        /// </summary>
        public static JalsalixLevel ToJalsalixEnum(this WdContentControlLevel level)
        {
            if (Enum.TryParse(((int)level).ToString(), out JalsalixLevel jalsalixLevel))
            {
                return jalsalixLevel;
            }
            return JalsalixLevel.Inline;
        }

        /// <summary>
        /// Content-control types use the same value-for-value mapping, with rich text as the
        /// fallback.
        /// </summary>
        public static WdContentControlType ToWordEnum(this JalsalixContentControlType type)
        {
            if (Enum.TryParse(((int)type).ToString(), out WdContentControlType wdType))
            {
                return wdType;
            }
            return WdContentControlType.wdContentControlRichText;
        }
        public static JalsalixContentControlType ToJalsalixEnum(this WdContentControlType type)
        {
            if (Enum.TryParse(((int)type).ToString(), out JalsalixContentControlType jalsalixType))
            {
                return jalsalixType;
            }
            return JalsalixContentControlType.RichText;
        }

        /// <summary>
        /// The array is sized from Count and filled in enumeration order, so index i holds the name
        /// of the i-th category.
        /// </summary>
        public static string[] GetTableOfAuthoritiesCategories(this Document doc)
        {
            var tableOfAuthoritiesCategories = new string[doc.TablesOfAuthoritiesCategories.Count];
            var index = 0;
            foreach (TablesOfAuthoritiesCategory category in doc.TablesOfAuthoritiesCategories)
            {
                tableOfAuthoritiesCategories[index] = category.Name;
                index++;
            }
            return tableOfAuthoritiesCategories;
        }

        /// <summary>
        /// Renames categories in order until either the names or the categories run out. With three
        /// names only the first three categories change, and names beyond the category count are
        /// ignored. A null array throws at Length.
        /// </summary>
        public static void SetTableOfAuthoritiesCategories(this Document doc, string[] categories)
        {
            var totalNames = categories.Length;
            var index = 0;
            foreach (TablesOfAuthoritiesCategory category in doc.TablesOfAuthoritiesCategories)
            {
                if (index < totalNames)
                {
                    category.Name = categories[index];
                    index++;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns 0 only for wdUndefined, which Word reports when a property differs across a
        /// range, such as bold on partly bold text. Any defined value, both 0 and -1, gives 1.
        /// </summary>
        public static int Formatted(this int value)
        {
            if (value == (int)WdConstants.wdUndefined)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
