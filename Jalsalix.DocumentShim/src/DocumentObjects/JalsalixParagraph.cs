namespace Jalsalix.DocumentShim.DocumentObjects
{
	using Newtonsoft.Json;

	/// <summary>
	/// Opt-in serialization: only members marked JsonProperty are written.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class JalsalixParagraph
	{
		/// <summary>
		/// measured in points
		/// </summary>
		[JsonProperty]
		public virtual short LeftIndent { get; set; }


		/// <summary>
		/// measured in points
		/// </summary>
		[JsonProperty]
		public virtual short RightIndent { get; set; }

		[JsonProperty]
		public virtual JalsalixRange Range { get; set; }

		[JsonProperty]
		public virtual JalsalixLineSpacing LineSpacing { get; set; }
	}
}
