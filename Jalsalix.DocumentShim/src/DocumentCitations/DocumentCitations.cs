/*
 * Plain data classes hold citation lists that Json.NET turns to and from JSON, with each public
 * field under its own name.
 */
using Newtonsoft.Json;
using System;

namespace Jalsalix.DocumentShim.DocumentCitations
{
    [Serializable]
    public class CobaltDraftingCitations
    {
        public CitationList[] CitationList;
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Ignores the instance it is called on and returns a new object parsed from the text.
        /// </summary>
        public CobaltDraftingCitations FromJson(string json)
        {
            return JsonConvert.DeserializeObject<CobaltDraftingCitations>(json);
        }
    }

    [Serializable]
    public class EligibleCitation
    {
        public string FormattedText;
        public string SuggestionType;
    }

    [Serializable]
    public class CitationList
    {
        public string CiteId;
        public string SequenceNumber;
        public EligibleCitation[] EligibleCitations;
        /// <summary>
        /// Typed as object, so Json.NET fills it with whatever JSON value arrives.
        /// </summary>
        public object SelectedCitation;
        public string BookmarkId;
        public object Offset;
        public object Length;
        public string VerificationStatus;
    }
}
