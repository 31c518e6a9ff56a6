/*
 * Contract for turning text or a range into formatting steps, stripping formatting tokens,
 * applying steps to a range, and converting steps to HTML.
 */
using System.Collections.Generic;
using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim.TextFormatting
{
    public interface ITextFormatter
    {
        IEnumerable<FormattingStep> GetFormattingSteps(string someTextToFormat);
        /// <summary>
        /// tokenToInclude defaults to null.
        /// </summary>
        string StripFormattingTokens(string someTextToStrip, FormattingToken tokenToInclude = null);
        /// <summary>
        /// color defaults to null, bookmarkId to an empty string, and both flags to false.
        /// </summary>
        void ApplyFormattingSteps(JalsalixRange parentRange, List<FormattingStep> formattingSteps, string color = null,
        bool formatHiddenText = false, string bookmarkId = "", bool preserveBold = false);
        IEnumerable<FormattingStep> GetFormattingSteps(JalsalixRange jalsalixRange);

        string ConvertToHtml(List<FormattingStep> formattingSteps, JalsalixRange jalsalixRange);
    }
}
