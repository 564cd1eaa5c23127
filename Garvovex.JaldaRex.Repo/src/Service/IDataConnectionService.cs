/*
 * Manages data connections: CRUD and paging, a cache stream for each connection, saved fields,
 * variables and entities, cache status, cache generation runs, and aborting reloads. It also hands
 * out sub-services scoped to one connection, for fields, field values, variables, entities and
 * reports.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IDataConnectionService :
        ICrudPagedService<DataConnection>,
        IPagedService<DataConnection>,
        ICrudService<DataConnection>
    {
        void SaveCacheStream(Guid connectionId, Stream cacheStream);
        void DeleteCacheStream(Guid connectionId);
        FileStream GetCacheStream(Guid connectionId);
        void SaveConnectionFields(Guid connectionId, List<DataConnectionField> fields);
        void SaveConnectionVariables(Guid connectionId, List<IxroRaVariable> variables);
        void SaveConnectionEntities(Guid connectionId, List<IxroRaEntity> entities);
        
		/// <summary>
		/// The status description is optional and defaults to null.
		/// </summary>
		void UpdateCacheStatus(Guid connectionId, DataConnection.CacheStatusEnum status, string statusDescription = null);

        IDataConnectionFieldsService GetFieldsCacheService(Guid connectionId);
        /// <summary>
        /// The field-value service is scoped to both a connection id and a field id.
        /// </summary>
        IDataConnectionFieldValuesService GetValuesCacheService(Guid connectionId, Guid fieldId);
        IDataConnectionVariablesService GetVariablesService(Guid connectionId);
        /// <summary>
        /// Takes a flag saying whether the connection string was edited, and returns the
        /// DataConnection.
        /// </summary>
        DataConnection RunGenerateCacheTask(Guid connectionId, bool connectionStringEdited);

        IDataConnectionQvEntityService GetQvEntityService(Guid connectionId);
        IDataConnectionReportsService GetReportsService(Guid connectionId);

        /// <summary>
        /// Unlike the getters around it, this one is keyed by a task id.
        /// </summary>
        ITimeBasedTriggerService GetTriggerService(Guid taskId);

        DataConnection AbortAllReloads(Guid connectionId);
    }
}
