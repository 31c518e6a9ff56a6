/*
 * Switches the DPI awareness context through the DPI service when constructed and switches it back
 * when disposed, so it is meant to wrap code in a using block. Each switch is logged with the
 * awareness values and the current hosting behavior. The service is fetched from the locator on
 * first use and cached for both calls.
 */
using System;

namespace Jalsalix.Utility.Dpi
{
	public class DpiContextBlock : IDisposable
	{
		private readonly ILogger logger;
		private IDpiService dpiService;
		/// <summary>
		/// The context that was in force before the switch, which Dispose puts back.
		/// </summary>
		private DPI_AWARENESS_CONTEXT resetContext;
		private bool disposed;

		public DpiContextBlock(DPI_AWARENESS_CONTEXT contextSwitchTo)
		{
			resetContext = DpiService.SetThreadAwarenessContext(contextSwitchTo);
			logger = LoggerFactory.GetLogger(typeof(DpiContextBlock));
			var hostingBehavior = DpiService.GetDpiHostingBehavior();
			logger.LogInfo(
				nameof(DpiContextBlock),
				string.Format(
					"Enter DPI context block. New context: {0}. Reset context: {1}. Hosting behavior: {2}.",
					DpiService.GetAwarenessFromDpiAwarenessContext(contextSwitchTo),
					DpiService.GetAwarenessFromDpiAwarenessContext(resetContext),
					hostingBehavior));
		}

		/// <summary>
		/// Virtual so a subclass can supply a different service instead of the located one.
		/// </summary>
		protected virtual IDpiService DpiService
		{
			get
			{
				if (dpiService == null)
				{
					dpiService = Minerex.Utility.JalsalixLocator.Get<IDpiService>();
				}

				return dpiService;
			}
		}

		public void Dispose()
		{
			Dispose(true);

			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		// Protected implementation of Dispose pattern.
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes a repeated Dispose do nothing, so the old context is restored only
			// once; with no finalizer, a false disposing skips the restore too.
			if (!disposed)
			{
				if (disposing)
				{
					// Dispose of managed resources.
					DpiService.SetThreadAwarenessContext(resetContext);
					var dpiHostingBehavior = DpiService.GetDpiHostingBehavior();
					logger.LogInfo(
						nameof(Dispose),
						string.Format(
							"Dispose DPI context block. Reset context: {0}. Hosting behavior: {1}.",
							DpiService.GetAwarenessFromDpiAwarenessContext(resetContext),
							dpiHostingBehavior));
				}
			}

			// Set whole object state to unusable.
			disposed = true;
		}
	}
}
