/*
 * Abstract base for variables stored in one table, where the VariableType column chooses the
 * subclass and each subclass supplies AsPath and AsReplaceablePath. Each variable owns its
 * OrderedVariable entries. The inverse, orphan-deleting mapping writes the link from each entry's
 * Variable reference, so AddOrderedVariable and RemoveOrderedVariable update that reference and
 * the list together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Linq;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    #region Classes

    public abstract class Variable : IHasLastUpdate
    {
        private IList<OrderedVariable> _orderedVariables;

        protected Variable()
        {
            _orderedVariables = new List<OrderedVariable>();
        }

        #region Methods

        public abstract string AsPath();

        public abstract string AsReplaceablePath();

        #endregion Methods

        #region Properties

        public virtual Guid Id { get; set; }

        public virtual int Version { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual DateTime LastUpdate { get; set; }

        public virtual string Name { get; set; }

        public virtual IList<OrderedVariable> OrderedVariables
        {
            get { return _orderedVariables; }
            set { _orderedVariables = value; }
        }

        public virtual string SourceId
        {
            // Prefixes the name with V and a backslash; for example, the name Region gives
            // V\Region.
            get { return "V\\" + Name; }
        }

        public virtual bool IsSystem { get; set; }

        public virtual string VariableType { get; set; }

        #endregion Properties

        #region Operations

        public virtual void AddOrderedVariable(OrderedVariable orderedVariable)
        {
            // This reference must be set: with Inverse, the stored link comes from it and not from
            // the list.
            orderedVariable.Variable = this;
            OrderedVariables.Add(orderedVariable);
        }

        public virtual void RemoveOrderedVariable(OrderedVariable orderedVariable)
        {
            // Does nothing when the item is not in the list. A removed item becomes an orphan,
            // which the cascade deletes on flush.
            if (OrderedVariables.Contains(orderedVariable))
            {
                orderedVariable.Variable = null;
                OrderedVariables.Remove(orderedVariable);
            }
        }

        #endregion Operations
    }
    #endregion

    #region Mappings

    internal class VariableMap : ClassMap<Variable>
    {
        public VariableMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            this.Version(x => x.Version).Not.Nullable();
            this.Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            // Generated.Insert reads Created back after each insert, and ReadOnly keeps it out of
            // writes, so the database default is its only source.
            this.Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            this.Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            this.Map(x => x.IsSystem).Not.Nullable();

            this.DiscriminateSubClassesOnColumn("VariableType").Not.Nullable();
            // Read-only because NHibernate writes the discriminator column itself from the
            // subclass.
            this.Map(x => x.VariableType).CustomSqlType("text").Column("VariableType").Not.Nullable().ReadOnly();
            this.HasMany(x => x.OrderedVariables).AsBag().Inverse().Cascade.AllDeleteOrphan();
        }
    }

    #endregion
}
