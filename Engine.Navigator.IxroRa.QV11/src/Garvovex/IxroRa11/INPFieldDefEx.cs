/*
 * Read-only field definition reference made of a FieldDefExType and a name.
 */
using System;

#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPFieldDefEx
    {
        FieldDefExType Type { get; }

        string Name { get; }
    }
}
