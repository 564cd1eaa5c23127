/*
 * Table box properties: sheet object properties plus a column layout.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPTableBoxProperties : INPSheetObjectProperties
    {
        INPTableBoxLayout Layout { get; }
    }
}
