/*
 * Filter-field create, read and update for a single parent filter whose id is fixed when the
 * service is built. Reads join each field to its filter and keep only that id. Create and update
 * attach the filter and data connection as session references, reject invalid values, a QvId
 * already used by another field of the same filter and data connection, and an empty value list
 * unless OverrideValues is set, then drop repeated values. Update copies the incoming field onto
 * the stored one, merges the incoming values and removes stored values that are absent from the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using NHibernate;
using NHibernate.Exceptions;
using Garvovex.JaldaRex.Repo.Mappings;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class FilterFieldService : BaseCrudService<FilterField>, IFilterFieldService
	{
		/// <summary>
		/// Builds a service bound to one filter id, which every query and save below uses.
		/// </summary>
		public delegate FilterFieldService Factory(Guid filterId);

		private readonly Guid _filterId;

		public FilterFieldService(ISessionManager sessionManager, QueryUtils queryUtils, Guid filterId, ICrudPermissionFilter<FilterField> permissionFilter) 
			: base(sessionManager, queryUtils, permissionFilter)
        {
            _filterId = filterId;
		}

		public override DataPage<FilterField> GetDataPage(int page = 0, int pageSize = 50, 
            IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            Filter filterAlias = null;
            var query = session.QueryOver<FilterField>()
				.JoinAlias(f => f.Filter, () => filterAlias)
				.Where(() => filterAlias.Id == _filterId)
				;

			// The filter-id restriction is already on the query, so paging, sorting and the extra
			// filters only act on this filter's fields.
			return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters, WhereSubQuery);
		}

		public override FilterField Create(FilterField f)
		{
			var session = GetSession();
			// Load returns a reference by id without reading the row, so the client's Filter value
			// is replaced by the bound one.
			f.Filter = session.Load<Filter>(_filterId);
			
			return base.Create(f);
		}

		public override FilterField OnCreate(FilterField f)
		{
			var session = GetSession();

			// Passing the field's own id keeps an existing row from matching itself.
			if (FindDuplicate(_filterId, f.QvId, f.DataConnection.Id, f.Id) != null)
			{
				throw new ServiceException("Duplicate Filter QvId", ServiceExceptionCode.DuplicateFilterField);
			}

		    // Values are validated before the emptiness check, so a malformed value fails first.
		    f.Values.ForEach(CheckInvalid);

            if (f.Values.Count == 0 && !f.OverrideValues)
            {
                throw new ServiceException("Field with no values", ServiceExceptionCode.NoValuesFilterField);
            }
            // Example: values ("5", numeric), ("5", numeric), ("5", text) leave ("5", numeric) and
            // ("5", text), because IsNumeric is part of the grouping key; a non-empty list stays
            // non-empty.
            FindDuplicates(f.Values).ForEach(v =>
            {
                f.Values.Remove(v);
            });

			f.Filter = session.Load<Filter>(_filterId);
            f.DataConnection = session.Load<DataConnection>(f.DataConnection.Id);
            // The back-reference ties each value to this field when it is saved.
            f.Values.ForEach(v =>
            {
                v.FilterField = f;
            });
            return base.OnCreate(f);
		}


		public override bool Update(FilterField f)
		{
			var session = GetSession();
			f.Filter = session.Load<Filter>(_filterId);

			return base.Update(f);
		}

		protected override bool OnUpdate(FilterField field)
		{
			var session = GetSession();
			if (FindDuplicate(_filterId, field.QvId, field.DataConnection.Id, field.Id) != null)
			{
				throw new ServiceException("Duplicate Filter QvId", ServiceExceptionCode.DuplicateFilterField);
			}

			if (field.Values.Count == 0 && !field.OverrideValues)
			{
				throw new ServiceException("Field with no values", ServiceExceptionCode.NoValuesFilterField);
			}

			field.Filter = GetSession().Load<Filter>(_filterId);
			field.DataConnection = GetSession().Load<DataConnection>(field.DataConnection.Id);

			field.Values.ForEach(CheckInvalid);
			FindDuplicates(field.Values).ForEach(v =>
			{
				field.Values.Remove(v);
			});

			// Changes are written to the persisted instance rather than to the detached object
			// that came in.
			var dbField = session.Get<FilterField>(field.Id);
			dbField.Name = field.Name;
			dbField.Filter = session.Load<Filter>(_filterId);
		    dbField.DataConnection = session.Load<DataConnection>(field.DataConnection.Id);
			dbField.QvId = field.QvId;
			dbField.Description = field.Description;
			dbField.OverrideValues = field.OverrideValues;
            
			// Snapshots let the loop below remove from dbField.Values without altering the list it
			// walks.
			var webValues = field.Values.ToList();
            var dbValues = dbField.Values.ToList();

            webValues.ForEach(v =>
			{
				v.FilterField = dbField;
				// Merge stores each incoming value by its id, inserting it when no stored row
				// matches.
				session.Merge(v);
			});
            

			//delete all values from db not present in web list
			dbValues.ForEach(v =>
			{
				var found = webValues.FirstOrDefault(w => w.Id == v.Id);
				if (found == null)
				{
					dbField.RemoveFilterValue(v);
				}
			});
			
			return true;
		}

		private FilterField FindDuplicate(Guid filterId, string qvId, Guid dataConnectionId, Guid? fieldId)
		{
			return GetSession().QueryOver<FilterField>()
				.Where(field => field.Filter.Id == filterId)
				.Where(field => field.QvId == qvId)
				.Where(field => field.DataConnection.Id == dataConnectionId)
				.Where(field => field.Id != fieldId)
				.SingleOrDefault();
		}

		/// <summary>
		/// Returns every copy after the first of each (Value, IsNumeric, Evaluate) group, so
		/// callers keep the first occurrence.
		/// </summary>
		private IList<FilterFieldValue> FindDuplicates(IList<FilterFieldValue> values)
		{
			return values.GroupBy(v => new { v.Value, v.IsNumeric, v.Evaluate })
				.Where(v => v.Count() > 1)
				.SelectMany(v => v.Skip(1))
				.ToList();
		}

		private void CheckInvalid(FilterFieldValue v)
		{
			if (v.Evaluate && v.IsNumeric)
			{
				throw new ServiceException("Invalid value", ServiceExceptionCode.InvalidFilterFieldValue);
			}

			if (v.IsNumeric)
			{
				try
				{
					// Invariant culture makes "1.5" parse the same on any server locale, while
					// "abc" throws and is reported as an invalid format.
					double.Parse(v.Value, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					throw new ServiceException("Invalid format for numeric field", ServiceExceptionCode.InvalidFilterFieldValue);
				}
			}
		}

	}
}
