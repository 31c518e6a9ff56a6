namespace Jalsalix.DocumentShim.DocumentObjects
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
	/// Only the members marked JsonProperty are meant to carry data to JS; Tag is read-only from
	/// JS.
	/// </summary>
	[JsonObject]
	public class JalsalixContentControl
	{
		/// <summary>
		/// Since Tag cannot be changed through JS code yet, it is created as simple Property
		/// In future, if we want to make possible update tags from Js code
		/// we could think about creation its observable alternative
		/// As for now we use Tag only for getters
		/// </summary>
		public string Tag { get; set; }

		[JsonProperty]
		public JalsalixContentControlType Type { get; set; }

		[JsonProperty]
		public JalsalixLevel Level { get; set; }

		[JsonProperty]
		public JalsalixRange Range { get; set; }
	}
}
