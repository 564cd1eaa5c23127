/*
 * Tells whether a right operand is a variable, an expression or a constant.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public enum RightOperandType
    {
        Variable,
        Expression,
        Constant
    }
}
