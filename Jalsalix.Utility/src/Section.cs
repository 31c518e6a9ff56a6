/*
 * Builds the ribbon XML for one section, a dictionary of Feature objects. The only markup it emits
 * is a separator element, written when IncludeSeparator is set and at least one feature is
 * visible; each feature appends an empty string and only marks the section active. An inactive
 * section, with a blank Id and no features, returns an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalsalix.Utility
{
    public class Section : Dictionary<string, Feature>
    {
        public string Id { get; set; }
        public bool IncludeSeparator { get; set; }
        public string GroupId { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// The separator's visibility is bound to a fixed callback name, GetVisibleEnable, and its
        /// id is the section Id.
        /// </summary>
        string separatorXmlTemplate = "<separator id=\"{0}\" getVisible=\"GetVisibleEnable\" />";

        public string ToRibbonXml()
        {
            // Starts active when Id is non-blank; the loop below also makes any section with at
            // least one feature active.
            bool isSectionActive = !string.IsNullOrWhiteSpace(Id);
            StringBuilder result = new StringBuilder();
            if (IncludeSeparator == true)
            {
                if (this.Values.Any(f => f.Visible))
                {
                    result.Append(string.Format(separatorXmlTemplate, this.Id));
                }
            }

            foreach (var item in this.Values.OrderBy(f => f.SortOrder))
            {
                result.Append("");
                isSectionActive = true;
            }

            if (isSectionActive)
            {
                return result.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
