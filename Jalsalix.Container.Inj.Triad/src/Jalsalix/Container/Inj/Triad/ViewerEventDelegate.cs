/*
 * Callback that receives a viewer event by its name as a string.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public delegate void ViewerEventDelegate(string eventName);
}
