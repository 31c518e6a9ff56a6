// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the Wd* enumerations the callers use,
// with the numeric values of Word's type library (values cross the COM boundary as plain integers).
namespace Microsoft.Office.Interop.Word
{
    public enum WdConstants { wdUndefined = 9999999, wdToggle = 9999998 }

    public enum WdStoryType { wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3 }

    public enum WdUnderline
    {
        wdUnderlineNone = 0, wdUnderlineSingle = 1, wdUnderlineWords = 2, wdUnderlineDouble = 3,
        wdUnderlineDotted = 4, wdUnderlineThick = 6, wdUnderlineDash = 7, wdUnderlineWavy = 11,
    }

    /// <summary>
    /// Only a few of the named colors in Word's WdColor are listed here. Word has many more named
    /// members, such as the other gray shades, and they also cross COM as plain integers. A value
    /// cast to this enum can therefore match no name in this stub even though Word defines one for
    /// it.
    /// </summary>
    public enum WdColor
    {
        wdColorAutomatic = -16777216, wdColorBlack = 0, wdColorRed = 255, wdColorGreen = 32768,
        wdColorBrightGreen = 65280, wdColorYellow = 65535, wdColorGray50 = 8421504, wdColorBlue = 16711680,
        wdColorWhite = 16777215,
    }

    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }

    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }

    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }

    /// <summary>
    /// Only a subset of Word's WdInformation members is declared. Codes in the gaps, such as 7 or
    /// 8, are valid Word values that have no name here.
    /// </summary>
    public enum WdInformation
    {
        wdActiveEndAdjustedPageNumber = 1, wdActiveEndSectionNumber = 2, wdActiveEndPageNumber = 3,
        wdNumberOfPagesInDocument = 4, wdHorizontalPositionRelativeToPage = 5, wdVerticalPositionRelativeToPage = 6,
        wdFirstCharacterColumnNumber = 9, wdFirstCharacterLineNumber = 10, wdWithInTable = 12,
        wdZoomPercentage = 19, wdInFootnote = 35, wdInEndnote = 36,
    }

    public enum WdStatistic
    {
        wdStatisticWords = 0, wdStatisticLines = 1, wdStatisticPages = 2, wdStatisticCharacters = 3,
        wdStatisticParagraphs = 4, wdStatisticCharactersWithSpaces = 5,
    }

    public enum WdFieldType
    {
        wdFieldEmpty = -1, wdFieldRef = 3, wdFieldIndexEntry = 4, wdFieldTOCEntry = 9, wdFieldTOC = 13,
        wdFieldPage = 33, wdFieldPageRef = 37, wdFieldIncludePicture = 67, wdFieldTOA = 73, wdFieldTOAEntry = 74,
        wdFieldAdvance = 84, wdFieldHyperlink = 88,
    }

    public enum WdHyperlinkType { wdHyperlinkRange = 0, wdHyperlinkShape = 1, wdHyperlinkInlineShape = 2 }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2,
        wdContentControlComboBox = 3, wdContentControlDropdownList = 4, wdContentControlBuildingBlockGallery = 5,
        wdContentControlDate = 6, wdContentControlGroup = 7, wdContentControlCheckBox = 8,
        wdContentControlRepeatingSection = 9,
    }

    public enum WdContentControlLevel
    {
        wdContentControlLevelInline = 0, wdContentControlLevelParagraph = 1, wdContentControlLevelRow = 2,
        wdContentControlLevelCell = 3,
    }

    public enum WdLineSpacing
    {
        wdLineSpaceSingle = 0, wdLineSpace1pt5 = 1, wdLineSpaceDouble = 2, wdLineSpaceAtLeast = 3,
        wdLineSpaceExactly = 4, wdLineSpaceMultiple = 5,
    }

    public enum WdTabLeader
    {
        wdTabLeaderSpaces = 0, wdTabLeaderDots = 1, wdTabLeaderDashes = 2, wdTabLeaderLines = 3,
        wdTabLeaderHeavy = 4, wdTabLeaderMiddleDot = 5,
    }

    public enum WdRelocate { wdRelocateUp = 0, wdRelocateDown = 1 }

    public enum WdRecoveryType
    {
        wdPasteDefault = 0, wdFormatOriginalFormatting = 16, wdUseDestinationStylesRecovery = 19,
        wdFormatSurroundingFormattingWithEmphasis = 20, wdFormatPlainText = 22,
    }

    public enum WdViewType
    {
        wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3, wdPrintPreview = 4, wdMasterView = 5,
        wdWebView = 6, wdReadingView = 7, wdConflictView = 8,
    }

    public enum WdRectangleType { wdTextRectangle = 0, wdShapeRectangle = 1, wdMarkupRectangle = 2, wdPageBorderRectangle = 4 }

    public enum WdPageNumberStyle
    {
        wdPageNumberStyleArabic = 0, wdPageNumberStyleUppercaseRoman = 1, wdPageNumberStyleLowercaseRoman = 2,
        wdPageNumberStyleUppercaseLetter = 3, wdPageNumberStyleLowercaseLetter = 4,
    }

    public enum WdSectionStart
    {
        wdSectionContinuous = 0, wdSectionNewColumn = 1, wdSectionNewPage = 2, wdSectionEvenPage = 3, wdSectionOddPage = 4,
    }

    public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1, wdHeaderFooterFirstPage = 2, wdHeaderFooterEvenPages = 3 }

    public enum WdWordDialog { wdDialogFileOpen = 80, wdDialogFileSaveAs = 84 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }
}
