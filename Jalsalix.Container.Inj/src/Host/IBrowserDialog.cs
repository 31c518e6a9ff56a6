namespace Jalsalix.Container.Inj.Host
{
    /// <summary>
    /// What page script in a browser dialog sets on its dialog: the function called when the dialog
    /// closes and the arguments passed at open and close.
    /// </summary>
    public interface IBrowserDialog
    {
        dynamic closeEventFunction { get; set; }

        string closeEventFunctionArgs { get; set; }

        int SavedScale { get; }

        void setCloseEventFunction(object func);

        void setCloseEventFunctionArgs(string args);

        void setOpenEventFunctionArgs(string args);
    }
}
