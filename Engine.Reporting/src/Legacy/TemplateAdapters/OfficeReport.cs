/*
 * Adapts an office report node to the legacy template interfaces. The constructor gathers template
 * settings from the node's template and from its content nodes, then builds entities through
 * factories chosen by settings type. It stores them in an ordered dictionary keyed by lower-cased
 * name. The Template property copies the template bytes to a temporary file, opens it in the
 * report format and deletes the file. BeginProduce/EndProduce keep a nesting counter, and the
 * opened template is cached only while that counter is positive. Entities are looked up by
 * case-insensitive name or by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac.Features.Indexed;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;
using OfficeReportNode = Garvovex.Reporting.Reports.Tree.Content.OfficeReportNode;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal partial class OfficeReport : ITemplate, ITemplateEntityList, ITemplateEntityArray, IBaseList
    {
        private readonly OfficeReportNode _officeReportNode;
        private readonly IApplication _app;
        private readonly IIndex<Type, TemplateEntityFactory> _templateEntityFactories;
        /// <summary>
        /// Insertion order is kept so the same entities can be reached both by name and by numeric
        /// position; Add throws on a duplicate key, so two entities whose names differ only in case
        /// cannot both be stored.
        /// </summary>
        private readonly OrderedDictionary _entities = new OrderedDictionary();
        /// <summary>
        /// Count of open produce sessions, changed atomically; while above zero, Template hands out
        /// one cached file.
        /// </summary>
        private int _producingLock;
        private IReportingFile _template;
        private IFileFormat _reportFormat;

        public OfficeReport(
            OfficeReportNode officeReportNode, IApplication app, IIndex<Type, TemplateEntityFactory> templateEntityFactories)
        {
            _officeReportNode = officeReportNode;
            _app = app;
            _templateEntityFactories = templateEntityFactories;

            InitializeFromNode();
        }

        private void InitializeFromNode()
        {
            // Contained (child) settings are grouped under their parent's id and all others under
            // their own id, so each group gives one entry: its first non-contained settings plus
            // the contained ones as children; groups with a null key are dropped.
            var templateEntityInfos = _officeReportNode.TemplateNode
                .TemplateNodeSettings
                .Union(                    
                    _officeReportNode
                    .Y<ContentNode>(n => n.Children)
                    .OfType<IContentNode>()
                    .NotNull(c => c.TemplateNode)
                    .Select(tn => tn.Settings)
                )
                .NotNull()
                .Distinct()
                .GroupBy(s => s is TemplateContainedNodeSettings ? (((TemplateContainedNodeSettings) s).TemplateParentId) : s.TemplateId)
                .Where(g => g.Key != null)
                .Select(g => new
                {
                    id = g.Key,
                    settings = g.ExceptType(typeof(TemplateContainedNodeSettings))
                        .First(),
                    children = g.OfType<TemplateContainedNodeSettings>()
                });

            // Emptied first so a second run cannot hit duplicate keys.
            _entities.Clear();
            foreach (var entity in templateEntityInfos
                .GroupBy(templateEntityInfo => templateEntityInfo.settings.GetType())
                .SelectMany(templateEntityInfoGroup =>
                {
                    // The factory is picked once per group, keyed by the runtime type of the
                    // settings object.
                    var factory = _templateEntityFactories[templateEntityInfoGroup.Key];

                    // The selector given to Y yields GetChildren() for containing entities (such
                    // as datasets and their fields) and null for all others.
                    return
                    (
                        templateEntityInfoGroup
                        .Select(templateEntityInfo => factory(this, templateEntityInfo.settings, templateEntityInfo.children))
                    ).Y(entity => entity is ITemplateContainingEntity ? ((ITemplateContainingEntity)entity).GetChildren() : null);
                }))
            {
                // Lower-cased here to match the lower-casing in the name indexer.
                _entities.Add(entity.Name.ToLowerInvariant(), entity);
            }
            
            // Resolved after the entities; Template needs it for the file extension and for
            // opening.
            _reportFormat = _app.GetReporting().GetFileFormat(_officeReportNode.ReportFormat);
        }
        
        private IReportingFile Template
        {
            get
            {
                // A cached template exists only inside a produce session; outside one, every
                // access opens a fresh copy.
                if (_producingLock > 0 && _template != null)
                {
                    return _template;
                }
                
                // A fresh GUID in "N" form (32 hex digits) gives a new file name in the
                // application's temp folder, with the format's extension.
                string templateFileName =
                    Path.ChangeExtension(Path.Combine(_app.GetTemporaryPath(), Guid.NewGuid().ToString("N")),
                        _reportFormat.Extension);
                try
                {
                    // Both streams are disposed before OpenFile, so the file is fully written and
                    // closed when it is opened.
                    using (var s = new MemoryStream(_officeReportNode.TemplateFileContent))
                    using (var fs = File.OpenWrite(templateFileName))
                    {
                        s.CopyTo(fs);
                    }

                    var template = _app.GetReporting().OpenFile(templateFileName, _reportFormat);
                    // Only cached inside a session, so EndProduce can release it.
                    if (_producingLock > 0)
                    {
                        _template = template;
                    }
                    return template;
                }
                finally
                {
                    // Runs even when OpenFile throws, so temporary copies do not pile up.
                    File.Delete(templateFileName);
                }                
            }
        }

        /// <summary>
        /// The class is its own entity list.
        /// </summary>
        private ITemplateEntityList Entities => this;

        TagList ITemplate.GetBands()
        {
            // Outside a produce session, each call opens another copy of the template.
            return Template.GetTags(Entities);
        }

        void ITemplate.BeginProduce()
        {
            Interlocked.Increment(ref _producingLock);
        }

        void ITemplate.EndProduce()
        {
            // Sessions nest: Begin, Begin, End leaves the counter at 1 and keeps the cache; the
            // second End brings it to 0 and drops it, so the next access reopens.
            if (Interlocked.Decrement(ref _producingLock) == 0)
            {
                _template = null;
            }
        }

        string ITemplate.TemplateFile
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        ITemplateEntityList ITemplate.Entities => Entities;

        IReportingFile ITemplate.Template => Template;

        public IFileFormat Format
        {
            get { return _reportFormat; }
            set { throw new NotImplementedException(); }
        }

        public bool IsProducing
        {
            get { return _producingLock > 0; }
        }

        void Clear()
        {
            throw new NotSupportedException();
        }

        int ITemplateEntityList.Count
        {
            get { return _entities.Count; }
        }

        ITemplateCell NewDataCell(IDataCell DataCell)
        {
            throw new NotSupportedException();
        }

        ITemplateColumn NewDataColumn(IDataColumn DataColumn)
        {
            throw new NotSupportedException();
        }

        ITemplateDataset NewDataDataset(IDataDataset DataDataset)
        {
            throw new NotSupportedException();
        }

        ITemplateField NewDataField(ITemplateDataset Dataset, IDataField DataField)
        {
            throw new NotSupportedException();
        }

        ITemplateImage NewDataImage(IDataImage DataImage)
        {
            throw new NotSupportedException();
        }

        ITemplateDataObjEntity NewDataObj(Guid IID, IDataObj DataObj)
        {
            throw new NotSupportedException();
        }

        ITemplateSingleValue NewDataSingleValue(IDataSingleValue DataSingleValue)
        {
            throw new NotSupportedException();
        }

        ITemplateSomething NewDataSomething(IDataSomething DataSomething)
        {
            throw new NotSupportedException();
        }

        ITemplateTable NewDataTable(IDataTable DataTable)
        {
            throw new NotSupportedException();
        }

        void Remove(ITemplateEntity TemplateEntity)
        {
            throw new NotSupportedException();
        }

        ITemplateEntity ITemplateEntityList.this[object IndexOrID]
        {
            get
            {
                // Checks run in order: null, then name, then data entity, then anything
                // Convert.ToInt32 accepts; e.g. "Totals" looks up "totals" and yields null if
                // absent, while 2 or 2L yields the third entity.
                if (IndexOrID == null) return null;
                var id = IndexOrID as string;
                if (id != null) return (ITemplateEntity)_entities[id.ToLowerInvariant()];
                var entity = IndexOrID as IDataEntity;
                if (entity != null) throw new NotImplementedException();
                int idx = Convert.ToInt32(IndexOrID);
                // idx is an int, so this uses the positional indexer; an index past the end throws
                // ArgumentOutOfRangeException.
                return (ITemplateEntity)_entities[idx];
            }
        }

        int ITemplateEntityArray.Count
        {
            get { return _entities.Count; }
        }

        ITemplateEntity ITemplateEntityArray.this[object IndexOrID]
        {
            // Goes through the same lookup as the entity list indexer.
            get { return Entities[IndexOrID]; }
        }

        int IBaseList.Count
        {
            get { return _entities.Count; }
        }
    }
}
