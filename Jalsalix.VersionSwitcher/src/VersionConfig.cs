/*
 * Reads and writes version strings for one product in a per-product XML config under the local
 * application data folder. A product is given either as a hyphenated GUID or as a code that
 * products.xml, next to the executing assembly, maps to a GUID. That map is loaded once into a
 * static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalsalix.VersionSwitcher.ConfigOperations;

namespace Jalsalix.VersionSwitcher
{
	public class VersionConfig
	{
		private readonly IConfigOperationsWrapper operationsWrapper;


		/// <summary>
		/// Loaded on first use and never refreshed, so later calls ignore the wrapper they are
		/// given.
		/// </summary>
		private static Dictionary<string, string> productsMap = null;
		private static void LoadProductsMap(IConfigOperationsWrapper operationsWrapper)
		{
			if (productsMap == null)
			{
				operationsWrapper.Init(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "products");
				productsMap = operationsWrapper.GetKeyValues("product", "key");
			}
		}

		public static bool TryGetProductId(IConfigOperationsWrapper operationsWrapper, string productCode, out string productId)
		{
			LoadProductsMap(operationsWrapper);
			return productsMap.TryGetValue(productCode, out productId);
		}


		public VersionConfig(string product, bool isProductCode, IConfigOperationsWrapper operationsWrapper, string appData = null)
		{
			if(String.IsNullOrEmpty(product))
			{
				throw new ArgumentNullException("product", "Product id is not specified.");
			}
			// Format "D" means 32 hex digits in hyphenated groups; product codes skip this check
			// and are resolved below.
			if(!Guid.TryParseExact(product, "D", out _) && !isProductCode)
			{
				throw new ArgumentException("Invalid product id format.", "product");
			}
			if(operationsWrapper == null)
			{
				throw new ArgumentNullException("operationsWrapper");
			}
			this.operationsWrapper = operationsWrapper;

			string productId;
			if(isProductCode)
			{
				LoadProductsMap(this.operationsWrapper);

				if(!productsMap.TryGetValue(product, out productId))
				{
					throw new ArgumentException(String.Format("Invalid product code: {0}.", product));
				}
			}
			else
			{
				productId = product;
			}

			if(String.IsNullOrEmpty(appData))
			{
				appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}

			// This re-points the wrapper and replaces any products Init made above. The folder
			// uses the lowercased id, so upper-case and lower-case forms of one GUID share a
			// config.
			this.operationsWrapper.Init(Path.Combine(appData, "NORVALE", "Configs", productId.ToLowerInvariant()), "VersionConfig");
		}


		public string this[ConfigProperty prop]
		{
			get
			{
				// Uses the enum member name, so Target reads and writes the Target element.
				return this[Enum.GetName(typeof(ConfigProperty), prop)];
			}
			set
			{
				this[Enum.GetName(typeof(ConfigProperty), prop)] = value;
			}
		}

		public string this[string name]
		{
			get
			{
				if(String.IsNullOrEmpty(name))
				{
					throw new ArgumentNullException("name");
				}
				return operationsWrapper.GetValue(name);
			}
			set
			{
				if(String.IsNullOrEmpty(name))
				{
					throw new ArgumentNullException("name");
				}
				if(String.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				// Version.TryParse needs at least a major and a minor part, so "1.2" is accepted
				// but "1" is rejected.
				if(!Version.TryParse(value, out _))
				{
					throw new ArgumentException(String.Format("Invalid version value: {0}.", value), "value");
				}

				operationsWrapper.SetValue(name, value);
			}
		}
	}
}
