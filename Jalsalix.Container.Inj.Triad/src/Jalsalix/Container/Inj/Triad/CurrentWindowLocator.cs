using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
	/// <summary>
	/// Returns the locator of the word processor window that is current now, whose container holds
	/// that window's ribbon worker, legacy controller and host.
	/// </summary>
	public delegate WindowLocator CurrentWindowLocator();
}
