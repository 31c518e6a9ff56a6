/*
 * Two public flags, named for field codes and for hidden text; both are false unless set.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
	public class JalsalixTextRetrievalMode
	{
		public bool IncludeFieldCodes;
		public bool IncludeHiddenText;
	}
}
