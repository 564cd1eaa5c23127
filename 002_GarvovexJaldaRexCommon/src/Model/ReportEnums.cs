namespace Garvovex.JaldaRex.Common.Model
{
    /// <summary>
    /// HTM and HTML are both formats here but are absent from ReportFileExtensionId, which adds
    /// ZIP. The two enums are not parallel, so an ordinal cast between them maps wrong values.
    /// </summary>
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
        CSV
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
    }

    public enum ReportTypeId
    {
        Excel,
        Html,
        PowerPoint,
        GarvovexEntity,
        Word,
        PixelPerfect,
    }

    public enum RequestSourceType
    {
        OnDemand,
        Preview,
    }

    /// <summary>
    /// The Docm, Pptm and Xlsm templates have no output-format counterpart.
    /// </summary>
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
        Xlsm
    }
}
