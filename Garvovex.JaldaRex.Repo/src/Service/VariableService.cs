/*
 * Stores and loads variables of several kinds, telling them apart only by their VariableType
 * string, compared case-insensitively. GetOrCreate looks up system and IxroRa variables by a key
 * that depends on the kind, and passes all others to the base Create. LoadVariablesFor drops null
 * entries from a sequence, then swaps each entry's variable for the session's instance of its
 * concrete class. OnDelete removes only non-system String and Field variables and returns the
 * entity either way. All work goes through the session supplied by the base class.
 */
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class VariableService : BaseCrudService<Variable>, IVariableService
    {
        public VariableService(ISessionManager sessionManager, QueryUtils queryUtils)
            : base(sessionManager, queryUtils)
        {
        }

        /// <summary>
        /// System and IxroRa variables are only looked up, never created; all other variables
        /// are persisted as new rows. Returns null when a lookup finds nothing or no branch matches
        /// the type.
        /// </summary>
        public Variable GetOrCreate(Variable t)
        {
            var session = GetSession();

            // A IxroRa variable enters this branch even when IsSystem is false, so it is
            // never created here.
            if (t.IsSystem || IsIxroRaVariable(t))
            {
                // The kind checks run in order and the first match returns.
                if (IsJaldarexVariable(t))
                {
                    var npv = t as JaldarexVariable;
                    // A JaldaRex variable is identified by the pair of EntityName and
                    // PropertyName, not by its Id.
                    var result = session.Query<JaldarexVariable>().Where(r => r.EntityName == npv.EntityName)
                        .FirstOrDefault(r => r.PropertyName == npv.PropertyName);
                    return result;
                }
                if (IsStringVariable(t))
                {
                    var sv = t as StringVariable;
                    // A String variable matches only when both Name and Value are equal. A system
                    // String variable whose value differs from every stored row yields null and is
                    // not created.
                    return session.Query<StringVariable>().FirstOrDefault(r => r.Name == sv.Name && r.Value == sv.Value);
                }
                if (IsIxroRaVariable(t))
                {
                    var qvv = t as IxroRaVariable;
                    //If the requested variable exists, just return it (it is a server variable)
                    return session.Query<IxroRaVariable>().FirstOrDefault(r => r.Id == qvv.Id);
                }
                if (IsDateVariable(t))
                {
                    var dv = t as DateVariable;
                    // Date and Time variables are matched on Format alone, so any stored row with
                    // that format is returned whatever its other fields hold.
                    return session.Query<DateVariable>().FirstOrDefault(r => r.Format == dv.Format);
                }
                if (IsTimeVariable(t))
                {
                    var dv = t as TimeVariable;
                    return session.Query<TimeVariable>().FirstOrDefault(r => r.Format == dv.Format);
                }
            }
            else if (IsFieldVariable(t))
            {
                var f = t as FieldVariable;
                // The incoming DataConnection is replaced by the session's instance with the same
                // Id, so the new row refers to the persisted connection. DataConnection must be
                // non-null here, or reading its Id throws.
                f.DataConnection = session.Get<DataConnection>(f.DataConnection.Id);
                return Create(f);
            }
            else
            {
                return Create(t);
            }

            // Reached only by a system variable whose kind matches none of the five lookups. For
            // example, a system variable of type "Field" returns null.
            return null;
        }

        public VariableSequence LoadVariablesFor(VariableSequence variableSequence)
        {
            if (variableSequence == null)
            {
                return null;
            }

            // Null entries must go first, because the loop reads ordVar.Variable on every entry
            // and would throw on a null one.
            RemoveNullVariables(variableSequence);

            // Each entry's variable is swapped for the session's instance of its concrete class,
            // using its current Id. A variable whose type matches none of the six kinds keeps its
            // original object.
            foreach (var ordVar in variableSequence.Variables)
            {
                if (IsStringVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<StringVariable>(ordVar.Variable.Id);
                }
                if (IsJaldarexVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<JaldarexVariable>(ordVar.Variable.Id);
                }
                if (IsIxroRaVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<IxroRaVariable>(ordVar.Variable.Id);
                }
                if (IsFieldVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<FieldVariable>(ordVar.Variable.Id);
                }
                if (IsDateVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<DateVariable>(ordVar.Variable.Id);
                }
                if (IsTimeVariable(ordVar.Variable))
                {
                    ordVar.Variable = GetSession().Load<TimeVariable>(ordVar.Variable.Id);
                }
            }

            return variableSequence;
        }

        private void RemoveNullVariables(VariableSequence variableSequence)
        {
            // ToList takes a copy first. The Where is lazy over the same collection that Clear
            // empties next, so without the copy nothing would be re-added.
            var variables = variableSequence.Variables.Where(item => item != null).ToList();
            variableSequence.Variables.Clear();

            // Entries are re-added through AddOrderedVariable rather than assigned, so the
            // sequence's own rules for adding run again for each kept entry, in their original
            // order.
            variables.ForEach(variableSequence.AddOrderedVariable);
        }

        protected override Variable OnDelete(Guid id)
        {
            var session = GetSession();

            var item = Get(id);
            // System variables, and every kind other than String and Field, stay in the database.
            // The loaded item is still returned to the caller.
            if (!item.IsSystem)
            {
                if (IsStringVariable(item) || IsFieldVariable(item))
                {
                    session.Delete(item);
                }
            }
            return item;
        }

        private bool IsStringVariable(Variable variable)
        {
            // The comparison uses the invariant culture and ignores case, so "string" and "STRING"
            // both count as String variables.
            return string.Compare(variable.VariableType, "String", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private bool IsJaldarexVariable(Variable variable)
        {
            return string.Compare(variable.VariableType, "JaldaRex", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
        private bool IsIxroRaVariable(Variable variable)
        {
            return string.Compare(variable.VariableType, "IxroRa", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private bool IsFieldVariable(Variable variable)
        {
            return string.Compare(variable.VariableType, "Field", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private bool IsDateVariable(Variable variable)
        {
            return string.Compare(variable.VariableType, "Date", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private bool IsTimeVariable(Variable variable)
        {
            return string.Compare(variable.VariableType, "Time", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
