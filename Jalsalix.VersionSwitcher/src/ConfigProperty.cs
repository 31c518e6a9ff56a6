/*
 * Names the two version entries that VersionConfig reads and writes.
 */
namespace Jalsalix.VersionSwitcher
{
	public enum ConfigProperty { Target, Current }
}
