/*
 * Expression definition text with an enable flag, a show condition and a comment.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPExpressionData
    {
        string Definition { get; }

        bool Enable { get; }

        INPCondExDef Show { get; }

        string Comment { get; }
    }
}
