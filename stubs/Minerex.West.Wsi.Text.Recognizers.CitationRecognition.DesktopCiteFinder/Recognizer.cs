// Stand-in for the recognition rules of the West citation recognizer (DesktopCiteFinder COM server): finds full
// citations (reporter with parallels, pin pages, court and date; codes; rules), their duplicates and the short forms
// (volume-publication-at, Id., supra, infra), and keeps those the session options ask for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum;

namespace Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder
{
    internal sealed class Recognizer
    {
        private const string Party = @"[A-Z][\w.'&-]*(?:\s+(?:[A-Z][\w.'&-]*|of|the|and|&|for|ex\s+rel\.))*";
        private const string PinPage = @"\d+(?:[-–]\d+)?";

        // Case name ending right before a reporter citation: "Brown v. Board of Education, ", "In re Gault, ".
        private static readonly Regex CaseName = new Regex(
            @"(?<t>(?:In\s+re|Ex\s+parte)\s+" + Party + @"|(?!(?:See|Cf|Accord|But|Compare|Also|In)\b)" + Party + @"\s+v\.\s+" + Party + @"),?\s+$");
        // One-word case name before a short form: "Brown, 347 U.S. at 495".
        private static readonly Regex ShortName = new Regex(@"(?<![\w.'&-])(?<t>[A-Z][\w'&-]*),\s+$");
        private static readonly Regex Pin = new Regex(@"\G,?\s+(?<pin>" + PinPage + @")(?![\w])(?!\s+[A-Z])");
        private static readonly Regex Paren = new Regex(
            @"\G\s*\((?<court>[^()]*?),?\s*(?<date>(?:(?:Jan|Feb|Mar|Apr|May|June?|July?|Aug|Sept?|Oct|Nov|Dec)\.?\s+\d{1,2},?\s+)?\d{4})\)");
        private static readonly Regex EtSeq = new Regex(@"\G\s+et\s+seq\.");
        private static readonly Regex HereInAfter = new Regex(@"\G\s*\[hereinafter\s+(?<h>[^\]]+)\]");
        // Subsequent history; the phrase belongs to the citation before it, the next citation is found on its own.
        private static readonly Regex History = new Regex(
            @"\G,?\s*(?<p>(?:aff|rev)['’][dg]|cert\.\s+(?:denied|granted)|vacated|overruled)(?:\s+(?:in\s+part|on\s+other\s+grounds))?,?\s+(?=[\d_\[A-Z])");
        private static readonly Regex Id = new Regex(@"(?<![\w.])[Ii]d\.(?:,?\s+at\s+(?<at>" + PinPage + "))?");
        private static readonly Regex SupraInfra = new Regex(
            @"(?<![\w.'&-])(?<t>[A-Z][\w'&-]*),?\s+(?<f>supra|infra)(?!\w)(?:,?\s+note\s+\d+)?(?:,?\s+at\s+(?<at>" + PinPage + "))?");

        private readonly PublicationTable table;
        private readonly IWestGroupCiteFinderOptions4 options;

        public Recognizer(PublicationTable table, IWestGroupCiteFinderOptions4 options)
        {
            this.table = table;
            this.options = options;
        }

        /// <summary>
        /// The citations of the text that the options ask for, in text order, numbered from 1.
        /// </summary>
        public List<Citation> Recognize(string text)
        {
            var found = new List<Citation>();
            for (Match m = table.Anchor.Match(text); m.Success; m = table.Anchor.Match(text, found[found.Count - 1].End + 1))
            {
                found.Add(Full(text, m, found.Count > 0 ? found[found.Count - 1].End + 1 : 0));
            }
            foreach (Match m in Id.Matches(text).Cast<Match>().Concat(SupraInfra.Matches(text).Cast<Match>()))
            {
                if (!found.Any(f => m.Index <= f.End && f.Start < m.Index + m.Length))
                {
                    found.Add(new Citation
                    {
                        Start = m.Index,
                        End = m.Index + m.Length - 1,
                        CiteText = m.Value,
                        Title = m.Groups["t"].Value,
                        Form = !m.Groups["f"].Success ? wgId : m.Groups["f"].Value == "supra" ? wgSupra : wgInfra,
                        At = m.Groups["at"].Value
                    });
                }
            }
            found.Sort((a, b) => a.Start.CompareTo(b.Start));
            Resolve(found);

            var depth = new int[text.Length + 1];
            for (int i = 0; i < text.Length; i++)
            {
                depth[i + 1] = Math.Max(0, depth[i] + (text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0));
            }
            var wanted = found.Where(c => Wanted(c, depth[c.Start])).ToList();
            for (int i = 0; i < wanted.Count; i++)
            {
                wanted[i].CiteNumber = i + 1;
            }
            return wanted;
        }

