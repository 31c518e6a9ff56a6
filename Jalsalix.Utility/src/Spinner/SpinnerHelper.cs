/*
 * Shows at most one loading spinner at a time. The first display call creates and shows a Loading
 * window at the given offsets, later calls only change its label, and CloseSpinner tears it down
 * so a later call can build a fresh one.
 */
using Newtonsoft.Json;
using System;

namespace Jalsalix.Utility.Spinner
{
    public class SpinnerHelper
    {
        private readonly IntPtr parent; //parent frame passed in according to JS handshake
        private Loading loader;

        public SpinnerHelper(IntPtr parentPtr)
        {
            this.parent = parentPtr;
        }

        public void DisplaySpinner(SpinnerOrientation orientation, IntPtr parentHandle, string labelText = "")
        {
            // A zero parent handle or an already open spinner creates nothing; the label changes
            // only when a spinner exists, and any new orientation is ignored.
            if (parentHandle == IntPtr.Zero || loader != null)
            {
                loader?.SetLabelText(labelText);
                return;
            }

            loader = new Loading(orientation.Left, orientation.Top, parentHandle, labelText);

            loader.Display();
        }

        //Overload method to support historical API
        public void DisplaySpinner(string spinnerOrientation, string labelText = "")
        {
            SpinnerOrientation orientation = JsonConvert.DeserializeObject<SpinnerOrientation>(spinnerOrientation);

            DisplaySpinner(orientation, labelText);
        }

        public void DisplaySpinner(SpinnerOrientation orientation, string labelText = "")
        {
            DisplaySpinner(orientation, parent, labelText);
        }

        public void CloseSpinner()
        {
            if (loader != null)
            {
                loader.CloseSpinnerWindow();
                loader.Dispose();
                // Clearing the field lets the next DisplaySpinner call create a new window instead
                // of only relabelling the old one.
                loader = null;
            }
        }
    }

    public class SpinnerOrientation
    {
        public int Top;
        public int Left;
        public SpinnerLocation Location;
    }
}
