/*
 * Three image handling modes: NONE, REMOVE and THUMBNAILS.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public enum ImageResolution
	{
		NONE, REMOVE, THUMBNAILS
	}
}
