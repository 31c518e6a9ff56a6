/*
 * Field kinds; Unknown comes first, so it is the enum's default value.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
    public enum JalsalixFieldType
    {
        Unknown,
        ToaEntry,
        Toa,
    }
}
