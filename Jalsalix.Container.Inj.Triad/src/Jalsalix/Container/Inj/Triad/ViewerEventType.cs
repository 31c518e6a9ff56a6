/*
 * Viewer event kinds: Send, LeftTerming, RightTerming and TextButton.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public enum ViewerEventType
	{
		Send,
		LeftTerming,
		RightTerming,
		TextButton
	}
}
