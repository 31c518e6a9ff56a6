/*
 * Downloads an image from a URL into a per-user folder under LocalApplicationData and returns the
 * local file path. GetLocalPathFileNameFromURL builds that path from the last URL segment and
 * creates the folder first. A file that already exists at that path is reused without downloading
 * again, and any exception along the way yields an empty string instead of a path.
 */
using System;
using System.IO;
using System.Net;

namespace Jalsalix.Utility
{
    public class ImageManager : IImageManager
    {
        public virtual string SaveImageFromURL(string imageURL)
        {
            string fileName = string.Empty;

            try
            {
                fileName = GetLocalPathFileNameFromURL(imageURL);

                // Because the cache key is only the file name, two URLs ending in the same segment
                // share one file, and a cached file is never refreshed.
                if (!File.Exists(fileName))
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(imageURL, fileName);
                    }
                }
            }
            catch
            {
                fileName = string.Empty;
            }

            return fileName;
        }

        protected string GetLocalPathFileNameFromURL(string urlPath)
        {
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            directory = directory + "\\Minerex Calleria\\JALSALIX\\Images";

            MakeSureImagesPathExists(directory);

            int index = urlPath.LastIndexOf("/") + 1;
            int strLen = urlPath.Length - index;

            string fileName = urlPath.Substring(index, strLen);
            return directory + "\\" + fileName;
        }

        protected void MakeSureImagesPathExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
