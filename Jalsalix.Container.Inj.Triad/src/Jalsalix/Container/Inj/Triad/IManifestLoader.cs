/*
 * Contract that returns the known Triad products, each as a short TriadShortProductInfoModel
 * summary.
 */
using System.Collections.Generic;

namespace Jalsalix.Container.Inj.Triad
{
	public interface IManifestLoader
	{
		IList<TriadShortProductInfoModel> GetTriadProducts();
	}
}
