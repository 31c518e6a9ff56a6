/*
 * Creates and shows forms under a chosen DPI awareness context. When the provider's thread context
 * is valid, the form is created on a new STA background thread inside that context and pumped
 * there with Application.Run. Otherwise it is created on the caller's thread inside the top-level
 * context and shown there. In both paths the form's handle is forced while the context block is
 * active, because the context in effect when a window is created fixes that window's awareness.
 */
using System.Threading;
using System.Windows.Forms;
using Minerex.Utility;

namespace Jalsalix.Utility.Dpi
{
    public class DpiFormLauncher : IDpiFormLauncher
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(DpiFormLauncher));
        private readonly IDpiContextProvider dpiContextProvider;

        public DpiFormLauncher(IDpiContextProvider dpiContextProvider)
        {
            this.dpiContextProvider = dpiContextProvider;
        }

        public Form RunInBestContext(System.Func<Form> formCreateFunc, bool isModal = false)
        {
            // The thread context comes from the provider registered in JalsalixLocator, while
            // CreateFormInBestContext uses the injected provider.
            var bestContextForCurrentThread = JalsalixLocator.Get<IDpiContextProvider>().BestForThread;

            Form form;
            if (bestContextForCurrentThread != DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_INVALID)
            {
                form = RunFormInThread(formCreateFunc, bestContextForCurrentThread, isModal);
            }
            else
            {
                // Create a form in the best context for top-level windows.
                form = CreateFormInBestContext(formCreateFunc);

                // Cannot run a form belongs to SYSTEM_AWARE thread in a new thread.
                if (isModal)
                {
                    form.ShowDialog();
                }
                else
                {
                    form.Show();
                }
            }

            return form;
        }

        private Form RunFormInThread(System.Func<Form> formCreateFunc, DPI_AWARENESS_CONTEXT context, bool isModal)
        {
            Form form = null;
            // Set once the handle exists or the thread fails, so the caller never waits on a form
            // that could not start; after a failure the returned form may be null.
            ManualResetEventSlim mres = new ManualResetEventSlim(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (new DpiContextBlock(context))
                    {
                        form = formCreateFunc.Invoke();
                        // Reading Handle creates the window now, inside the DPI context, before
                        // the caller is released.
                        _ = form.Handle;
                        mres.Set();

                        // Run a form in a new thread to pump event.
                        Application.Run(form);
                    }
                }
                catch (System.Exception e)
                {
                    logger.LogError(nameof(RunFormInThread), "Failed to run form in separate thread.", e);
                }
                finally
                {
                    mres.Set();
                }

            });

            // Windows Forms and the WebBrowser ActiveX control need a single-threaded apartment. A
            // background thread does not keep the process alive once the foreground threads exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            // The caller gets the form back while it is already running on the other thread; a
            // modal caller only once the form has closed.
            mres.Wait();
            if (isModal)
            {
                thread.Join();
            }

            return form;
        }

        private Form CreateFormInBestContext(System.Func<Form> formCreateFunc)
        {
            Form form = null;

            // The block is disposed once the handle exists, so the caller's Show or ShowDialog
            // runs outside it.
            using (var context = new DpiContextBlock(this.dpiContextProvider.BestForTopLevel))
            {
                form = formCreateFunc.Invoke();

                if (this.dpiContextProvider.BestForTopLevel == DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE)
                {
                    // System-aware forms are placed at the primary screen's top-left corner.
                    form.Location = Screen.PrimaryScreen.Bounds.Location;
                }

                _ = form.Handle;
            }

            return form;
        }
    }
}
