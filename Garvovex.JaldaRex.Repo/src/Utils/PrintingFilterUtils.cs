/*
 * Converts repository filter models into Printing filter objects and merges a list of them into a
 * FilterSequence. ToPrintingFilter checks each field and value while building, and throws
 * ArgumentException on the first invalid one, so no partial filter is returned. Each value is
 * classified as numeric (parsed as double), formula (Evaluate), or plain set value, and a value
 * flagged both numeric and formula is rejected. MergeFilters applies the conversion to every
 * filter in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class PrintingFilterUtils
    {
        /// <summary>
        /// Converts an APOD filter to Printing's one (JSON-serializable)
        /// </summary>
        /// <param name="source">Data source object</param>
        /// <returns>Printing Filter object for bookmark creation</returns>
        public static Printing.Filters.Filter ToPrintingFilter(this Model.Filter source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (source.Fields == null)
                throw new ArgumentException("source.fields is null");

            // Kind of Duck-Typed approach, probably dangerous
            var printingFilter = new Printing.Filters.Filter(null);
            // Reassigned from each AddValues call, so the field that is kept is always the
            // instance AddValues returned.
            Printing.Filters.FilterField printingField;

            foreach (var field in source.Fields)
            {
                // A field needs a QvId, a connection and a values list; the QvId and the
                // connection ID are what the Printing field is keyed on.
                if (field == null || string.IsNullOrEmpty(field.QvId) ||
                    field.DataConnection == null || field.Values == null)
                    throw new ArgumentException("Filter contains empty or null fields");

                printingField = new Printing.Filters.FilterField(field.QvId, 
                    field.DataConnection.Id, field.OverrideValues, null);

                foreach (var value in field.Values)
                {
                    if (value == null || string.IsNullOrEmpty(value.Value))
                        throw new ArgumentException(string.Format("Filter contains empty or null values for field {0}", field.Name));
                    if (value.IsNumeric && value.Evaluate)
                        throw new ArgumentException(string.Format("Value {0} for field {1} cannot be a formula and numeric value at the same time", value.Value, value.FilterField.Name));
                    
                    // Parsed with the invariant culture, so "1.5" becomes 1.5 while "1,5" throws
                    // FormatException.
                    if (value.IsNumeric)
                       printingField = printingField.AddValues(
                            new Printing.Filters.FilterFieldValue(double.Parse(value.Value, CultureInfo.InvariantCulture)));
                    else if (value.Evaluate)
                        printingField = printingField.AddValues(
                            new Printing.Filters.FilterFieldValue(value.Value, FilterFieldValueType.Formula));
                    else
                        printingField = printingField.AddValues(
                            new Printing.Filters.FilterFieldValue(value.Value, FilterFieldValueType.SetValue));
                }

                // AddFields' return value replaces printingFilter, the same pattern as AddValues
                // above.
                printingFilter = printingFilter.AddFields(printingField);
            }

            return printingFilter;
        }

        public static FilterSequence MergeFilters(IList<Model.Filter> filters, string initialBookmarkId = null)
        {
            if (filters == null)
                throw new ArgumentNullException("filters");
            // Conversion happens eagerly, so any invalid filter throws before a sequence is built,
            // and a null element reaches ToPrintingFilter as source and throws
            // ArgumentNullException.
            var printingFilters = filters.Select(f => f.ToPrintingFilter()).ToList();

            return new Printing.Filters.FilterSequence(printingFilters, initialBookmarkId);
        }
    }
}
