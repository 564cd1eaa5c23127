/*
 * Turns an uploaded Excel workbook into ImportFiltersAndRecipientsData. The first worksheet yields
 * filters, the second users and the third groups, and each sheet is read as a string table whose
 * header row supplies the column names in the nested constant classes. Filter cells hold text such
 * as Region={North, "South"}. FilterRegex splits that text into field and value-list pairs, and
 * ValueRegex splits each comma-separated list. User cells for filters, groups and roles reuse the
 * same list splitter, and every enabled flag goes through ConvertToBool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Cells;
using Garvovex.JaldaRex.Common.Task;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    public class FilterAndRecipientConverter : IFilterAndRecipientConverter
    {
        /// <summary>
        /// Header texts expected in the first row of the filters sheet.
        /// </summary>
        public static class ImportFilterColumnName
        {
            public const string Name = "Name";
            public const string Description = "Description";
            public const string App = "App";
            public const string Enabled = "Enabled";
            public const string Connection = "Connection";
            public const string TextValues = "Values";
            public const string NumericValues = "Numeric Values";
            public const string FormulaValues = "Formulas";
        }

        /// <summary>
        /// Header texts for the users sheet; Name is read from the "Username" column.
        /// </summary>
        public static class ImportUserColumnName
        {
            public const string Company = "Company";
            public const string Department = "Department";
            public const string DomainAccount = "Domain Account";
            public const string Email = "E-mail";
            public const string Enabled = "Enabled";
            public const string FilterNames = "Filters";
            public const string GroupNames = "Groups";
            public const string RoleNames = "Roles";
            public const string JobTitle = "Job Title";
            public const string Locale = "Locale";
            public const string Name = "Username";
            public const string Nickname = "Nickname";
            public const string Office = "Office";
            public const string Password = "Password";
            public const string Timezone = "Time Zone";
            public const string Title = "Title";
        }

        public static class ImportGroupColumnName
        {
            public const string Name = "Name";
            public const string Description = "Description";
        }

        /// <summary>
        /// Each match is one field={values} clause. The field is either bracketed, which allows
        /// spaces but no brackets or '=', or bare, and it must end in a non-space. The braces may
        /// hold anything but other braces. Leading commas and spaces are consumed so that clauses
        /// can be separated by commas. A clause with no field still matches, with an empty field
        /// group.
        /// </summary>
        public static readonly Regex FilterRegex = new Regex(@"[\,\s]*((\[(?<field>([^\[\]=]*[^\[\]=\s][^\[\]=]*))\])|(?<field>[^\[\]=]*[^\[\]=\s]))?\s*=\s*\{(?<values>[^\{\}]*)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Each match is one list item: either a double-quoted string with inner quotes doubled,
        /// whose commas stay inside the item, or an unquoted run without commas that holds at least
        /// one character that is neither a space nor a quote.
        /// </summary>
        public static readonly Regex ValueRegex = new Regex(@"\s*(?<value>((\""([^\""]|(\""{2}))+\"")|([^\,]*[^\,\""\s][^\,]*)))", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Removes one quote at the start and one at the end, unwrapping a quoted item.
        /// </summary>
        public static readonly Regex LeadingTrailingQuoteRegex = new Regex(@"^\""|\""$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Sheets are taken by position, not by name, and each exported row becomes one entry. A
        /// column name missing from a sheet's header row makes the DataRow lookup throw.
        /// </summary>
        public ImportFiltersAndRecipientsData Convert(Stream file)
        {
            var data = new ImportFiltersAndRecipientsData();
            var excel = new Workbook(file);

            var table = ExtractDataTable(excel.Worksheets[0]);
            foreach (DataRowView row in table.DefaultView)
            {
                // Numeric Values are converted to double with the invariant format, so 1.5 parses
                // and non-numeric text throws a FormatException out of Convert.
                data.Filters.Add(new ImportFilter
                {
                    AppName = row.Row.Field<string>(ImportFilterColumnName.App),
                    ConnectionName = row.Row.Field<string>(ImportFilterColumnName.Connection),
                    Description = row.Row.Field<string>(ImportFilterColumnName.Description),
                    Enabled = ConvertToBool(row.Row[ImportFilterColumnName.Enabled]),
                    FormulaValues = ParseFilterValue<string>(row.Row.Field<string>(ImportFilterColumnName.FormulaValues)),
                    Name = row.Row.Field<string>(ImportFilterColumnName.Name),
                    NumericValues = ParseFilterValue<double>(row.Row.Field<string>(ImportFilterColumnName.NumericValues)),
                    TextValues = ParseFilterValue<string>(row.Row.Field<string>(ImportFilterColumnName.TextValues))
                });
            }

            table = ExtractDataTable(excel.Worksheets[1]);
            foreach (DataRowView row in table.DefaultView)
            {
                // Filters, Groups and Roles cells are comma-separated lists, and an empty cell
                // gives null rather than an empty list.
                data.Users.Add(new ImportUser
                {
                    Company = row.Row.Field<string>(ImportUserColumnName.Company),
                    Department = row.Row.Field<string>(ImportUserColumnName.Department),
                    DomainAccount = row.Row.Field<string>(ImportUserColumnName.DomainAccount),
                    Email = row.Row.Field<string>(ImportUserColumnName.Email),
                    Enabled = ConvertToBool(row.Row[ImportUserColumnName.Enabled]),
                    FilterNames = SplitAndCleanConcatenatedStrings(row.Row.Field<string>(ImportUserColumnName.FilterNames)),
                    GroupNames = SplitAndCleanConcatenatedStrings(row.Row.Field<string>(ImportUserColumnName.GroupNames)),
                    RoleNames = SplitAndCleanConcatenatedStrings(row.Row.Field<string>(ImportUserColumnName.RoleNames)),
                    JobTitle = row.Row.Field<string>(ImportUserColumnName.JobTitle),
                    Locale = row.Row.Field<string>(ImportUserColumnName.Locale),
                    Name = row.Row.Field<string>(ImportUserColumnName.Name),
                    Nickname = row.Row.Field<string>(ImportUserColumnName.Nickname),
                    Office = row.Row.Field<string>(ImportUserColumnName.Office),
                    Password = row.Row.Field<string>(ImportUserColumnName.Password),
                    Timezone = row.Row.Field<string>(ImportUserColumnName.Timezone),
                    Title = row.Row.Field<string>(ImportUserColumnName.Title)
                });
            }

            table = ExtractDataTable(excel.Worksheets[2]);
            foreach (DataRowView row in table.DefaultView)
            {
                data.Groups.Add(new ImportGroup
                {
                    Name = row.Row.Field<string>(ImportGroupColumnName.Name),
                    Description = row.Row.Field<string>(ImportGroupColumnName.Description)
                });
            }

            return data;
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise each ValueRegex match gives one entry,
        /// with its outer quotes stripped and doubled quotes collapsed. For example, a, "b, c", "x
        /// ""y""" gives a, then b, c, then x "y". Bare commas never match, so a,,b gives only a and
        /// b.
        /// </summary>
        private List<string> SplitAndCleanConcatenatedStrings(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return null;
            }

            var result = new List<string>();
            MatchCollection matches = ValueRegex.Matches(val);

            for (int i = 0; i < matches.Count; ++i)
            {
                string valString = matches[i].Groups["value"].Value;
                // Trimming comes first because the greedy unquoted branch keeps trailing spaces,
                // and the quote check must see the item's real ends.
                string valStrippedOfQuotations = LeadingTrailingQuoteRegex.Replace(valString.Trim(), string.Empty);
                string valUnescaped = valStrippedOfQuotations.Replace("\"\"", "\"");

                result.Add(valUnescaped);
            }

            return result;
        }

        /// <summary>
        /// A null worksheet yields an empty table, so the caller's loop adds nothing.
        /// </summary>
        private DataTable ExtractDataTable(Worksheet worksheet)
        {
            if (worksheet == null)
            {
                return new DataTable();
            }

            worksheet.Cells.DeleteBlankRows();
            Range cells = worksheet.Cells.MaxDisplayRange;
            // The first row becomes the column names. ExportAsString makes every cell a string,
            // which the Field<string> reads and the text path of ConvertToBool rely on.
            DataTable table = worksheet.Cells.ExportDataTable(0, 0, cells.RowCount, cells.ColumnCount, new ExportTableOptions { ExportColumnName = true, ExportAsString = true });

            return table;
        }

        /// <summary>
        /// Returns true for a bool true or, ignoring case, the text true or yes. Anything else
        /// gives false, including null, DBNull, 1 and Y.
        /// </summary>
        private bool ConvertToBool(object val)
        {
            if (val is bool)
            {
                return (bool)val;
            }

            var valString = val as string;
            if (string.IsNullOrEmpty(valString))
            {
                return false;
            }

            valString = valString.ToLowerInvariant();
            if (valString == "true" || valString == "yes")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the text is empty or holds no clause. Otherwise it returns one entry
        /// per clause that names a field. For example, with T as double, Price={1.5, 2}, [Unit
        /// Cost]={3} gives Price with 1.5 and 2, then Unit Cost with 3.
        /// </summary>
        public List<ImportFilterValue<T>> ParseFilterValue<T>(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return null;
            }

            MatchCollection filters = FilterRegex.Matches(v);

            if (filters.Count == 0)
            {
                return null;
            }

            var filterValues = new List<ImportFilterValue<T>>();

            Type underlyingType = typeof(T);
            // Convert.ChangeType cannot target Nullable<T>, so the conversion uses the inner type
            // and the cast to T wraps the result. For T as double?, the text 2 becomes a double?
            // holding 2.
            if (underlyingType.IsGenericType && underlyingType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var converter = new NullableConverter(underlyingType);
                underlyingType = converter.UnderlyingType;
            }

            for (int i = 0; i < filters.Count; ++i)
            {
                string field = filters[i].Groups["field"].Value;

                // A clause such as ={x} matches without a field and is dropped.
                if (string.IsNullOrEmpty(field))
                {
                    continue;
                }

                string valuesStr = filters[i].Groups["values"].Value;
                List<string> valuesStrs = SplitAndCleanConcatenatedStrings(valuesStr);
                // Empty braces make the splitter return null, so the field is kept with an empty
                // value list.
                IEnumerable<string> values = valuesStrs ?? new List<string>();
                Func<string, T> typeConversion = val => (T)System.Convert.ChangeType(val, underlyingType, NumberFormatInfo.InvariantInfo);
                var typedValues = values.Select(typeConversion).ToList();

                filterValues.Add(new ImportFilterValue<T>
                {
                    FieldName = field,
                    FieldValues = typedValues
                });
            }

            return filterValues;
        }
    }
}
