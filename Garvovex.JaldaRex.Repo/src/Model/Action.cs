/*
 * Maps an action to a unique Section and Name pair, both stored as enum text, linked many-to-many
 * to roles through role_action. IsAppAction, Section, Name and Description are written only on
 * insert. IsDeveloper is true only for the Report section's EditTemplate action.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Action
    {
        /// <summary>
        /// Parameterless constructor for NHibernate; Roles stays null until NHibernate fills it.
        /// </summary>
        public Action() {}

        public Action(ActionSection section, ActionName name, bool isAppAction = false, int sortIndex = 0)
        {
            Section = section;
            Name = name;
            IsAppAction = isAppAction;
            SortIndex = sortIndex;
            // A new action starts with an empty role list so callers can add to it at once.
            Roles = new List<Role>();
        }

        public virtual Guid Id { get; set; }
        public virtual ActionSection Section { get; set; }
        public virtual ActionName Name { get; set; }
        public virtual bool IsAppAction { get; set; }
        public virtual int SortIndex { get; set; }
        public virtual string Description { get; set; }

        public virtual IList<Role> Roles { get; set; }

        public static bool IsDeveloper(Action action)
        {
            return action.Section == ActionSection.Report && action.Name == ActionName.EditTemplate;
        }
    }

    internal class ActionMap : ClassMap<Action>
    {
        public ActionMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            // Not.Update makes this column insert-only; a later change to the property is never
            // written.
            Map(x => x.IsAppAction).Not.Nullable().Not.Update();
            // Both columns share the unique key name, so the key covers the pair: the same Section
            // may repeat, but not with the same Name.
            Map(x => x.Section).CustomSqlType("text").CustomType<GenericEnumMapper<ActionSection>>().Not.Nullable().Not.Update().UniqueKey("idx_action_section_name");
            Map(x => x.Name).CustomSqlType("text").CustomType<GenericEnumMapper<ActionName>>().Not.Nullable().Not.Update().UniqueKey("idx_action_section_name");
            Map(x => x.SortIndex).Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable().Not.Update();

            // Inverse means this side never writes role_action rows; links are only persisted
            // through the Role side's collection.
            HasManyToMany(x => x.Roles).AsBag().Table("role_action").Inverse();
        }
    }
}
