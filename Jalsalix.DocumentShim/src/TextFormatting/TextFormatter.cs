using Jalsalix.DocumentShim.DocumentObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalsalix.DocumentShim.TextFormatting
{
    /// <summary>
    /// Used for writing HTML formatting and reading formatted HTML strings.
    /// </summary>
    /// <example>
    /// For writing HTML formatting to text (e.g. `ApplyFormattingSteps`):
    /// 
    /// documentBookmarkInsertion.Text = "This is my [b]bold[/b] text";
    /// 
    /// var textFormatter = new TextFormatter();
    /// var steps = textFormatter.GetFormattingSteps("[i]This [b]is my [u]bold[/u][/b] italic[/i] text.");
    /// 
    /// textFormatter.ApplyFormattingSteps(documentBookmarkInsertion, steps.ToList());
    /// 
    /// For reading HTML formatting (e.g. `GetMetadataFromBookmark`)
    /// 
    /// var textFormatter = new TextFormatter();
    /// var subRange = _parent.GetRange(bookmark.Start, bookmark.End, bookmark.Source, 1);
    /// var formattingSteps = textFormatter.GetFormattingSteps(subRange).ToList();
    /// subRange.Text = textFormatter.ConvertToHtml(formattingSteps, subRange);
    /// </example>
    /// <remarks>
    /// Context: Desired functionality with inability to provide in-memory text buffer
    /// </remarks>
    public class TextFormatter : ITextFormatter
    {
        private readonly IDomOperations ops;

        #region Tokens
        /// <summary>
        /// The formatting tokens, keyed by their token type.
        /// </summary>
        public readonly Dictionary<Type, FormattingToken> Tokens = new Dictionary<Type, FormattingToken>
        {
            {typeof(BoldHtmlFormattingToken), new BoldHtmlFormattingToken()},
            {typeof(ItalicHtmlFormattingToken), new ItalicHtmlFormattingToken()},
            {typeof(UnderlineHtmlFormattingToken), new UnderlineHtmlFormattingToken()},
            {typeof(SmallCapsHtmlFormattingToken), new SmallCapsHtmlFormattingToken()}
        };
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Initializes a new instance of the <see cref="TextFormatter"/> class.
        /// </summary>
        public TextFormatter()
        {
            // With no ops, ApplyFormattingSteps and the range overload of GetFormattingSteps throw
            // NullReferenceException. Only the string-based members work.
            this.ops = null;
        }

        public TextFormatter(IDomOperations ops)
        {
            this.ops = ops;
        }

        /// <summary>
        /// Applies the formatting steps.
        /// </summary>
        /// <param name="parentRange">The parent range.</param>
        /// <param name="steps">The steps.</param>
        /// <param name="color">The color.</param>
        /// <param name="formatHiddenText">Always format HIDDEN text (e.g. if this text was explicitly configured to through setup or the UI...)</param>
        /// <param name="bookmarkId">The id of the parent bookmark (if the range is a child of a bookmark), otherwise empty</param>
        /// <param name="preserveBold">Whether bold formatting is kept when the parent range formatting is reset.</param>
        public void ApplyFormattingSteps(JalsalixRange parentRange, List<FormattingStep> steps, string color = null, bool formatHiddenText = false, string bookmarkId = "", bool preserveBold = false)
        {
            // save off the bookmark start as 0 based
            int initialStart = parentRange.Start;

            // clear out the formatting of the parent range -- needed so that the parent bookmark does not intermix in formatting.
            ops.ResetRangeFormatting(parentRange, preserveBold);
            // attempt to get the font color
            var initialColor = parentRange.FontColor;

            // get a range 1 character ahead of this range and set the font and font size (we do this in order to make the
            // font and font size of this range match the character preceding the bookmark start)
            if (initialStart > 0)
            {
                // The guard above ensures initialStart is at least 1 here, so this always picks
                // the character just before the range.
                var subPosition = initialStart > 0 ? initialStart - 1 : initialStart;
                var subrange = ops.GetRange(subPosition, subPosition + 1, parentRange.Location, parentRange.LocationIndex);
                parentRange.FontName = subrange.FontName;
                parentRange.FontSize = subrange.FontSize;
                // The preceding character's color replaces the range's own color. It is what
                // "UsePreviousColor" applies below.
                initialColor = subrange.FontColor;
            }

            // if the color is supplied then set it on the parent range (note this will later get overridden when we walk through the formatting steps)
            if (color != null && !color.Equals(Constants.KeepTextColor))
            {
                // "KeepTextColor" and a null color both leave the color as it was after the reset.
                parentRange.FontColor = color.Equals(Constants.UsePreviousColor) ? initialColor : color;
            }

            // sets the font and font size on the parent bookmark
            ops.SetRangeFont(parentRange);

            // walk through each formatting step
            foreach (var step in steps)
            {
                // if the step fits within the bounds of the parent bookmark
                if (parentRange.Start <= step.PositionStart + initialStart &&
                    parentRange.Start <= step.PositionEnd + initialStart &&
                    parentRange.End >= step.PositionStart + initialStart &&
                    parentRange.End >= step.PositionEnd + initialStart)
                {
                    // The token's direct formatting is set first, and then ops records the token
                    // on the same subrange.
                    JalsalixRange inner;

                    //this was put this in place to allow formatting of hidden text.  Used in the Table of Citations/Authorities but might be useful in other areas.
                    //the problem is if we call parentRange.getSubrange(...) to format text that has the hidden (vanished field set to true), then there is a chance that the formatting will be messed up.
                    //this ends up being the case when 2 JalsalixRange objects occupy the exact same location.
                    if (formatHiddenText)
                    {
                        //this should mean that the call to GetRange(...) will never be able to recognize the parent when it is compared to existing ranges...that means we should always get a brand new object here.
                        inner = ops.GetRange(step.PositionStart + initialStart, step.PositionEnd + initialStart, parentRange.Location, parentRange.LocationIndex);
                    }
                    else
                    {
                        // get a sub range from the parent range based upon these offsets...note that we pass in the parent id so that the child
                        // will have the parent id set correctly.
                        inner = ops.GetSubrangeByOffsetAndLength(parentRange, step.PositionStart, (step.PositionEnd - step.PositionStart), false, false, bookmarkId);
                    }

                    // sets the font styling based upon the formatting token (this is done as both a direct formatting effect as well as a hook back to our ability to recognize these
                    // formatting options upon a save of our document vault docs...)
                    if (step.FormattingToken is ItalicHtmlFormattingToken)
                    {
                        inner.Italic = true;
                    }
                    else if (step.FormattingToken is UnderlineHtmlFormattingToken)
                    {
                        inner.Underline = JalsalixUnderline.Single;
                    }
                    else if (step.FormattingToken is BoldHtmlFormattingToken)
                    {
                        inner.Bold = true;
                    }
                    else if (step.FormattingToken is SmallCapsHtmlFormattingToken)
                    {
                        inner.SmallCaps = true;
                    }

                    // set the text formatting token (here we again handle the hook back to saving our transformed formatted document vault docs...)
                    ops.SetRangeTextFormatting(inner, step.FormattingToken);
                }
            }
        }

        /// <summary>
        /// Gets the formatting steps for a given range - note that this method will take overlapping bookmark text into AND will intermingle the
        /// resultant formatting steps (that is to say that if you have an underline formatting request then it will create regeardless of whether
        /// or not the [u] and [/u] flags are wrapped around the bookmark text)
        /// </summary>
        /// <param name="jalsalixRange">The JalsalixRange.</param>
        public IEnumerable<FormattingStep> GetFormattingSteps(JalsalixRange jalsalixRange)
        {
            // A non-null result from ops short-circuits the scan below. The per-character reading
            // is used only when ops returns null.
            var formattingSteps = ops.GetFormattingSteps(jalsalixRange.Start, jalsalixRange.End, jalsalixRange);

            if (formattingSteps != null)
                return formattingSteps;
            // create the list of formatting steps that we need to return
            var steps = new List<FormattingStep>();

            // creation a bunch of holders for the different kinds of formatting steps that are possible
            FormattingStep boldStep = null;
            FormattingStep italicStep = null;
            FormattingStep underlineStep = null;
            FormattingStep smallCapsStep = null;

            // calculate the ending index
            var end = jalsalixRange.End - jalsalixRange.Start > jalsalixRange.Text.Length ? jalsalixRange.Text.Length : jalsalixRange.End - jalsalixRange.Start;

            // go through all of the different positions within the step to see what formatting is set on the range
            for (var index = 0; index < end; index++)
            {
                // get a 1 range subrange...
                var inner = ops.GetRange(jalsalixRange.Start + index, jalsalixRange.Start + index + 1, jalsalixRange.Location, jalsalixRange.LocationIndex);

                ResolveFormattingStep(inner.Italic, ref italicStep, typeof(ItalicHtmlFormattingToken), index, steps);
                // Any underline style other than None counts as underlined. On read-back every
                // style becomes one underline token.
                ResolveFormattingStep(!inner.Underline.Equals(JalsalixUnderline.None), ref underlineStep, typeof(UnderlineHtmlFormattingToken), index, steps);
                ResolveFormattingStep(inner.Bold, ref boldStep, typeof(BoldHtmlFormattingToken), index, steps);
                ResolveFormattingStep(inner.SmallCaps, ref smallCapsStep, typeof(SmallCapsHtmlFormattingToken), index, steps);
            }

            // add formatting steps not yet processed from the outer range
            steps.AddRange(new[] { italicStep, underlineStep, boldStep, smallCapsStep }.Where(step => step != null));

            // done
            return steps;
        }

        /// <summary>
        /// Resolves a formatting step.
        /// </summary>
        /// <param name="isFormatted">if set to <c>true</c> [is formatted].</param>
        /// <param name="formattingStep">The formatting step.</param>
        /// <param name="typeOfFormattingStep">The type of formatting step.</param>
        /// <param name="charIndex">Index of the character.</param>
        /// <param name="formattingStepsList">The formatting steps list.</param>
        private void ResolveFormattingStep(bool isFormatted, ref FormattingStep formattingStep, Type typeOfFormattingStep, int charIndex, IList<FormattingStep> formattingStepsList)
        {
            // format if needed "on"
            if (isFormatted)
            {
                // this indicates that the formatting step is already in formation and that this character is the latest character in the formatting step.
                if (formattingStep != null)
                {
                    // Runs grow one character at a time and PositionEnd stays exclusive. Example:
                    // formatted chars 3 and 4 give a step from 3 to 5.
                    formattingStep.PositionEnd += 1;
                }
                // otherwise it is a new formatting step and needs to start
                else
                {
                    // The shared token instance from Tokens is reused, so the Type key must exist
                    // in Tokens or a KeyNotFoundException is thrown.
                    formattingStep = new FormattingStep
                    {
                        FormattingToken = Tokens[typeOfFormattingStep],
                        PositionStart = charIndex,
                        PositionEnd = charIndex + 1
                    };
                }
            }
            // format "off"
            else if (formattingStep != null)
            {
                // add the step to the list of steps (we need to do this because if this formatting doesn't start in the first character then
                // the intermingling that we are doing later need to know that this formatting step does not begin as the first step inside the parent.
                formattingStepsList.Add(formattingStep);

                // reset the formatting step.
                formattingStep = null;
            }
        }

        /// <summary>
        /// Converts to HTML.
        /// </summary>
        /// <param name="steps">The steps.</param>
        /// <param name="jalsalixRange">The JalsalixRange.</param>
        /// <returns></returns>
        public string ConvertToHtml(List<FormattingStep> steps, JalsalixRange jalsalixRange)
        {
            //if there are no steps then just return the text in the range
            if (steps.Count <= 0)
            {
                // With no steps the text comes back unchanged with no tags, and steps are not
                // touched.
                return jalsalixRange.Text;
            }

            // create a Stringbuilder to store the return statement
            StringBuilder convertedText = new StringBuilder();
            Stack<FormattingToken> prevCharStack = new Stack<FormattingToken>();
            List<FormattingToken> reverseSteps = new List<FormattingToken>();
            List<FormattingToken> currCharStack = new List<FormattingToken>();
            List<FormattingStep> toRemove = new List<FormattingStep>();

            // loop the range character by character
            for (int i = 0; i < jalsalixRange.Text.Length; i++)
            {
                currCharStack.Clear();
                reverseSteps.Clear();
                toRemove.Clear();

                // loop the steps to find which ones are used in this character
                foreach (var step in steps.ToArray())
                {
                    // A step covers characters PositionStart to PositionEnd - 1. The All check
                    // stops a second step of the same kind from adding a duplicate token for one
                    // character.
                    if (step.PositionStart <= i && step.PositionEnd - 1 >= i && currCharStack.All(x => step.FormattingToken.OpenToken != x.OpenToken))
                    {
                        currCharStack.Add(step.FormattingToken);
                    }
                    // Steps whose range ends before this character are removed from the caller's
                    // list. The list passed in is changed, and a spent step is never matched
                    // again.
                    if (step.PositionEnd - 1 < i)
                    {
                        toRemove.Add(step);
                    }
                }

                // remove closed steps
                steps.RemoveAll(toRemove.Contains);

                // add all the steps that need to be closed in reverse order
                reverseSteps.AddRange(prevCharStack.Where(prev => currCharStack.Any(curr => curr.OpenToken == prev.OpenToken)).Reverse());
                // remove closed steps from current stack
                currCharStack.RemoveAll(curr => prevCharStack.Any(prev => prev.OpenToken == curr.OpenToken));
                // add new steps to the call stack
                reverseSteps.AddRange(currCharStack);
                // replace current call stack by all formatting steps for this character
                currCharStack.Clear();
                currCharStack.AddRange(reverseSteps);

                IList<FormattingToken> notClosedCharStack = new List<FormattingToken>();

                // Popping goes from the innermost open tag outwards. A tag that must close forces
                // every tag held inside it to close first, which keeps tags nested properly.
                while (prevCharStack.Count > 0)
                {
                    var prevStep = prevCharStack.Pop();

                    // Check if the current charstack contains the opposite step of the previous character,
                    // then we're at the close of the open format
                    if (currCharStack.All(x => x.CloseToken != prevStep.CloseToken))
                    {
                        // Add the current step (might be multiple close tokens because of different formats)
                        convertedText.Append(string.Join(string.Empty, notClosedCharStack.Select(x => x.CloseToken)) + prevStep.CloseToken);
                        // Clear all steps
                        notClosedCharStack.Clear();
                    }
                    else
                    {
                        // Add step so we can add it later
                        notClosedCharStack.Add(prevStep);
                    }
                }

                // Add the remaining steps if it's not closed in the stack (it will be closed later on..
                var charStackToAdd = currCharStack.Where(x => notClosedCharStack.All(closed => closed.OpenToken != x.OpenToken));

                // add start token (start tags are added after any closing tags to ensure correct HTML when ending this tag)
                convertedText.Append(string.Join(string.Empty, charStackToAdd.Select(x => x.OpenToken)));
                // add char
                convertedText.Append(jalsalixRange.Text[i]);
                // Fill the prev char stack with the remaining char stack (pop will do it in the correct order because of the stack)
                prevCharStack = new Stack<FormattingToken>(currCharStack);
            }

            //close any open tags at the end of the string
            convertedText.Append(string.Join("", prevCharStack.Select(x => x.CloseToken).ToArray()));
            return convertedText.ToString();
        }

        public IEnumerable<FormattingStep> GetFormattingSteps(string someTextToFormat)
        {
            // One parse runs per token kind, so steps come grouped by kind and not in document
            // order. Overlapping kinds produce steps that overlap.
            return Tokens.SelectMany(t =>
            {
                // All other token kinds are stripped before parsing, so the positions of this
                // token kind are measured against text without any other tags.
                var cleanText = StripFormattingTokens(someTextToFormat, t.Value);
                return Parse(cleanText, t.Value);
            });
        }

        /// <summary>
        /// A simple framework for stripping formatting from text.
        /// </summary>
        /// <param name="someTextToStrip">Some text to strip.</param>
        /// <param name="tokenToInclude">A particular formatting token we want to leave alone (not remove)</param>
        /// <returns></returns>
        public string StripFormattingTokens(string someTextToStrip, FormattingToken tokenToInclude = null)
        {
            // A NullFormattingToken has no key in Tokens, so by default every registered token
            // kind is removed.
            tokenToInclude = tokenToInclude ?? new NullFormattingToken();

            // assume the user wants all formatting tokens removed
            var cleansedString = someTextToStrip;
            // Plain string Replace removes every occurrence, whether or not the tags are balanced.
            foreach (var token in Tokens.Where(t => !t.Key.Equals(tokenToInclude.GetType())))
            {
                // remove the open and close tokens of this formatting type
                cleansedString = cleansedString.Replace(token.Value.OpenToken, string.Empty).Replace(token.Value.CloseToken, string.Empty);
            }
            return cleansedString;
        }
        #endregion

        #region Private Member Functions
        /// <summary>
        /// The parser method used for parsing formatting information out of any given string.
        /// </summary>
        /// <param name="someTextToFormat">Some text to format.</param>
        /// <param name="formattingToken">The formatting token.</param>
        /// <returns></returns>
        private IEnumerable<FormattingStep> Parse(string someTextToFormat, FormattingToken formattingToken)
        {
            // define our open and close token
            var openTag = formattingToken.OpenToken;
            var closeTag = formattingToken.CloseToken;

            // define the string that we will use to cut off characters once we've parsed through this snippet
            var currentText = someTextToFormat;

            // define a position so we don't have to keep employing the idea of string.indexof to get the position (unique idea gives us more
            // control over the parsing process should we need it)
            var currentPosition = 0;

            // begin the parsing process
            // -- this code is repeated as we find formatting tokens within the text to the point where we can no longer find any
            while (currentText.Contains(openTag))
            {
                // get the start token position
                var tokenStart = currentText.IndexOf(openTag, StringComparison.Ordinal);

                // get the end token position
                var tokenEnd = currentText.IndexOf(closeTag, StringComparison.Ordinal);

                // create the end position of the current token/start location of the next iteration through the process (note that we explicitly employ the
                // 0 based index so we need to take the length of the close tag into account, i.e. for "[/u]" at position 0 the token spans
                // positions 0-3, which means that the correct position of the start of next text is 4 (0 + the length of the formatting token "[/u]")
                var tokenEndPosition = tokenEnd + closeTag.Length;

                // create the end of the string that we are parsing (meant to represent the last character that is formatted)
                var tokenStringEnd = tokenEnd - openTag.Length;

                // define the combined length of the open and close formatting tokens
                var trimStart = openTag.Length + closeTag.Length;

                // create the formatting step
                var step = new FormattingStep
                {
                    FormattingToken = formattingToken,
                    PositionStart = currentPosition + tokenStart,
                    PositionEnd = currentPosition + tokenStringEnd
                };

                // chop off the already analyzed chars
                currentText = currentText.Substring(tokenEndPosition);
                // Each pass removes one open and one close tag from the text, so the running
                // offset advances by the chars consumed minus both tag lengths. Example:
                // "[b]ab[/b]cd[b]e[/b]" gives 0-2 first, then offset 2, and the second step is
                // 4-5.
                currentPosition = currentPosition + tokenEndPosition - trimStart;

                // done
                yield return step;
            }
        }
        #endregion
    }
}
