using System;

namespace Engine.Navigator.IxroRa
{
    /// <summary>
    /// The arrays are shared, public and mutable, and getSupportedFormatsFor returns them directly.
    /// Changing an element changes it for every later caller.
    /// </summary>
    public static class IxroRaObjectsFormats
    {
        /// <summary>
        /// The set of the exports formats that can we performed
        /// for any IxroRa object type.
        /// </summary>
        public static string[] IxroRaSomethingObjectSupportedFormats = { ".pdf", ".tiff", ".png", ".jpeg", ".bmp", ".gif" };
        /// <summary>
        /// The set of the exports formats that can we performed
        /// for any IxroRa object type that doesn't suppor the print job.
        /// </summary>
        public static string[] IxroRaSomethingObjectNoPrintSupportedFormats = { ".png", ".jpeg", ".bmp", ".gif" };
        /// <summary>
        /// The set of the exports formats that can we performed
        /// for any IxroRa table box object type.
        /// </summary>
        public static string[] IxroRaSomethingTableSupportedFormats = { ".pdf", ".tiff", ".png", ".jpeg", ".bmp", ".gif", ".csv", ".skv", ".tab" };
        /// <summary>
        /// The set of the exports formats that can we performed
        /// for any IxroRa report object type.
        /// </summary>
        public static string[] IxroRaSomethingReportSupportedFormats = { ".pdf", ".tiff" };
        /// <summary>
        /// The set of the exports formats that can we performed
        /// for any IxroRa sheet object type.
        /// </summary>
        public static string[] IxroRaSomethingSheetSupportedFormats = { ".png", ".jpeg", ".bmp", ".gif" };

        /// <summary>
        /// Gets the supported formats for the specified type
        /// </summary>
        /// <param name="type">The IxroRa Object type</param>
        /// <returns>The set of formats</returns>
        public static string[] getSupportedFormatsFor(IxroRaObjectType type)
        {
            // Sheet formats are the same as the no-print formats, and reports allow only ".pdf"
            // and ".tiff".
            switch (type)
            {
                // The unknown type
                case IxroRaObjectType.Unknown:
                    // No formats
                    return new String[] { };

                // Stake for all types of objects
                case IxroRaObjectType.Button:
                case IxroRaObjectType.Linearrow:
                case IxroRaObjectType.Customobject:
                case IxroRaObjectType.Bookmarkobject:
                case IxroRaObjectType.Slider_Derived:
                case IxroRaObjectType.Slider:
                case IxroRaObjectType.Container:
                    // Assign export formats
                    return IxroRaSomethingObjectNoPrintSupportedFormats;

                // Stake for all types of TableBoxs
                case IxroRaObjectType.Tablebox:
                case IxroRaObjectType.Pivottable:
                case IxroRaObjectType.Straighttablebox:
                    // Assign export formats
                    return IxroRaSomethingTableSupportedFormats;

                // Stake for all types of Charts
                case IxroRaObjectType.Barchart:
                // Charts get the table formats, including ".csv", ".skv" and ".tab".
                case IxroRaObjectType.Piechart:
                case IxroRaObjectType.Scatterchart:
                case IxroRaObjectType.Linechart:
                case IxroRaObjectType.Combochart:
                case IxroRaObjectType.Gridchart:
                case IxroRaObjectType.Radarchart:
                case IxroRaObjectType.Gaugechart:
                case IxroRaObjectType.Chart_Derived:
                case IxroRaObjectType.Blockchart:
                case IxroRaObjectType.Funnelchart:
                case IxroRaObjectType.Mekkochart:
                    // Assign export formats
                    return IxroRaSomethingTableSupportedFormats;

                // The sheets
                case IxroRaObjectType.Sheet:
                    return IxroRaSomethingSheetSupportedFormats;

                // The report
                case IxroRaObjectType.Report:
                    return IxroRaSomethingReportSupportedFormats;

                // Done
                default:
                    // Any type not listed above, including types added to the enum later, gets the
                    // full print and image list. Only Unknown gets an empty array.
                    return IxroRaSomethingObjectSupportedFormats;
            }


        }
    }

}
