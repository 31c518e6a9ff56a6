/*
 * Fetches a file from the first configured source that works, trying the sources in the given
 * order. HTTP and HTTPS sources are downloaded, UNC and local file URIs are opened for reading if
 * the file exists, and any other scheme is skipped. The Retrieved callback gets (true, content
 * stream) for the first success. If every source fails, it gets a single (false, stream) call
 * instead.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    public class FileRetriever : IFileRetriever
    {
        private List<string> downloadUris = new List<string>();

        public FileRetriever(string[] uris)
        {
            downloadUris.AddRange(uris);
        }

        public void Retrieve(Retrieved retrieved)
        {
            // A failed http source is reported only when no later source can be retrieved.
            Stream failure = null;
            foreach (string uri in downloadUris)
            {
                // new Uri throws UriFormatException for a relative path, which leaves Retrieve
                // without calling the callback.
                Uri location = new Uri(uri);
                if (location.Scheme == "http" || location.Scheme == "https")
                {
                    // Http
                    try
                    {
                        HttpWebResponse response = WebRequest.CreateHttp(location.ToString()).GetResponse() as HttpWebResponse;
                        // A non-200 reply that does not throw leaves failure unchanged and moves
                        // on to the next source.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            retrieved(true, response.GetResponseStream());
                            return;
                        }
                    }
                    catch (WebException webEx)
                    {
                        failure = new MemoryStream(Encoding.UTF8.GetBytes(webEx.Message));
                    }
                }
                else if (location.IsUnc)
                {
                    // UNC (Network)
                    string path = location.LocalPath;
                    if (File.Exists(path))
                    {
                        retrieved(true, new FileStream(path, FileMode.Open, FileAccess.Read));
                        return;
                    }
                }
                else if (location.IsFile)
                {
                    // Local path
                    string path = location.LocalPath;
                    if (File.Exists(path))
                    {
                        retrieved(true, new FileStream(path, FileMode.Open, FileAccess.Read));
                        return;
                    }
                }
            }
            // failure holds the last WebException message as UTF-8, or is null when no HTTP source
            // threw.
            retrieved(false, failure);
        }
    }
}
