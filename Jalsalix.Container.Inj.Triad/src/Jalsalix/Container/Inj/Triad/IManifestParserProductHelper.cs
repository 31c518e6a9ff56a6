/*
 * Contract for one processing step. It takes a parsed product manifest with its version and pid
 * and applies it through the given library initializer and file store.
 */
using Jalsalix.Container.Inj.Triad.ManifestModels;

namespace Jalsalix.Container.Inj.Triad
{
  public interface IManifestParserProductHelper
  {
    void Process(ProductModel manifest, string version, string pid, ILibraryInitializer library, IFileStore fileStore);
  }
}
