/*
 * Maps an ordered list of variables. VariableSequence owns a list of OrderedVariable entries
 * indexed by a Position column. Each entry links one Variable to its sequence and works out its
 * position by asking that sequence.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    class VariableSequenceMap : ClassMap<VariableSequence> {
        public VariableSequenceMap() {
            Id(x => x.Id).GeneratedBy.Guid();
            // The list is inverse, so the entries' own mapping writes the sequence reference and
            // Position. AllDeleteOrphan deletes an entry's row once it is taken out of the list.
            HasMany(x => x.Variables).AsList(part => part.Column("Position")).Inverse().Cascade.AllDeleteOrphan();
        }
    }
    
    public class OrderedVariable {
        public virtual Guid Id { get; set; }
        public virtual Variable Variable { get; set; }
        public virtual VariableSequence VariableSequence { get; set; }

        /// <summary>
        /// A read asks the sequence for this entry's place, so VariableSequence must be set before
        /// Position is read or saved.
        /// </summary>
        public virtual int Position {
            get {
                return VariableSequence.GetPositionOf(this);
            }
            // The empty setter throws away the stored Position on load, so the value always comes
            // from the sequence.
            protected set
            {
                // NHibernate needs a set method
            }
        }
    }

    class OrderedVariableMap : ClassMap<OrderedVariable> {
        public OrderedVariableMap() {
            Id(x => x.Id).GeneratedBy.Guid();
            // This not-null column is filled from the getter, and the list mapping's "Position"
            // index column reads it back.
            Map(x => x.Position).Not.Nullable();
            References(x => x.Variable).Not.Nullable();
            References(x => x.VariableSequence).Not.Nullable();
        }
    }

}
