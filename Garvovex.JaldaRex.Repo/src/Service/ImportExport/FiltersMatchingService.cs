/*
 * Ranks stored filters against the filters of an imported report. The public entry point resolves
 * each imported data connection to its stored counterpart, loads the stored filters on those
 * connections, and pairs every imported filter and object filter with every loaded filter.
 * FilterMatch gives each pair a level by comparing fields on name, override flag, mapped
 * connection and values. The results are grouped by imported filter id and each group is sorted.
 * The connection id map is read by indexer, so it must hold every connection an imported field
 * references.
 */
using AutoMapper;
using NHibernate;
using NHibernate.Criterion;
using Garvovex.Linq;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class FiltersMatchingService : BaseService, IFiltersMatchingService
    {
        private readonly IMapper _mapper;
        /// <summary>
        /// Read only for IncludeUserFiltersInLists when loading candidate filters.
        /// </summary>
        private readonly Options _options;

        public FiltersMatchingService(ISessionManager sessionManager, IMapper mapper, Options options) : base(sessionManager)
        {
            _mapper = mapper;
            _options = options;
            if(sessionManager == null) throw new ArgumentNullException("sessionManager");
        }

        public Dictionary<Guid, List<FilterWithMatching>> GetMatchingFilters(ReportImport reportImport)
        {
            var matchingConnections = new List<DataConnection>();
            var reportToDbConnectionIds = new Dictionary<Guid, Guid>();
            // Dictionary.Add throws if two imported connections share an Id; the map turns
            // imported connection ids into stored ones so fields can be compared across the two
            // sides.
            reportImport.DataConnections.ForEach(c => { matchingConnections.Add(GetSession().Get<DataConnection>(c.MatchingConnectionId)); reportToDbConnectionIds.Add(c.Id, c.MatchingConnectionId); });

            var filtersOnConnection = LoadFiltersOnConnections(matchingConnections);

            var filtersToMatch = reportImport.Filters.Concat(reportImport.ObjectFilters);

            return GetMatchingFilters(filtersOnConnection, filtersToMatch, reportToDbConnectionIds);
        }

        public Dictionary<Guid, List<FilterWithMatching>> GetMatchingFilters(List<Filter> allFilters, IEnumerable<ReportImportFilter> filtersToMatch, Dictionary<Guid, Guid> reportToDbConnectionIds)
        {
            var match = new Dictionary<Guid, List<FilterWithMatching>>();

            foreach (var filterToMatch in filtersToMatch)
            {
                foreach (var filter in allFilters)
                {
                    var matchLevel = FilterMatch(filterToMatch, filter, reportToDbConnectionIds);
                    // Every pair is recorded, NoMatch included, so each imported filter gets one
                    // entry per loaded filter; with no loaded filters it gets no key at all.
                    AddMatch(match, filterToMatch, filter, matchLevel);
                }
            }

            foreach (var filtersWithMatching in match.Values)
			{
				filtersWithMatching.Sort(new FilterMatchingComparer());
            }

            return match;
        }

        public FilterMatchingLevel FilterMatch(ReportImportFilter filterToImport, Filter dbFilter, Dictionary<Guid, Guid> reportToDbConnectionIds)
        {
            // The first flag means every imported field has a stored field with the same name,
            // override flag and mapped connection; the second also needs that field's values to
            // cover the imported values.
            bool namesAreaMatching = true;
            bool namesValuesMatching = true;

            foreach (var importField in filterToImport.Fields)
            {
                var fieldsWithMatchingNames = dbFilter.Fields.Where(ff => ff.OverrideValues == importField.OverrideValues && ff.Name == importField.Name &&
                                                                          reportToDbConnectionIds[importField.DataConnection.Id] == ff.DataConnection.Id).ToList();

                bool hasMatchingName = fieldsWithMatchingNames.Any();
                namesAreaMatching &= hasMatchingName;
                namesValuesMatching &= hasMatchingName;

                // After one field fails, the value check is skipped for the rest, since the flag
                // can no longer recover.
                if (namesValuesMatching)
                {
                    namesValuesMatching &= fieldsWithMatchingNames.Any(ff => FilterFieldValuesExactMatch(importField, ff));
                }			
            }

            if (namesValuesMatching) 
            {
                // Example: import has A and B, stored has A, B and C; everything matches, yet 3 >
                // 2 gives HasExtraFields.
                if (dbFilter.Fields.Count > filterToImport.Fields.Count) return FilterMatchingLevel.HasExtraFields;

                foreach (var importFilterField in filterToImport.Fields)
                {
                    // Reached only when every imported field matched by name and values, so a
                    // stored field with the same name, connection and values always exists here.
                    var matchingDbFilterField = dbFilter.Fields.First(f => importFilterField.OverrideValues == f.OverrideValues && importFilterField.Name == f.Name &&
                                                                           reportToDbConnectionIds[importFilterField.DataConnection.Id] == f.DataConnection.Id && FilterFieldValuesExactMatch(importFilterField, f));

                    // Example: imported A{1} matched stored A{1,3}; the stored field carries more
                    // values, so the result drops to FieldsMatch.
                    if (matchingDbFilterField.Values.Count > importFilterField.Values.Count)
                    {
                        return FilterMatchingLevel.FieldsMatch;
                    }
                }

                // An import with no fields reaches here only if the stored filter has no fields
                // either; otherwise the count check above returns HasExtraFields.
                return FilterMatchingLevel.FieldValuesMatch;
            }
			else if (namesAreaMatching)
			{
                if (dbFilter.Fields.Count > filterToImport.Fields.Count) return FilterMatchingLevel.HasExtraFields;

                return FilterMatchingLevel.FieldsMatch;
			}
            else
            {
                return FilterMatchingLevel.NoMatch;
            }
        }

        /// <summary>
        /// Entries are keyed by imported filter Id, so two imported filters sharing an Id share one
        /// list.
        /// </summary>
        private void AddMatch(Dictionary<Guid, List<FilterWithMatching>> match, ReportImportFilter key, Filter value, FilterMatchingLevel level)
		{
            var filterWithMatching = new FilterWithMatching
            {
                Filter = _mapper.Map<ReportImportFilter>(value),
                Matching = level
            };

            if (match.ContainsKey(key.Id))
			{
                match[key.Id].Add(filterWithMatching);
			}
            else
			{
                match[key.Id] = new List<FilterWithMatching> { filterWithMatching };
			}
        }

        /// <summary>
        /// One-directional: each value of the imported field must appear in the stored field with
        /// all four properties equal; an imported field with no values always passes.
        /// </summary>
        private bool FilterFieldValuesExactMatch(ReportImportFilterField field1, FilterField field2)
        {
            return field1.Values.All(ff1V => field2.Values.Any(ff2V => ff1V.Value.Equals(ff2V.Value) && ff1V.DisplayValue.Equals(ff2V.DisplayValue) &&
                                                                                               ff1V.IsNumeric.Equals(ff2V.IsNumeric) && ff1V.Evaluate.Equals(ff2V.Evaluate)));
        }

        private Dictionary<Guid, Guid> ReportToDatabaseConnectionIds(Dictionary<ReportImportDataConnection, DataConnection> reportToDataConnections)
        {
            var reportToDbConnectionIds = new Dictionary<Guid, Guid>();
            foreach(var reportToDataConnection in reportToDataConnections)
            {
                // The indexer overwrites, so if two keys share an Id the last one wins.
                reportToDbConnectionIds[reportToDataConnection.Key.Id] = reportToDataConnection.Value.Id;
            }

            return reportToDbConnectionIds;
        }

        private List<Filter> LoadFiltersOnConnections(List<DataConnection> connections)
        {
            var filterFields = GetSession().QueryOver<FilterField>().Where(ff => ff.DataConnection.IsIn(connections)).List();
            // Filters are gathered through their fields, so a filter with no fields is never found
            // here.
            var filters = filterFields.Select(ff => ff.Filter).Distinct().ToList();

            if (!_options.IncludeUserFiltersInLists)
            {
                // Any filter that has a recipient row counts as a user filter and is removed.
                var userFilters = GetSession().QueryOver<FilterToRecipient>().Select(ftr => ftr.Filter.Id).List<Guid>();
                filters.RemoveAll(f => userFilters.Contains(f.Id));
            }

            var apps = connections.Select(c => c.App).Distinct().ToList();

            // Field-less filters are added after the user-filter removal, so that removal never
            // drops them; they are limited to the apps of the given connections.
            var emptyFilterFields = GetSession().QueryOver<Filter>().Where(f => f.App.IsIn(apps)).Where(Restrictions.IsEmpty("Fields")).List();

            filters.AddRange(emptyFilterFields);

            return filters;

        }
    }
}
