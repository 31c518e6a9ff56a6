/*
 * Normalizes text into plain characters: control characters, special spaces, dashes and curly
 * double quotes are mapped to ASCII equivalents, unit-separator characters are removed with their
 * positions reported, and a trailing run of leader dots followed by a number is cut off. The three
 * public methods all call the private GetCleanText and differ only in whether non-breaking
 * characters are kept, whether '/' becomes a space and whether removed positions are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalsalix.Utility
{
    public static class TextProcessing
    {
        /// <summary>
        /// The removed-character positions are computed but discarded.
        /// </summary>
        public static string GetCleanText(string inputText, bool replaceForwardSlash = false)
        {
            List<int> removedCharacters;
            return GetCleanText(inputText, false, out removedCharacters, replaceForwardSlash);
        }

        public static string GetCleanTextWithMissingCharactersIndex(string inputText, out List<int> removedCharacters, bool replaceForwardSlash = false)
        {
            return GetCleanText(inputText, false, out removedCharacters, replaceForwardSlash);
        }

        public static string GetCleanTextWithNonbreakingChars(string inputText)
        {
            List<int> removedCharacters;
            return GetCleanText(inputText, true, out removedCharacters);
        }

        /// <summary>
        /// inputText must not be null, since Encoding.UTF8.GetBytes throws on null.
        /// </summary>
        private static string GetCleanText(string inputText, bool keepNonbreakingChars, out List<int> removedCharactersIndex, bool replaceForwardSlash = false)
        {
            // The UTF-8 round trip replaces any unpaired surrogate half with U+FFFD, so the array
            // may differ from the input before any mapping runs.
            char[] characters = Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(inputText));

            for (int i=0; i<characters.Length; i++)
            {
                // BEL, line feed, NUL and, if requested, '/' become spaces.
                if (characters[i] == CHAR7 || characters[i] == LF || characters[i] == ((char)0) || (replaceForwardSlash && characters[i] == '/'))
                {
                    characters[i] = SPACE;
                }
                else if (characters[i] == SOH || characters[i] == NAK || characters[i] == STX || characters[i] == FF ||
                    characters[i] == SO || characters[i] == EMSPACE || characters[i] == ENSPACE || characters[i] == VT || 
                    (!keepNonbreakingChars && characters[i] == NBSP))
                {
                    characters[i] = SPACE;
                }
                else if (!keepNonbreakingChars && (characters[i] == EMDASH || characters[i] == ENDASH || characters[i] == RS))
                {
                    characters[i] = DASH;
                }
                else if (characters[i] == CURLY_DOUBLE_QUOTE_OPEN || characters[i] == CURLY_DOUBLE_QUOTE_CLOSE)
                {
                    characters[i] = DOUBLE_QUOTE;
                }
            }

            string strText = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(characters));

            // XML does not allow control characters such as BEL, so removing all of them.

            int index = 0;
            index = strText.IndexOf(CHAR7, index, strText.Length - index);
            while ( index != -1 )
            {
                strText = strText.Remove(index, 1);
                index = strText.IndexOf(CHAR7, index, strText.Length - index);
            }

            removedCharactersIndex = new List<int>();
            // Positions are indexes into the text before the unit separators are removed, e.g.
            // "ab", US, "c", US gives [2, 4] and the result "abc".
            var newContents = Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(strText)).ToList();
            removedCharactersIndex = Enumerable.Range(0, newContents.Count()).Where(i => newContents[i] == US).ToList();

            strText = strText.Replace(US.ToString(), string.Empty);

            // Matches three or more dots followed by digits, commas, apostrophes or spaces; only
            // the first match is checked, and the text is cut at its start when it ends at most 3
            // characters before the end, e.g. "Intro.....12" becomes "Intro".
            Match removeTrailingCaptionOnlyMatchRegex = Regex.Match(strText, @"\.{3,}[\d,' ']+");
            if (removeTrailingCaptionOnlyMatchRegex.Success && strText.Length - (removeTrailingCaptionOnlyMatchRegex.Index + removeTrailingCaptionOnlyMatchRegex.Length) <= 3)
            {
                strText = strText.Substring(0, removeTrailingCaptionOnlyMatchRegex.Index);
            }

            return strText;
        }

        private const char CHAR7 = (char)7;
        private const char LF = (char)10;
        private const char NBSP = (char)160;
        private const char EMDASH = (char)8212;
        private const char ENDASH = (char)8211;
        private const char RS = (char)30;
        private const char CURLY_DOUBLE_QUOTE_OPEN = (char)8220;
        private const char CURLY_DOUBLE_QUOTE_CLOSE = (char)8221;
        private const char DOUBLE_QUOTE = (char)34;
        private const char SOH = (char)1;
        private const char NAK = (char)21;
        private const char US = (char)31;
        private const char SPACE = (char)32;
        private const char DASH = (char)45;
        private const char STX = (char)2;
        private const char FF = (char)12;
        private const char SO = (char)14;
        private const char EMSPACE = (char)8195;
        private const char ENSPACE = (char)8194;
        private const char VT = (char)0x0B;
    }
}
