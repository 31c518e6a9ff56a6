// Stand-in for the publication tables of the West citation recognizer (DesktopCiteFinder COM server): a small table of
// national publications built in, plus the local jurisdiction files and the link product named in the session options.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder
{
    // How a publication is cited: volume publication page, [title] publication § section, or publication number.
    internal enum PubKind
    {
        Reporter,
        Section,
        Number
    }

    internal sealed class Publication
    {
        public string Abbreviation;
        public string DisplayName;
        public PubKind Kind;
        public wgPublicationCategoryEnum Category;
        public wgPublicationJurisdictionEnum Jurisdiction;
        public bool West;
        public bool UserDefined;
    }

    /// <summary>
    /// The publications of one session and the patterns built from them. Lines read
    /// "abbreviation|kind|category|jurisdiction|display name|west|product" ('#' starts a comment); a line with a
    /// product is used only when the session's link product has that name.
    /// </summary>
    internal sealed class PublicationTable
    {
        private const string BuiltIn = @"
U.S.|reporter|law|federal|United States Reports|0
S. Ct.|reporter|law|federal|Supreme Court Reporter|1
L. Ed.|reporter|law|federal|Lawyers' Edition|0
L. Ed. 2d|reporter|law|federal|Lawyers' Edition, Second Series|0
F.|reporter|law|federal|Federal Reporter|1
F.2d|reporter|law|federal|Federal Reporter, Second Series|1
F.3d|reporter|law|federal|Federal Reporter, Third Series|1
F. Supp.|reporter|law|federal|Federal Supplement|1
F. Supp. 2d|reporter|law|federal|Federal Supplement, Second Series|1
F. App'x|reporter|law|federal|Federal Appendix|1
B.R.|reporter|law|federal|Bankruptcy Reporter|1
A.3d|reporter|law|state|Atlantic Reporter, Third Series|1
N.E.2d|reporter|law|state|North Eastern Reporter, Second Series|1
N.W.2d|reporter|law|state|North Western Reporter, Second Series|1
P.3d|reporter|law|state|Pacific Reporter, Third Series|1
S.E.2d|reporter|law|state|South Eastern Reporter, Second Series|1
So. 3d|reporter|law|state|Southern Reporter, Third Series|1
S.W.3d|reporter|law|state|South Western Reporter, Third Series|1
U.S.C.|section|statute|federal|United States Code|0
U.S.C.A.|section|statute|federal|United States Code Annotated|1
C.F.R.|section|regulation|federal|Code of Federal Regulations|0
Fed. Reg.|reporter|regulation|federal|Federal Register|0
Fed. R. Civ. P.|number|courtrule|federal|Federal Rules of Civil Procedure|0
Fed. R. Crim. P.|number|courtrule|federal|Federal Rules of Criminal Procedure|0
Fed. R. Evid.|number|courtrule|federal|Federal Rules of Evidence|0
Harv. L. Rev.|reporter|journal|federal|Harvard Law Review|0
Yale L.J.|reporter|journal|federal|Yale Law Journal|0
Colum. L. Rev.|reporter|journal|federal|Columbia Law Review|0
N.L.R.B.|reporter|admin|federal|Decisions and Orders of the National Labor Relations Board|0
I. & N. Dec.|reporter|admin|federal|Administrative Decisions under Immigration and Nationality Laws|0
S.C.R.|reporter|law|federal|Canada Supreme Court Reports|0|CiteLinkCanada
D.L.R. (4th)|reporter|law|state|Dominion Law Reports, Fourth Series|0|CiteLinkCanada
O.R. (3d)|reporter|law|state|Ontario Reports, Third Series|0|CiteLinkCanada
";

        // Category names of the table, in the order of wgPublicationCategoryEnum.
        private static readonly string[] Categories = { "", "law", "statute", "regulation", "courtrule", "journal", "admin" };
        private const string Page = @"(?:\d+(?:\([a-z0-9]+\))*|_{2,})";
        private const string Section = @"(?:§§?|[Ss]ections?|[Ss]ecs?\.)\s*(?<num>[\dA-Za-z]+(?:[.\-–:][\dA-Za-z]+)*(?:\([\w]+\))*)";

        private static readonly ConcurrentDictionary<string, PublicationTable> Tables = new ConcurrentDictionary<string, PublicationTable>();

        // Names and aliases, without white space, to their publication.
        private readonly Dictionary<string, Publication> byName = new Dictionary<string, Publication>();

        // Any citation built on a publication (groups yr, vol, pub, page, at, sec with num), and one parallel after a page.
        public readonly Regex Anchor;
        public readonly Regex Parallel;

        private PublicationTable(string productName, string pubsFile, string abbrvFile)
        {
            Load(BuiltIn.Split('\n'), false, productName);
            if (!string.IsNullOrEmpty(pubsFile))
            {
                Load(File.ReadAllLines(Locate(pubsFile)), true, productName);
            }
            if (!string.IsNullOrEmpty(abbrvFile))
            {
                foreach (var f in ReadFields(File.ReadAllLines(Locate(abbrvFile))))
                {
                    Publication pub;
                    if (f.Length > 1 && byName.TryGetValue(Squash(f[1]), out pub))
                    {
                        byName[Squash(f[0])] = pub;
                    }
                }
            }
            string rep = Names(PubKind.Reporter), sec = Names(PubKind.Section), num = Names(PubKind.Number);
            Anchor = new Regex(
                @"(?<![\w.])(?:(?:\[(?<yr>\d{4})\]\s+)?(?<vol>\d+|_{2,})\s+(?<pub>" + rep + @")\s+(?:at\s+(?<at>\d+(?:[-–]\d+)?)|(?<page>" + Page + @")))" +
                @"|(?<![\w.])(?:(?<vol>\d+)\s+)?(?<pub>" + sec + @")\s*(?<sec>" + Section + @")" +
                @"|(?<![\w.])(?<pub>" + num + @")\s+(?<page>" + Page + @")(?!\w)");
            Parallel = new Regex(@"\G,?\s+(?<vol>\d+|_{2,})\s+(?<pub>" + rep + @")\s+(?<page>\d+|_{2,})(?!\w)");
        }

        public static PublicationTable Get(string productName, string pubsFile, string abbrvFile)
        {
            return Tables.GetOrAdd(productName + "|" + pubsFile + "|" + abbrvFile, k => new PublicationTable(productName, pubsFile, abbrvFile));
        }

        public Publication Find(string name)
        {
            return byName[Squash(name)];
        }

        private void Load(IEnumerable<string> lines, bool userDefined, string productName)
        {
            foreach (var f in ReadFields(lines))
            {
                if (f.Length > 6 && !string.Equals(f[6], productName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                byName[Squash(f[0])] = new Publication
                {
                    Abbreviation = f[0],
                    Kind = (PubKind)Enum.Parse(typeof(PubKind), f[1], true),
                    Category = (wgPublicationCategoryEnum)Array.IndexOf(Categories, f[2]),
                    Jurisdiction = f[3] == "federal" ? wgPublicationJurisdictionEnum.wgFederal : wgPublicationJurisdictionEnum.wgState,
                    DisplayName = f[4],
                    West = f[5] == "1",
                    UserDefined = userDefined
                };
            }
        }

        private static IEnumerable<string[]> ReadFields(IEnumerable<string> lines)
        {
            return lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|').Select(s => s.Trim()).ToArray());
        }

        private static string Locate(string file)
        {
            return Path.IsPathRooted(file) ? file : Path.Combine(Path.GetDirectoryName(new Uri(typeof(PublicationTable).Assembly.CodeBase).LocalPath), file);
        }

        // The names of one kind as an alternation, longest first, where white space may vary ("F. 3d", "F.3d").
        private string Names(PubKind kind)
        {
            var names = byName.Where(p => p.Value.Kind == kind).Select(p => p.Key).OrderByDescending(n => n.Length);
            var sb = new StringBuilder();
            foreach (var name in names)
            {
                sb.Append(sb.Length > 0 ? "|" : "");
                for (int i = 0; i < name.Length; i++)
                {
                    sb.Append(Regex.Escape(name[i].ToString()));
                    if (i + 1 < name.Length && (name[i] == '.' || char.IsLetter(name[i]) != char.IsLetter(name[i + 1]) || char.IsUpper(name[i + 1])))
                    {
                        sb.Append(@"\s*");
                    }
                }
            }
            return sb.ToString();
        }

        private static string Squash(string name)
        {
            return Regex.Replace(name, @"\s+", "");
        }
    }
}
