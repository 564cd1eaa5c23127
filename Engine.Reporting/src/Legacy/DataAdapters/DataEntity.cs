/*
 * Adapts a data object to the entity interface. Only data nodes flagged as object nodes count, and
 * the entity ID is read once, at construction, from the first of them. The system flag, label and
 * name throw instead of returning a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.DataAdapters
{
    internal class DataEntity : DataObj, IReadEntity, IDataEntity
    {
        private readonly string _id;

        public DataEntity(IDataParent dataParent, IEnumerable<IContentNode> contentNodes, IEnumerable<TemplateNodeSettings> templateNodeSettingses, ILifetimeScope lifetimeScope)
            : base(dataParent, contentNodes, templateNodeSettingses, lifetimeScope)
        {
            // DataNodes here is the filtered override below, which reads the node map the base
            // constructor has already built. First throws when no object node exists, so such
            // input fails construction.
            DataNode first = DataNodes.First();
            _id = first.ObjectId;
        }

        protected sealed override IEnumerable<DataNode> DataNodes => base.DataNodes.Where(dn => dn.IsObjectNode);

        #region IDataEntity
        IDataDoc IDataEntity.DataDoc => Doc;
        public string ID => _id;
        bool IDataEntity.IsSystem => throw new NotSupportedException();
        string IDataEntity.Label => throw new NotSupportedException();
        string IDataEntity.Name => throw new NotSupportedException();

        #endregion IDataEntity
    }
}
