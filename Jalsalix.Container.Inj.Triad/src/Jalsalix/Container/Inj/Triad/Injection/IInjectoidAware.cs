/*
 * Lets an object be handed the IInjectoid that wraps it.
 */
namespace Jalsalix.Container.Inj.Triad.Injection
{
	public interface IInjectoidAware
	{
		void AddWrappingInjector(IInjectoid injectoid);
	}
}
