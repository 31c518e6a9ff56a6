namespace Jalsalix.Container
{
    /// <summary>
    /// Lets page script ask for a product page to be shown when the next document opens.
    /// </summary>
    public interface IDocOpenEventSetter
    {
        void RemoveDocOpenEvent();

        void SetDocOpenEvent(string returnUrl, string featureId, bool closeOldContainer = false, bool activateDaTab = false);
    }
}
