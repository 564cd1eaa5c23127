/*
 * Variable contract that reads a typed value and reads or writes the raw string.
 */
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.IxroRa.QV
{
    public interface IIxroRaVariable
    {
        IxroRaFieldValue GetValue();
        string GetRawValue();
        void SetRawValue(string rawValue);
    }
}
