/*
 * Callback for a store operation: a success flag and the stored file's path.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public delegate void Stored(bool success, string path);
}
