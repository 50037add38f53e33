/*
 * Watches one directory for file changes through a FileSystemWatcher. The directory is fixed at
 * construction, and configure builds and wires the watcher. startMonitor and stopMonitor only
 * switch its event raising on or off, so configure must run before them. If the directory did not
 * exist when configure ran, the watcher stays null and both calls do nothing.
 */
using System.IO;

namespace Brivivio.foundation{
	public class TbaxFileMonitor {
		private readonly string dir2Monitor;
		private FileSystemWatcher watcher;

		public TbaxFileMonitor(  string aDir2Monitor )
		{
			dir2Monitor = aDir2Monitor;
		}

        /// <summary>
        /// Handlers are attached and the filter is set while raising is still off; events start
        /// only when startMonitor enables them. NotifyFilter reports write-time changes as Changed
        /// and file name changes as created, deleted and renamed.
        /// </summary>
        public void configure(string aMask, bool aIncludeSubDirs, FileSystemEventHandler aFileCreatedEvent, FileSystemEventHandler aFileDeletedEvent, RenamedEventHandler aFileRenamedEvent, FileSystemEventHandler aFileChangedEvent)
        {
            if (Directory.Exists(dir2Monitor))
            {
                watcher = new FileSystemWatcher(dir2Monitor);
                watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
                watcher.Created += aFileCreatedEvent;
                watcher.Deleted += aFileDeletedEvent;
                watcher.Renamed += aFileRenamedEvent;
                watcher.Changed += aFileChangedEvent;

                watcher.IncludeSubdirectories = aIncludeSubDirs;
                watcher.Filter = aMask;
            }
            else
                watcher = null;
        }
		
        /// <summary>
        /// Created, deleted and changed events all go to one handler. A null rename handler adds
        /// nothing, since subscribing null to an event is a no-op.
        /// </summary>
        public void configure(string aMask, bool aIncludeSubDirs, FileSystemEventHandler aFileEvent4All, RenamedEventHandler aFileRenamedEvent = null)
        {
            configure(aMask, aIncludeSubDirs, aFileEvent4All, aFileEvent4All, aFileRenamedEvent, aFileEvent4All);
        }

		public void startMonitor()
		{
			if ( watcher != null )
				watcher.EnableRaisingEvents = true;
		}

		public void stopMonitor()
		{
			if ( watcher != null )
				watcher.EnableRaisingEvents = false;
		}
	}
}
