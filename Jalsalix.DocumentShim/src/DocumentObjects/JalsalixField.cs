/*
 * Plain holder of a field's type, its index and the range of its code.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
	public class JalsalixField
	{
		public JalsalixFieldType FieldType { get; set; }
		public int Index { get; set; }
		public JalsalixRange CodeRange { get; set; }
	}
}
