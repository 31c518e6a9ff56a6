/*
 * Control that a viewer pane is built on: a browser control or a rich text box.
 */
namespace Jalsalix.Container.Inj.Triad
{
	public enum ViewerPaneType
	{
		BrowserControl, RichTextBox
	}
}
