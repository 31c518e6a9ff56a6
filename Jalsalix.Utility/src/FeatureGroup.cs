/*
 * Builds the ribbon XML for one group: an opening group element, then the output of each contained
 * Section in ascending SortOrder, then the closing tag. The dictionary keys are not used in the
 * output, only the values. An empty string is returned instead when the group has no Id, no Label
 * and no sections.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace Jalsalix.Utility
{
    public class FeatureGroup : Dictionary<string, Section>
    {
        public string Id { get; set; }
        public string Label { get; set; }
        string groupXmlTemplate = "<group id=\"{0}\" label=\"{1}\">";

        public string ToRibbonXml()
        {
            bool isGroupActive;
            // A group counts as active if it has a non-blank Id or Label; the loop below also
            // marks it active as soon as it holds any section.
            if (!string.IsNullOrWhiteSpace(Id) || !string.IsNullOrWhiteSpace(Label))
            {
                isGroupActive = true;
            }
            else
            {
                isGroupActive = false;
            }

            // Id and Label are XML-escaped so characters such as & or " cannot break the attribute
            // values.
            StringBuilder result = new StringBuilder(string.Format(groupXmlTemplate, SecurityElement.Escape(this.Id), SecurityElement.Escape(this.Label)));

            foreach (var item in this.Values.OrderBy(s => s.SortOrder))
            {
                result.Append(item.ToRibbonXml());
                isGroupActive = true;
            }

            result.Append("</group>");
            if (isGroupActive)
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
