/*
 * File format properties that can be re-pointed at a different property value list.
 */
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Support
{
    internal interface IFileFormatPropertiesRelink : IFileFormatProperties
    {
        void LinkTo(IPropertyValueList propertyValuesList);
    }
}
