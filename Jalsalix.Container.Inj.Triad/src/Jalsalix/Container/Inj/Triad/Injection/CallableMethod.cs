/*
 * Parameterless delegate that returns an object, for calls made later.
 */
namespace Jalsalix.Container.Inj.Triad.Injection
{
	public delegate object CallableMethod();
}
