/*
 * Plain holder of a box number, together with the story and index where it sits.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
	public class JalsalixBoxNumber
	{
		public enum LocationEnum
		{
			Body,
			Footnote,
			Endnote
		}

		public LocationEnum Location { get; set; }
		public int LocationIndex { get; set; }
		public int BoxNumber { get; set; }
	}
}
