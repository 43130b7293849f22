// Stands in for NetOffice.WordApi.Enums: the Word constants the add-in uses, with Word's documented values.
namespace NetOffice.WordApi.Enums
{
    /// <summary>
    /// Only some members of each Word enum are declared here, so a Word value that is not listed,
    /// such as wdCursorIBeam or wdFindContinue, has no name in this stub, while the real NetOffice
    /// enums define them.
    /// </summary>
    public enum WdCellVerticalAlignment { wdCellAlignVerticalTop = 0, wdCellAlignVerticalCenter = 1, wdCellAlignVerticalBottom = 3 }

    public enum WdContentControlAppearance { wdContentControlBoundingBox = 0, wdContentControlTags = 1, wdContentControlHidden = 2 }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0,
        wdContentControlText = 1,
        wdContentControlPicture = 2,
        wdContentControlComboBox = 3,
        wdContentControlDropdownList = 4,
        wdContentControlBuildingBlockGallery = 5,
        wdContentControlDate = 6,
        wdContentControlGroup = 7,
        wdContentControlCheckBox = 8,
        wdContentControlRepeatingSection = 9
    }

    public enum WdCursorType { wdCursorWait = 0, wdCursorNormal = 2 }

    public enum WdDocumentType { wdTypeDocument = 0, wdTypeTemplate = 1 }

    public enum WdExportFormat { wdExportFormatPDF = 17 }

    public enum WdFieldType
    {
        wdFieldEmpty = -1, wdFieldRef = 3, wdFieldTOC = 13,
        wdFieldPage = 33, wdFieldPageRef = 37, wdFieldHyperlink = 88, wdFieldDocVariable = 64
    }

    public enum WdFindWrap { wdFindStop = 0 }

    public enum WdInformation
    {
        wdWithInTable = 12, wdStartOfRangeRowNumber = 13, wdEndOfRangeRowNumber = 14, wdMaximumNumberOfRows = 15,
        wdStartOfRangeColumnNumber = 16, wdMaximumNumberOfColumns = 18, wdInHeaderFooter = 28, wdInContentControl = 46
    }

    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1, wdLineStyleDot = 2, wdLineStyleDouble = 7 }

    public enum WdOutlineLevel
    {
        wdOutlineLevel1 = 1, wdOutlineLevel2 = 2, wdOutlineLevel3 = 3, wdOutlineLevel4 = 4, wdOutlineLevel5 = 5,
        wdOutlineLevel6 = 6, wdOutlineLevel7 = 7, wdOutlineLevel8 = 8, wdOutlineLevel9 = 9, wdOutlineLevelBodyText = 10
    }

    public enum WdParagraphAlignment
    {
        wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2, wdAlignParagraphJustify = 3,
        wdAlignParagraphDistribute = 4
    }

    public enum WdPreferredWidthType { wdPreferredWidthAuto = 1, wdPreferredWidthPercent = 2, wdPreferredWidthPoints = 3 }

    public enum WdRevisionsMarkup { wdRevisionsMarkupNone = 0, wdRevisionsMarkupSimple = 1, wdRevisionsMarkupAll = 2 }

    public enum WdRulerStyle { wdAdjustNone = 0 }

    public enum WdSaveFormat
    {
        wdFormatDocument = 0, wdFormatTemplate = 1, wdFormatText = 2, wdFormatRTF = 6, wdFormatHTML = 8,
        wdFormatFilteredHTML = 10, wdFormatXML = 11, wdFormatXMLDocument = 12, wdFormatXMLTemplate = 14,
        wdFormatDocumentDefault = 16, wdFormatPDF = 17, wdFormatFlatXML = 19
    }

    public enum WdStoryType
    {
        wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3, wdCommentsStory = 4, wdTextFrameStory = 5,
        wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8, wdPrimaryFooterStory = 9,
        wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11
    }

    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1, wdUnderlineWords = 2, wdUnderlineDouble = 3 }

    public enum WdUnits
    {
        wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6, wdScreen = 7,
        wdSection = 8, wdColumn = 9, wdRow = 10, wdWindow = 11, wdCell = 12, wdCharacterFormatting = 13,
        wdParagraphFormatting = 14, wdTable = 15, wdItem = 16
    }

    public enum WdViewType { wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3, wdPrintPreview = 4, wdMasterView = 5, wdWebView = 6, wdReadingView = 7 }

    public enum WdWordDialog { wdDialogContentControlProperties = 2394 }

    public enum WdBuiltInStyle { wdStyleNormal = -1, wdStyleHeading1 = -2, wdStyleHeading2 = -3, wdStyleHeading3 = -4 }

    public enum WdCompatibilityMode { wdWord2013 = 15 }
}
