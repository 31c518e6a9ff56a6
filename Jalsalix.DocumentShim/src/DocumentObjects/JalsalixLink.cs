/*
 * Pairs a URL with the document range it covers; both go to JSON.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
	using Newtonsoft.Json;

	public class JalsalixLink
	{
		[JsonProperty]
		public JalsalixRange Range { get; set; }

		[JsonProperty]
		public string Url { get; set; }
	}
}
