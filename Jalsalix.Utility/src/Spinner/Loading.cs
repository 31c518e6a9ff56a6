using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalsalix.Utility.Spinner
{
    /// <summary>
    /// A small borderless busy window with a marquee bar and a label, placed at left/top within
    /// the parent window and owned by it.
    /// </summary>
    public class Loading : Form
    {
        private readonly IntPtr parentHandle;
        private readonly Label label;

        public Loading(int left, int top, IntPtr parentHandle, string labelText)
        {
            this.parentHandle = parentHandle;

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(160, 48);
            BackColor = Color.White;

            var bar = new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Top, Height = 16 };
            label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = labelText ?? string.Empty };
            Controls.Add(label);
            Controls.Add(bar);

            // left and top are relative to the parent window when it is a control of this process.
            Control parent = Control.FromHandle(parentHandle);
            Location = parent != null ? parent.PointToScreen(new Point(left, top)) : new Point(left, top);
        }

        public void SetLabelText(string labelText)
        {
            label.Text = labelText ?? string.Empty;
        }

        public void Display()
        {
            Show(new ParentWindow(parentHandle));
        }

        public void CloseSpinnerWindow()
        {
            Close();
        }

        private class ParentWindow : IWin32Window
        {
            public ParentWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
