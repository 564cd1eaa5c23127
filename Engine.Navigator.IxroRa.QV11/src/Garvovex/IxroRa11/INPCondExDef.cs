/*
 * Pairs a CondExDefType with its expression text, exposed read-only.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPCondExDef
    {
        CondExDefType Type { get; }

        string Expression { get; }
    }
}
