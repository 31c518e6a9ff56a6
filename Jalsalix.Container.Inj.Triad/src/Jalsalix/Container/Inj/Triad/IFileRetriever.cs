/*
 * Contract for fetching one file. The outcome comes back through the Retrieved callback, not
 * through a return value.
 */
namespace Jalsalix.Container.Inj.Triad
{
    public interface IFileRetriever
    {
        void Retrieve(Retrieved retrieved);
    }
}
