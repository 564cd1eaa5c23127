/*
 * Enumerations naming report output formats, file extensions, report types, request sources and
 * template formats. ReportOutputFormatId and ReportFileExtensionId share many names but are
 * separate types with different member orders, so their integer values differ: GIF is 9 as an
 * output format but 7 as a file extension, while PDF is 0 in both. Converting between the two must
 * therefore go by name rather than by number, and inserting a member shifts the integer values of
 * every member after it.
 */
namespace Garvovex.JaldaRex.Common.Model
{
    public enum ReportOutputFormatId
    {
        PDF,
        DOC,
        DOCX,
        XLS,
        XLSX,
        PPT,
        PPTX,
        HTML,
        HTM,
        GIF,
        JPEG,
        PNG,
        TIFF,
        XML,
        BMP,
        SKV,
        TAB,
        CSV,
        Excel,
        MsWord,
        IxroRa,
        Qvw,
        Text,
        App,
    }

    public enum ReportFileExtensionId
    {
        PDF,
        DOC,
        DOCX,
        XLS,
        XLSX,
        PPT,
        PPTX,
        GIF,
        JPEG,
        PNG,
        TIFF,
        XML,
        BMP,
        SKV,
        TAB,
        CSV,
        ZIP,
        HTML,
        MHT,
        TXT,
        QVD,
        EMF,
        SVG,
        TIF,
        TSV,
    }

    public enum ReportTypeId
    {
        Excel,
        Html,
        PowerPoint,
        GarvovexEntity,
        Word,
        PixelPerfect,
        Document,
        ExTable,
        Inline,
        IxroRa,
        IxroRaLayout,
        Object,
        Publisher,
        Qvf,
        Report2,
        TabularReport,
        Pivot,
        Qvw,
        WordEngine,
        JaldaRex,
    }

    public enum RequestSourceType
    {
        OnDemand,
        Preview,
        UI,
        API,
        WebApp,
        WebApi,
        WebEngineNest,
    }

    public enum TemplateFormat
    {
        Doc,
        Docm,
        Docx,
        Htm,
        Html,
        Npx,
        Ppt,
        Pptm,
        Pptx,
        Xls,
        Xlsx,
        Xlsm,
        DocxTemplate,
        DotmTemplate,
        DotxTemplate,
        XlsxTemplate,
        XlsmTemplate,
        PivotTemplate,
        PtpTemplate,
        PrintTable,
        QubeView,
        QvLayout,
        QvdTemplate,
        QvwTemplate,
    }
}
