using System.Collections.Concurrent;
using System;
using System.IO;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    public class WSFFileWatcher
    {
        /// <summary>
        /// Each watcher's callback, so a watcher's event reaches only the callback registered with
        /// it.
        /// </summary>
        private ConcurrentDictionary<FileSystemWatcher, FileWatcherEventDelegate> fileWatcherEventMap = new ConcurrentDictionary<FileSystemWatcher, FileWatcherEventDelegate>();

        /// <summary>
        /// Watchers are only ever added; none is removed or disposed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = ">6.2.0")]
        public void AddFileWatcherCallBack(object o, string pathToWatch)
        {
            FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
            // Setting Path throws for a path that does not exist, before any handler is attached.
            fileSystemWatcher.Path = pathToWatch;

            fileSystemWatcher.Renamed += new RenamedEventHandler(this.OnFileWatcherEvent);
            fileSystemWatcher.Created += new FileSystemEventHandler(this.OnFileWatcherEvent);
            fileSystemWatcher.Deleted += new FileSystemEventHandler(this.OnFileWatcherEvent);
            // Changes inside subfolders are reported as well; edits to existing files are not,
            // because the Changed event is never hooked.
            fileSystemWatcher.IncludeSubdirectories = true;

            //Toggle to true to start monitoring the path provided
            fileSystemWatcher.EnableRaisingEvents = true;

            WSFJSCallable jsCallable = new WSFJSCallable(o);

            FileWatcherEventDelegate method = (source, changeType, isFile) =>
            {
                jsCallable.Call(source, changeType, isFile);
            };

            // The watcher is the key, so registering the same callback twice gives two entries.
            fileWatcherEventMap[fileSystemWatcher] = method;
        }


        /// <summary>
        /// Runs on the watcher's thread pool thread, not the UI thread.
        /// </summary>
        private void OnFileWatcherEvent(object source, FileSystemEventArgs e)
        {
                FileWatcherEventDelegate onFileChange;
                if (fileWatcherEventMap.TryGetValue((FileSystemWatcher)source, out onFileChange))
                {
                    FileInfo fileInfo = new FileInfo(e.FullPath);
                    // Events are skipped only when the attributes are exactly Hidden plus Archive;
                    // any other combination is reported.
                    if (fileInfo.Attributes != (FileAttributes.Hidden | FileAttributes.Archive))
                    {
                        // For a deleted or renamed-away path this is false, because the file is no
                        // longer at that location.
                        bool isFile = File.Exists(e.FullPath);
                        onFileChange(e.FullPath, e.ChangeType.ToString(), isFile);
                    }
                }

        }
    }
}
