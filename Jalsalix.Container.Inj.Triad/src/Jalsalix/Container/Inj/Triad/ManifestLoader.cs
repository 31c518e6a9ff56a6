using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Minerex.Utility;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
	/// <summary>
	/// Reads the product list from the product service of the current environment.
	/// </summary>
	public class ManifestLoader : IManifestLoader
	{
		private readonly ITriadConfig config;

		public ManifestLoader(ITriadConfig config)
		{
			this.config = config;
		}

		public IList<TriadShortProductInfoModel> GetTriadProducts()
		{
			// The relative path is resolved against the environment URL, e.g. "https://host/" and
			// "api/product" give "https://host/api/product".
			var uri = new Uri(new Uri(config.GetCurrentUrl()), TriadUrls.AllTriadProducts);
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
			{
				return JsonConvert.DeserializeObject<TriadShortProductInfoModel[]>(client.DownloadString(uri));
			}
		}
	}
}
