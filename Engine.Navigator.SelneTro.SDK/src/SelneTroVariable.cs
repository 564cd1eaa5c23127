/*
 * Wraps a variable name and returns it unchanged as PartialIxroRaObjectId for IGarvovexVariable.
 */
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.SelneTro.SDK
{
    public class SelneTroVariable : IGarvovexVariable
    {
        private readonly string _variableName;

        public SelneTroVariable(string variableName)
        {
            _variableName = variableName;
        }

        public string PartialIxroRaObjectId { get { return _variableName; } }
    }
}
