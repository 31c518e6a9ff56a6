using System.Collections.Generic;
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
        /// Multicast delegate that every registered callback is added to, so any watcher's event
        /// reaches all callbacks.
        /// </summary>
        private FileWatcherEventDelegate OnFileChange;
        private Dictionary<string, FileWatcherEventDelegate> _filewatcher_event_map = new Dictionary<string, FileWatcherEventDelegate>();

        /// <summary>
        /// Watchers are only ever added; none is removed or disposed, and the map's keys are never
        /// read.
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
             
            // A fresh key on each call prevents duplicate-key errors when the same callback is
            // registered twice.
            string key = Guid.NewGuid().ToString("N");
            OnFileChange += method;
            _filewatcher_event_map.Add(key, method);
        }


        /// <summary>
        /// Runs on the watcher's thread pool thread, not the UI thread.
        /// </summary>
        private void OnFileWatcherEvent(object source, FileSystemEventArgs e)
        {
                if (OnFileChange != null)
                {
                    FileInfo fileInfo = new FileInfo(e.FullPath);
                    // Events are skipped only when the attributes are exactly Hidden plus Archive;
                    // any other combination is reported.
                    if (fileInfo.Attributes != (FileAttributes.Hidden | FileAttributes.Archive))
                    {
                        // For a deleted or renamed-away path this is false, because the file is no
                        // longer at that location.
                        bool isFile = File.Exists(e.FullPath);
                        OnFileChange(e.FullPath.ToString(), e.ChangeType.ToString(), isFile);
                    }
                }

        }
    }
}
