/*
 * String constants for variable type names; VariableUtils compares a variable's VariableType
 * against them with case-sensitive string Equals and switch.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public static class VariableType
    {
        public const string String = "String";
        public const string JaldaRex = "JaldaRex";
        public const string IxroRa = "IxroRa";
        public const string Field = "Field";
        public const string Date = "Date";
        public const string Time = "Time";
    }
}
