/*
 * Paged CRUD over variables, plus get-or-create and loading the variables of a VariableSequence.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IVariableService : ICrudPagedService<Variable>
    {
        Variable GetOrCreate(Variable t);
        VariableSequence LoadVariablesFor(VariableSequence variableSequence);
    }
}
