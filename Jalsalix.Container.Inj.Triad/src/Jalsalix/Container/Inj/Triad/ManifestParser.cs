/*
 * Deserializes a product manifest from JSON, records it in the manifest storage, and, if the
 * product has no loaded domain yet, processes it on a background task against the target version
 * reported by the version manager. Each path through the method ends by invoking the JavaScript
 * callback: directly or on a background task for deserialization failure or an already-loaded
 * product, and in a finally block after background processing. The callback is invoked through a
 * dispatch call in WebView2 mode and through a WSFJSCallable wrapper otherwise.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad {
	public class ManifestParser {
		private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(ManifestParser));

		public void LoadManifest(string productCode, string json, object jsmethod) {
			dynamic func = null;
			// The mode is read once here and decides both how the callback is wrapped and how it
			// is invoked on every later path.
			var useWebView2Mode = JalsalixLocator.Get<ITriadConfig>().WebView2Mode;
			if (useWebView2Mode) {
				func = jsmethod;
			} else {
				func = new WSFJSCallable(jsmethod);

			}

			var library = JalsalixLocator.Get<ILibraryInitializer>();
			var objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
			var versionManager = JalsalixLocator.Get<VersionManager>();

			ProductModel productModel;
			try {
				productModel = JsonConvert.DeserializeObject<ProductModel>(json);
			} catch (JsonException ex) {
				s_logger.LogFatal("LoadManifest", "Failed to deserialize manifest for the product. Product Code: " + productCode + ".", null, ex);
				if (useWebView2Mode) {
					// The callback runs on a pool thread, so LoadManifest returns without waiting
					// for it.
					Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(func, null); });
				} else {
					func?.Call();
				}
				return;
			}
			

			// The product is stored before the loaded check, so it is recorded even when
			// processing is skipped below.
			JalsalixLocator.Get<ManifestStorage>().AddProduct(productModel);

			if (objectLibrary.CheckProductLoaded(productModel.Manifest.Id)) {
				s_logger.LogWarn("LoadManifest", "Product has not been unloaded before processing manifest. Product Code: " + productCode + ".", null, null);
				if (useWebView2Mode) {
					Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(func, null); });
				} else {
					func?.Call();
				}
			} else {

				// The task is started but not awaited, so LoadManifest returns before the manifest
				// has been processed.
				new System.Threading.Tasks.Task(delegate {
					try {
						var manifest = productModel.Manifest;
						var id = manifest.Id;
						var version = versionManager.GetTargetProductVersion(id);
						// A missing target version aborts processing; the exception is logged by
						// the catch below and the callback still runs.
						if (string.IsNullOrEmpty(version)) {
							throw new Exception("No target version specified for " + id + ".");
						}

						var processor = new DefaultManifestParser();
						processor.Process(productModel, version, id, library, JalsalixLocator.Get<IFileStore>());
					} catch (Exception ex) {
						s_logger.LogFatal("LoadManifest", "Failed to load manifest for the product. Product Code: " + productCode, null, ex);
					} finally {
						// Running the callback in finally means it fires whether processing
						// succeeded or failed.
						if (useWebView2Mode) {
							InvokeMemberHelper.InvokeDispMethod(func, null);
						} else {
							func?.Call();
						}
					}

				}).Start();
			}
		}
	}
}
