/*
 * Tracks whether a product is not initialized, initializing in one Word window, or initialized,
 * and queues handlers per window to run when initialization ends. Subscriptions are accepted only
 * while a window is initializing, and each one focuses that window and opens its sidebar.
 * SetInitialized runs the queued handlers and clears them under the lock, while SetNotInitialized
 * discards them.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;

namespace Jalsalix.Utility
{
    public class StateManager
    {
        private object lockObj = new object();
        /// <summary>
        /// Keyed by window, so a second subscription for the same window replaces the earlier
        /// handler.
        /// </summary>
        private Dictionary<Window, InitializedHandler> onInitialized;
        private IDockable dockable;

        public Window InitializingWindow { get; private set; }
        public ProductState State { get; private set; }

        public StateManager(IDockable dockable)
        {
            this.dockable = dockable;
            State = ProductState.NotInitialized;
            onInitialized = new Dictionary<Window, InitializedHandler>();
        }

        public void SetNotInitialized()
        {
            lock(lockObj)
            {
                InitializingWindow = null;
                State = ProductState.NotInitialized;
                onInitialized.Clear();
            }
        }

        public void SetInitializing(Window window)
        {
            lock (lockObj)
            {
                InitializingWindow = window;
                State = ProductState.Initializing;
            }
        }

        public void SetInitialized()
        {
            lock (lockObj)
            {
                State = ProductState.Initialized;
                InitializingWindow = null;
                // Handlers run inside the lock in dictionary order, and each is passed its own
                // window key.
                foreach (var item in onInitialized)
                {
                    item.Value(item.Key);
                }

                onInitialized.Clear();
            }
            
        }

        public void SubscribeOnInitialized(Window window, InitializedHandler handler)
        {
            Window initializingWindow;
            lock (lockObj)
            {
                initializingWindow = InitializingWindow;
                if (initializingWindow == null)
                {
                    throw new Exception("Tried to subscribe while no window is initializing.");
                }

                onInitialized[window] = handler;
            }
            // Focusing and toggling run outside the lock on the window captured above, so they
            // still act on it if the state changes in the meantime.
            initializingWindow.SetFocus();
            dockable.ToggleSideBar(initializingWindow, true);
        }

        /// <summary>
        /// Returns false when the window had no handler. Waits while SetInitialized runs the
        /// handlers on another thread.
        /// </summary>
        public bool UnsubscribeOnInitialized(Window window)
        {
            lock (lockObj)
            {
                return onInitialized.Remove(window);
            }
        }
    }
}
