// Stand-in for the VSTO runtime's custom task panes (Microsoft.Office.Tools.CustomTaskPane and
// CustomTaskPaneCollection): a pane shows its user control in a WinForms window while Visible, placed at
// the docked side of the host window it belongs to, so that it can be seen (e.g. under Xvfb).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        /// <summary>Adds a pane for control in the given host window (the active one when null); it starts hidden.</summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!panes.Remove(customTaskPane)) return false;
            customTaskPane.Dispose();
            return true;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var pane in panes.ToArray()) Remove(pane);
        }
    }

    public sealed class CustomTaskPane : IDisposable
    {
        private readonly string title;
        private Form form;
        private bool visible, disposed;
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        private int width = 300, height = 600;

        internal CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            this.title = title;
            Window = window;
        }

        public event EventHandler VisibleChanged;

        /// <summary>Throws once the pane is removed, as a dead Office pane does.</summary>
        public string Title => disposed ? throw new ObjectDisposedException(nameof(CustomTaskPane)) : title;
        public UserControl Control { get; }
        /// <summary>The host window the pane belongs to (a Word Window).</summary>
        public object Window { get; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                if (value) Show();
                else form?.Hide();
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public MsoCTPDockPosition DockPosition
        {
            get => dockPosition;
            set
            {
                if (dockPosition == value) return;
                dockPosition = value;
                Place();
            }
        }

        public int Width { get => width; set { width = value; Place(); } }

        private void Show()
        {
            if (form == null)
            {
                form = new Form { Text = title, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, FormBorderStyle = FormBorderStyle.SizableToolWindow };
                Control.Dock = DockStyle.Fill;
                form.Controls.Add(Control);
                // Closing the pane's window hides the pane, as closing a task pane does in Office.
                form.FormClosing += (s, e) =>
                {
                    if (e.CloseReason != CloseReason.UserClosing || disposed) return;
                    e.Cancel = true;
                    Visible = false;
                };
            }
            Place();
            form.Show();
        }

        /// <summary>Puts the pane's window at the docked edge of its host window (host bounds read from its Left/Top/Width/Height).</summary>
        private void Place()
        {
            if (form == null) return;
            var host = new Rectangle(Read("Left", 0), Read("Top", 0), Read("Width", Screen.PrimaryScreen.Bounds.Width), Read("Height", Screen.PrimaryScreen.Bounds.Height));
            switch (dockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionLeft: form.Bounds = new Rectangle(host.Left, host.Top, width, host.Height); break;
                case MsoCTPDockPosition.msoCTPDockPositionRight: form.Bounds = new Rectangle(host.Right - width, host.Top, width, host.Height); break;
                case MsoCTPDockPosition.msoCTPDockPositionTop: form.Bounds = new Rectangle(host.Left, host.Top, host.Width, height); break;
                case MsoCTPDockPosition.msoCTPDockPositionBottom: form.Bounds = new Rectangle(host.Left, host.Bottom - height, host.Width, height); break;
                default: form.Size = new Size(width, height); break;
            }
        }

        private int Read(string property, int otherwise)
        {
            var value = Window?.GetType().GetProperty(property)?.GetValue(Window);
            return value is int i && (i > 0 || property == "Left" || property == "Top") ? i : otherwise;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            visible = false;
            if (form != null)
            {
                form.Controls.Remove(Control);
                form.Dispose();
                form = null;
            }
        }
    }
}
