// Stand-in for Office's shared type library (Microsoft.Office.Core in the "office" assembly): the enums
// and ribbon interfaces that the add-in and the Word stand-in use, with Office's names and numeric values.
namespace Microsoft.Office.Core
{
    /// <summary>Where a custom task pane is docked in the host window.</summary>
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4,
    }

    /// <summary>Language identifiers (Windows LCIDs) as Office reports them.</summary>
    public enum MsoLanguageID
    {
        msoLanguageIDMixed = -2,
        msoLanguageIDNone = 0,
        msoLanguageIDNoProofing = 1024,
        msoLanguageIDGerman = 1031,
        msoLanguageIDEnglishUS = 1033,
        msoLanguageIDSpanish = 1034,
        msoLanguageIDFrench = 1036,
        msoLanguageIDItalian = 1040,
        msoLanguageIDJapanese = 1041,
        msoLanguageIDDutch = 1043,
        msoLanguageIDPolish = 1045,
        msoLanguageIDPortuguese = 2070,
        msoLanguageIDSwedish = 1053,
        msoLanguageIDEnglishUK = 2057,
        msoLanguageIDEnglishAUS = 3081,
        msoLanguageIDEnglishCanadian = 4105,
        msoLanguageIDEnglishNewZealand = 5129,
        msoLanguageIDEnglishIreland = 6153,
        msoLanguageIDEnglishSouthAfrica = 7177,
        msoLanguageIDEnglishIndia = 16393,
    }

    /// <summary>Implemented by an add-in that supplies ribbon XML to the host.</summary>
    public interface IRibbonExtensibility
    {
        /// <summary>Returns the ribbon XML for the ribbon named by RibbonID.</summary>
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon control passed to an add-in's ribbon callbacks.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    /// <summary>The loaded ribbon, handed to the add-in's onLoad callback; implemented by the host.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void ActivateTab(string ControlID);
    }
}