        /// <summary>
        /// A citation from its publication match: parallels and pin pages after a reporter's page, "et seq." after a
        /// section, then the parenthetical (court and date), [hereinafter name] and a history phrase, and the case
        /// name before it (not reaching back into the previous citation).
        /// </summary>
        private Citation Full(string text, Match m, int previousEnd)
        {
            Group pub = m.Groups["pub"];
            var first = new PubRef
            {
                Pub = table.Find(pub.Value),
                Volume = m.Groups["vol"].Value,
                Page = m.Groups["sec"].Success ? m.Groups["num"].Value : m.Groups["page"].Value,
                Pin = m.Groups["at"].Value
            };
            var c = new Citation
            {
                Start = m.Index,
                Form = m.Groups["at"].Success ? wgShortForm : wgCitationForm,
                Category = first.Pub.Category,
                Jurisdiction = first.Pub.Jurisdiction,
                Link = first.Link
            };
            c.Pubs.Add(first);
            int end = m.Index + m.Length;
            bool full = c.Form == wgCitationForm;
            while (full && first.Pub.Kind == PubKind.Reporter)
            {
                Match p = table.Parallel.Match(text, end), pin = Pin.Match(text, end);
                if (p.Success)
                {
                    c.Pubs.Add(new PubRef { Pub = table.Find(p.Groups["pub"].Value), Volume = p.Groups["vol"].Value, Page = p.Groups["page"].Value });
                }
                else if (pin.Success && c.Pubs[c.Pubs.Count - 1].Pin.Length == 0)
                {
                    c.Pubs[c.Pubs.Count - 1].Pin = pin.Groups["pin"].Value;
                    p = pin;
                }
                else
                {
                    break;
                }
                end = p.Index + p.Length;
            }
            Match x = first.Pub.Kind == PubKind.Section ? EtSeq.Match(text, end) : Match.Empty;
            end = x.Success ? x.Index + x.Length : end;
            if (full)
            {
                if ((x = Paren.Match(text, end)).Success)
                {
                    c.Court = x.Groups["court"].Value.Trim();
                    c.Date = x.Groups["date"].Value;
                    end = x.Index + x.Length;
                }
                if ((x = HereInAfter.Match(text, end)).Success)
                {
                    c.HereInAfter = x.Groups["h"].Value.Trim();
                    end = x.Index + x.Length;
                }
                if ((x = History.Match(text, end)).Success)
                {
                    c.ExplanatoryPhrase = x.Groups["p"].Value;
                }
            }
            if (first.Pub.Kind == PubKind.Reporter)
            {
                int from = Math.Max(previousEnd, c.Start - 200);
                Match t = (full ? CaseName : ShortName).Match(text.Substring(from, c.Start - from));
                if (t.Success)
                {
                    c.Title = t.Groups["t"].Value;
                    c.Start = from + t.Index;
                }
            }
            c.End = end - 1;
            c.CiteText = text.Substring(c.Start, end - c.Start);
            c.PrePublicationText = text.Substring(c.Start, pub.Index - c.Start).Trim();
            c.PostPublicationText = text.Substring(pub.Index + pub.Length, end - pub.Index - pub.Length).Trim();
            c.ProForma = c.Pubs.Any(r => r.Volume.StartsWith("_") || r.Page.StartsWith("_"));
            return c;
        }

        /// <summary>
        /// Marks repeated full citations as duplicates and points each short form at its authority: a short form at
        /// the nearest earlier citation with the same volume and publication, Id. at the citation just before it,
        /// supra at the nearest earlier and infra at the nearest later full citation whose case name holds the word.
        /// A short form without authority keeps its own text and no category.
        /// </summary>
        private static void Resolve(List<Citation> found)
        {
            for (int i = 0; i < found.Count; i++)
            {
                Citation c = found[i];
                Func<Citation, bool> named = f => f.Form != wgShortForm && f.Form != wgId && f.Form != wgSupra
                    && f.Form != wgInfra && (f.HereInAfter == c.Title || f.Title.Split(' ').Contains(c.Title));
                Citation authority = null;
                int index = 0;
                switch (c.Form)
                {
                    case wgCitationForm:
                        Citation same = found.Take(i).FirstOrDefault(f => f.Form == wgCitationForm && f.Pubs[0].Link == c.Pubs[0].Link);
                        if (same != null)
                        {
                            c.Form = wgDuplicateCitationForm;
                            c.MatchText = same.CiteText;
                            c.MatchParallelIndex = 0;
                        }
                        continue;
                    case wgShortForm:
                        for (int j = i - 1; j >= 0 && authority == null; j--)
                        {
                            index = found[j].Form == wgCitationForm || found[j].Form == wgDuplicateCitationForm
                                ? found[j].Pubs.FindIndex(r => r.Pub == c.Pubs[0].Pub && r.Volume == c.Pubs[0].Volume) : -1;
                            authority = index >= 0 ? found[j] : null;
                        }
                        index = Math.Max(index, 0);
                        break;
                    case wgId:
                        authority = i > 0 && found[i - 1].Pubs.Count > 0 ? found[i - 1] : null;
                        break;
                    case wgSupra:
                        authority = found.Take(i).LastOrDefault(named);
                        break;
                    case wgInfra:
                        authority = found.Skip(i + 1).FirstOrDefault(named);
                        break;
                }
                if (authority != null)
                {
                    c.Refer(authority, index, c.Form == wgShortForm ? c.Pubs[0].Pin : c.At);
                }
            }
        }

        private bool Wanted(Citation c, int parenDepth)
        {
            if ((c.ProForma && options.FindProformaCites == 0) || (parenDepth > 0 && options.FindCitesInParens == 0))
            {
                return false;
            }
            if (c.Form != wgCitationForm && c.Form != wgDuplicateCitationForm && options.FindShortForms == 0)
            {
                return false;
            }
            switch (c.Category)
            {
                case wgPublicationCategoryEnum.wgLaw: return options.FindCaselaw != 0;
                case wgPublicationCategoryEnum.wgStatutes: return options.FindStatutes != 0;
                case wgPublicationCategoryEnum.wgRegulations: return options.FindRegulations != 0;
                case wgPublicationCategoryEnum.wgCourtRules: return options.FindCourtRules != 0;
                case wgPublicationCategoryEnum.wgLawReviewAndJournals: return options.FindLawReviewsAndJournals != 0;
                case wgPublicationCategoryEnum.wgAdmin: return options.FindAdmins != 0;
            }
            return true;
        }
    }
}
