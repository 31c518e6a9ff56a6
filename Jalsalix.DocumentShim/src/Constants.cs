/*
 * Shared constants for the document shim: prefixes that tag the bookmarks it inserts, text markers
 * for newlines, tabs and TOA field codes, image sizes in inches, and integer codes. Every member
 * is const, so its value is compiled into each caller that reads it, and a change needs those
 * callers rebuilt.
 */
using System;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.DocumentChunk;

namespace Jalsalix.DocumentShim
{
    public static class Constants
    {
        public const string WordPerfectSpecialCharacterPlaceholder = "€";
        public const string Delimiter = "_";
        /// <summary>
        /// Each chunk, citation, TOA and page-number id below starts with this text, so a prefix
        /// match on it catches all of them; the two legacy prefixes and ToaBABookmarkId do not
        /// start with it.
        /// </summary>
        public const string BookmarkIdPrefix = "dabm";
        public const string ChunkBookmarkIdPrefix = "dabmck";
        /// <summary>
        /// Built at compile time as dabmck_{0}; formatting it with a value such as 7 gives
        /// dabmck_7.
        /// </summary>
        public const string ChunkBookmarkIdFormatStr = ChunkBookmarkIdPrefix + Delimiter + "{0}";
        /// <summary>
        /// Differs from ChunkBookmarkIdPrefix only in its last letter, so a prefix test needs all
        /// six characters to tell the two apart.
        /// </summary>
        public const string CitationBookmarkIdPrefix = "dabmci";
        public const string LegacyCitationBookmarkIdPrefix = "FormatBmark"; 
        public const string LegacyBookmarkPrefix = "FormatWSF";
        public const string DocumentShimDll = "Jalsalix.DocumentShim.dll";
        /// <summary>
        /// Ends with the underscore, and ToaMarkStart and ToaMarkEnd both begin with it, so a match
        /// on this prefix also catches both marks; ToaCommonBookmarkIdPrefix is the same text
        /// without the underscore.
        /// </summary>
        public const string ToaBookmarkIdPrefix = "dabmtoa_";
        public const string ToaMarkStart = "dabmtoa_start_";
        public const string ToaMarkEnd = "dabmtoa_end_";
        public const string ToaCommonBookmarkIdPrefix = "dabmtoa";
        public const string PageNumberBookmarkIdPrefix = "dabmpn_";
        public const string ToaBABookmarkId = "_BA_Bookmark_BuildOutput";
        /// <summary>
        /// A bare carriage return with no line feed, the character Word range text uses to end a
        /// paragraph.
        /// </summary>
        public const string NewlineCharacter = "\r";
        public const string TabCharacter = "\t";
        public const string ToaTitle = "Table of Authorities";
        public const string KeepTextColor = "KeepTextColor";
        public const string UsePreviousColor = "UsePreviousColor";
        public const string UnverifiedCiteAltText = "Unverified Cite";
        public const string WordPerfectAppName = "Corel WordPerfect";
        /// <summary>
        /// The spaces on both sides make it match TA as a separate keyword in a Word field code,
        /// not the letters TA inside a longer word.
        /// </summary>
        public const string WordMarkForToaField = " TA ";
        /// <summary>
        /// Sizes in inches; the newer flag images are .19 square, slightly larger than the .17
        /// square images.
        /// </summary>
        public const float IMAGE_HEIGHT_INCHES = .17f;
        public const float IMAGE_WIDTH_INCHES = .17f;
        public const float NEW_FLAGS_HEIGHT_INCHES = .19f;
        public const float NEW_FLAGS_WIDTH_INCHES = .19f;
        public const int CODE_FOOTNOTE = 215;
        public const int CODE_FONT = 6868;
        public const int CODE_LEFTAB = 4576;
        public const int CODE_TEMP_HRT = 185;
        public const int CODE_HD_CENTER_ON_MARG = 16608;
        public const int CODE_LINE_BREAK = 188;
        public const int CODE_HD_LEFT_IND = 12512;
        public const int CODE_HD_LEFT_RIGHT_IND = 14560;
        public const int CODE_SOFT_HYPHEN = 131; 
        public const short CODE_FOOTNOTEREF = 221;
        public const int CODE_STYLE_BEG = 1757;
        public const short CODE_ENDNOTE = 727;
        public const int CODE_IMAGE_HEIGHT = 160;
        public const int CODE_IMAGE_WIDTH = 160;
        public const short CODE_VADV = 1492;
        public const int CODE_RgtMarAdj = 3539;
        public const int CODE_LftMarAdj = 3283;
        public const int CODE_SRt = 207;
        public const int CODE_HRt = 204;
        public const int CODE_Bookmark = 9684;
        public const int CODE_DORM_HRT = 135;
        public const int CODE_SRtSPg = 205;
        public const int CODE_HRtSPg = 202;
        public const int CODE_HPg = 199;
        public const int CODE_TBL_OFF = 191;
        public const int CODE_TBL_OFF_SCOL = 190;
        public const int CODE_TBL_OFF_SPG = 189;
        /// <summary>
        /// Holds 9684, the same value as CODE_Bookmark, so a value test cannot tell these two codes
        /// apart.
        /// </summary>
        public const int CODE_TBL_OFF_12 = 9684;
        public const string RedUFlag = "U_icon_sm.png";
        public const int NoOfWordHyperLink = 17;
        /// <summary>
        /// Tab leader style names held as const strings in a struct that has no instance members.
        /// </summary>
        public struct TabLeader
        {
            public const string dots = "dots";
            public const string dashes = "dashes";
            public const string underscores = "underscores";
            public const string none = "none";
        }
    }
}
