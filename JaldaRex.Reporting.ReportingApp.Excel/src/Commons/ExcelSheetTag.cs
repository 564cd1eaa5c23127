using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
    /// <summary>
    /// Defines whether an entity is a template tag or just regular data.
    /// </summary>
    public enum ExcelSheetEntityKind
    {
        /// <summary>
        /// Template tag
        /// </summary>
        kTemplateEntity = 0,

        /// <summary>
        /// A row to remove from the sheet.
        /// </summary>
        kDeleteRow,

        /// <summary>
        /// Template tag, by the names the tag factory and the sheet entity use.
        /// </summary>
        kReplaceValue = kTemplateEntity,
        Custom = kTemplateEntity
    }

    /// <summary>
    /// Interface for template tags.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("A74F5457-F9C7-4292-BCCF-B20F7A910C6C")]
    public interface IExcelTag
    {
        /// <summary>
        /// Gets/sets the type of the entity.
        /// </summary>
        ExcelSheetEntity SheetEntity { get; set; }
    }
}
