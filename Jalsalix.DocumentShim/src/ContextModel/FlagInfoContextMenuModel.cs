namespace Jalsalix.DocumentShim.ContextModel
{
	using System;

	/// <summary>
	/// used for context menu
	/// </summary>
	[Serializable]
	public class FlagInfoContextMenuModel
	{
		public string FlagInfoText { get; set; }
		public string FlagImageUrl { get; set; }
		public string FlagLink { get; set; }
	}
}
