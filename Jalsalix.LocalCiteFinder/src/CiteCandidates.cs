/*
 * Holds the CiteCandidate objects that a finder collects, in insertion order. Add and ClearAll are
 * the only changes made through this class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// This class represents a collection of CiteCandidate objects.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCandidates : MarshalByRefObject
    {

        private System.Collections.Generic.ICollection<CiteCandidate> citeCandidates;

        public CiteCandidates()
        {
            citeCandidates = new System.Collections.ObjectModel.Collection<CiteCandidate>();
        }

        [JsonProperty()]
        public virtual int Count
        {
            get
            {
                return citeCandidates.Count;
            }
        }
        /// <summary>
        /// Returns the field's collection itself, so changes made through it affect Count and the
        /// finder's later results.
        /// </summary>
        [JsonProperty()]
        public virtual System.Collections.Generic.ICollection<CiteCandidate> Items
        {
            get
            {
                return citeCandidates;
            }
        }

        public void Add(CiteCandidate cite)
        {
            citeCandidates.Add(cite);
        }

        public void ClearAll()
        {
            citeCandidates.Clear();
        }
    }
}
