/*
 * Ties a hook installed against a form's window handle to the form's lifecycle. Activate installs
 * the hook and subscribes to the form's events. Deactivation and disposal remove the hook, and
 * reactivation installs it again. The hook id field is the shared state, and zero means no hook is
 * installed.
 */
using System;
using System.Windows.Forms;


namespace Jalsalix.Container.Inj.Host
{
    public class HookController
    {
        private readonly Form _dialog;
        private int _hookId;
        private readonly HookOperations _hookOperations;
        public HookController(Form dialog)
        {
            _dialog = dialog;
            _hookOperations = new HookOperations();
        }

        public void Activate()
        {
            if (_dialog != null)
            {
                // Reading Handle makes the form create its window if it has none yet.
                _hookId = _hookOperations.InstallHook(_dialog.Handle);
                _dialog.Disposed += OnDisposed;
                _dialog.Activated += DialogOnActivated;
                _dialog.Deactivate += DialogOnDeactivate;
            }
        }

        private void DialogOnDeactivate(Object sender, System.EventArgs eventArgs)
        {
            RemoveHook();
        }

        private void DialogOnActivated(Object sender, System.EventArgs eventArgs)
        {
            if (_hookId == 0)
            {
                _hookId = _hookOperations.InstallHook(_dialog.Handle);
            }
        }

        private void OnDisposed(object sender, EventArgs e)
        {
            RemoveHook();
        }


        private void RemoveHook()
        {
            // The id is cleared only when removal succeeds, so after a failed removal activation
            // will not install a second hook.
            if (_hookId != 0 && _hookOperations.RemoveHook(_hookId))
            {
                _hookId = 0;
            }
        }
    }
}
