/*
 * Turns raw query-string values for paged API endpoints into typed values and filters. Offset and
 * limit become non-negative integers, the sort string becomes an ordered list of field/ascending
 * pairs checked against an allow-list, and app or report ids become nullable GUIDs; malformed
 * input ends in a ServiceException with the MalformedParameters code. CreateAppFilter turns a
 * parsed app id into an equality filter, and ToPrintingFilter maps an API field selection onto a
 * one-field printing filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.Printing.Filters;
using QueryFilter = Garvovex.JaldaRex.WebEngine.Model.QueryFilter;
using Filter = Garvovex.Printing.Filters.Filter;
using FilterFieldValue = Garvovex.Printing.Filters.FilterFieldValue;
using FilterField = Garvovex.Printing.Filters.FilterField;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    public static class ApiParametersHelper
    {
        /// <summary>
        /// Prepended to the field name in ToPrintingFilter to form the printing field id.
        /// </summary>
        private const string FieldIdPrefix = "F\\";

        /// <summary>
        /// Converts all five raw values in one call, so a bad value aborts with the first
        /// ServiceException raised, in the order offset, limit, sorting, app id, report id.
        /// </summary>
        public static void GetParametersInTheRightForm(string offset, string limit, string sorting, 
            List<string> allowedSortingValues, string appId, string reportId, out int convertedOffset, 
            out int convertedLimit, out IList<KeyValuePair<string, bool>> convertedSorting, out Guid? convertedAppId, out Guid? convertedReportId)
        {
            convertedOffset = ConvertOffsetOrLimit(offset);
            convertedLimit = ConvertOffsetOrLimit(limit);
            convertedSorting = ConvertSorting(sorting, allowedSortingValues);
            convertedAppId = ConvertAppIdOrReportId(appId);
            convertedReportId = ConvertAppIdOrReportId(reportId);
        }

        public static void GetParametersInTheRightForm(string offset, string limit, string sorting,
            List<string> allowedSortingValues, string appId, out int convertedOffset,
            out int convertedLimit, out IList<KeyValuePair<string, bool>> convertedSorting, out Guid? convertedAppId)
        {
            convertedOffset = ConvertOffsetOrLimit(offset);
            convertedLimit = ConvertOffsetOrLimit(limit);
            convertedSorting = ConvertSorting(sorting, allowedSortingValues);
            convertedAppId = ConvertAppIdOrReportId(appId);
        }

        /// <summary>
        /// A missing id is not an error and yields null, so callers can treat it as no filter; text
        /// that is present but not a GUID is rejected.
        /// </summary>
        public static Guid? ConvertAppIdOrReportId(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            Guid convertedId;
            if (!Guid.TryParse(id, out convertedId))
                throw new ServiceException("Given Id is not a valid GUID.", ServiceExceptionCode.MalformedParameters);

            return convertedId;
        }

        /// <summary>
        /// Each comma-separated entry is an optional '+' (ascending, the default) or '-'
        /// (descending) and a field name; each pair holds the name without its sign and true for
        /// ascending. Example: " name , -date" gives (name, true) then (date, false); blank entries
        /// as in "a,,b" are skipped, and a null string gives an empty list.
        /// </summary>
        public static IList<KeyValuePair<string, bool>> ConvertSorting(string sorting, List<string> allowedSortingValues)
        {
            IList<KeyValuePair<string, bool>> sort = new List<KeyValuePair<string, bool>>();

            if (sorting == null)
            {
                return sort;
            }
            var splitSorting = sorting.Split(',').ToList();
            splitSorting.ForEach(v =>
            {
                v = v.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    if (v[0].IsNotAny('+', '-'))
                    {
                        v = "+" + v;
                    }
                    // The allow-list is compared with the lower-cased field name, so its entries
                    // must be lower case; a null or empty allow-list lets any field through.
                    if (allowedSortingValues != null && allowedSortingValues.Count > 0 && !allowedSortingValues.Contains(v.Substring(1).ToLowerInvariant()))
                    {
                        throw new ServiceException("Invalid parameter in query string", ServiceExceptionCode.MalformedParameters);
                    }
                    // Looks for the same field already added with the opposite direction, so
                    // "+name,-name" is rejected.
                    if (sort.Contains(new KeyValuePair<string, bool>(v.Substring(1), v.IndexOf('+') < 0)))
                    {
                        throw new ServiceException("Conflicting parameters in query string", ServiceExceptionCode.MalformedParameters);
                    }
                    sort.Add(new KeyValuePair<string, bool>(v.Substring(1), v.IndexOf('+') >= 0));
                }
            });

            return sort;
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for a null string, so an absent offset or limit becomes 0;
        /// non-numeric or out-of-range text becomes a ServiceException, and negative values are
        /// refused.
        /// </summary>
        public static int ConvertOffsetOrLimit(string parameterToBeConverted)
        {
            int convertedParameter;
            try
            {
                convertedParameter = Convert.ToInt32(parameterToBeConverted);
            }
            catch (Exception)
            {
                throw new ServiceException("Invalid parameter in query string", ServiceExceptionCode.MalformedParameters);
            }

            if (convertedParameter < 0)
            {
                throw new ServiceException("Wrong parameters", ServiceExceptionCode.MalformedParameters);
            }
            return convertedParameter;
        }

        /// <summary>
        /// Equality filter on the related app's id; null when no app id was given, so callers
        /// append it only when present.
        /// </summary>
        internal static QueryFilter CreateAppFilter(Guid? appId)
        {
            if (!appId.HasValue)
                return null;

            return new QueryFilter
            {
                Field = "App.Id",
                Op = QueryFilterOperation.Equals,
                Value = appId.ToString(),
                Type = QueryFilterFieldType.Guid
            };
        }

        /// <summary>
        /// Returns null when there is no selection or no field name. Each value is added as a
        /// number, parsed with the invariant culture so '.' is the decimal separator, or as text,
        /// as IsNumeric says; any empty or null value fails the request with 400 Bad Request.
        /// </summary>
        public static Filter ToPrintingFilter(ApiFieldSelection apiFieldSelection, Guid connectionGuid)
        {
            if (apiFieldSelection == null || apiFieldSelection.FieldName == null)
                return null;

            FilterField filterField = new FilterField(FieldIdPrefix + apiFieldSelection.FieldName, connectionGuid);
            foreach (var val in apiFieldSelection.SelectedValues)
            {
                if (string.IsNullOrEmpty(val))
                {
                    throw new ApiException(HttpStatusCode.BadRequest,
                        $"Selections contain empty or null values for field {filterField.Name}");
                }

                if (apiFieldSelection.IsNumeric)
                    filterField = filterField.AddValues(new FilterFieldValue(double.Parse(val, CultureInfo.InvariantCulture)));
                else
                    filterField = filterField.AddValues(new FilterFieldValue(val, FilterFieldValueType.Text));
            }

            // The filter holds exactly one field, carrying the selected values in their given
            // order.
            var retVal = new Filter();
            retVal = retVal.AddFields(filterField);
            return retVal;
        }
    }
}
