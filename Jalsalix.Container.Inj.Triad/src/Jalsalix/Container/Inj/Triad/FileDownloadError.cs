/*
 * An exception whose message names the item and every source URI tried.
 */
using System;
using System.Linq;
using System.Text;

namespace Jalsalix.Container.Inj.Triad
{
    public class FileDownloadError : Exception
    {
        public FileDownloadError(string name, string[] downloadUris)
            : base(string.Format("Unable to download {0} from ({1})", name,
                                 downloadUris.Aggregate("", (seed, part) => {
                                     // Joins the sources pairwise: for "a" and "b" the seed goes
                                     // "" to "a" to "a, b". An empty array gives "()".
                                     StringBuilder builder = new StringBuilder(seed);
                                     if (builder.Length > 0) { builder.Append(", "); }
                                     builder.Append(part);
                                     return builder.ToString();
                                 }))) { }
    }
}
