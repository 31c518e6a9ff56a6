/*
 * Callback signature for file-change notices. It receives the source path, the change type as a
 * string, and whether the source is a file.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public delegate void FileWatcherEventDelegate(string source, string changeType, bool isFile);
}
