/*
 * Line spacing choices; Single is first and so the default value.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
    public enum JalsalixLineSpacing
    {
        Single, 
        Double
    }
}
