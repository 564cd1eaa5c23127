/*
 * Defines a named, switchable condition of an App made of rules, and its links to publish tasks
 * and task reports. Each collection starts as an empty list, and the protected setters let
 * NHibernate swap in its own collections. Implementing IHasLastUpdate lets LastUpdateListener
 * stamp LastUpdate on insert and update.
 */
using FluentNHibernate.Mapping;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Condition : IHasLastUpdate
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }

        public virtual App App { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual IList<ConditionRule> ConditionRules
        {
            get
            {
                return _rules;
            }
            protected set
            {
                _rules = value;
            }
        }

        public virtual IList<TaskToConditionEvaluation> PublishReportTaskConditions
        {
            get
            {
                return _publishReportTaskConditions;
            }
            protected set
            {
                _publishReportTaskConditions = value;
            }
        }

        public virtual IList<TaskReportToConditionEvaluation> PublishReportTaskReportConditions
        {
            get
            {
                return _publishReportTaskReportConditions;
            }
            protected set
            {
                _publishReportTaskReportConditions = value;
            }
        }

        /// <summary>
        /// On insert, LastUpdateListener sets this property, but the column is left out of the
        /// INSERT, so the stored value is the database default. It can differ from the in-memory
        /// one until reloaded.
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        private IList<ConditionRule> _rules = new List<ConditionRule>();
        private IList<TaskToConditionEvaluation> _publishReportTaskConditions = new List<TaskToConditionEvaluation>();
        private IList<TaskReportToConditionEvaluation> _publishReportTaskReportConditions = new List<TaskReportToConditionEvaluation>();
    }

    internal class ConditionMap : ClassMap<Condition>
    {
        public ConditionMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            // Not inserted, so a new row takes the column default; updates write the value.
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").Not.Insert();
            Map(x => x.Name).CustomSqlType("text");
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Enabled).Not.Nullable();

            References(x => x.App).Not.Nullable();
            // Rules are owned: removing one from the list deletes it at flush, and saving the
            // condition saves its rules.
            HasMany(x => x.ConditionRules).AsBag().Inverse().Cascade.AllDeleteOrphan();
            // Only deletes cascade here: deleting the condition deletes its task links, but saving
            // does not save them, and removing one from the list does not delete it.
            HasMany(x => x.PublishReportTaskConditions).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.PublishReportTaskReportConditions).AsBag().Inverse().Cascade.Delete();
        }
    }
}
