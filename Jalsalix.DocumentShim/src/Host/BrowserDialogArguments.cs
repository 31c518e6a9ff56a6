namespace Jalsalix.DocumentShim.Host
{
	using Newtonsoft.Json;

	/// <summary>
	/// Arguments for HostObject which shows dialog window with browser
	/// Arguments are serialized to json string and passed to the JS code
	/// </summary>
	[JsonObject]
	public class BrowserDialogArguments
	{
		/// <summary>
		/// Gets or sets dialog title
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets url to load in dialog browser
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string Url { get; set; }

		/// <summary>
		/// Gets or sets whether dialog is modal or not
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public bool IsModal { get; set; }

		/// <summary>
		/// Gets or sets whether dialog is topmost or not
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public bool TopMost { get; set; }


		/// <summary>
		/// Gets or sets dialog opening arguments
		/// It is optional - null if not exists
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Include)]
		public string OpenArguments { get; set; }
	}
}
