/*
 * Where a viewer pane is shown: None, Bottom, Overlay or Popup.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public enum ViewerPaneOption
	{
		None, Bottom, Overlay, Popup
	}
}
