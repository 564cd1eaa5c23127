/*
 * Describes one cached document with its entities and reports which entity kinds it contains.
 * EntityTypes joins the explicitly set flags with flags computed from Entities. The computed part
 * is cached until Entities is set again.
 */
using System;
using System.Linq;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public class Document
    {
        private EntityType _entityTypes;

        private Entity[] _entities;

        /// <summary>
        /// Null means the computed flags must be worked out again; the Entities setter sets it to
        /// null for that reason.
        /// </summary>
        private EntityType? _entitiesTypes = EntityType.None;

        public Guid Id { get; set; }

        public string Provider { get; set; } 

        public string ConnectionString { get; set; } 

        public EntityType EntityTypes
        {
            // Example: with EntityTypes set to Table and computed flags of Column, the getter
            // returns Table | Column. DefaultIfEmpty gives None when nothing is found, so
            // Aggregate never sees an empty sequence.
            get { return _entityTypes | (_entities != null ? _entitiesTypes ?? (_entitiesTypes = _entities.Y(entity => entity.GetSubEntities()).Select(entity => entity.GetEntityType()).DefaultIfEmpty(EntityType.None).Aggregate((a, b) => a | b)).Value : EntityType.None); }
            set { _entityTypes = value; }
        }

        public Entity[] Entities
        {
            get
            {
                if (_entities == null) return new Entity[0];
                return (Entity[]) _entities.Clone();
            }
            set
            {
                _entitiesTypes = null;
                _entities = value != null ? (Entity[]) value.Clone() : null;
            }
        }
    }
}
