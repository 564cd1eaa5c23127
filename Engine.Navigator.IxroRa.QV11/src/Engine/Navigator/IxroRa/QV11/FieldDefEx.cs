/*
 * Adapts a wrapped field definition to INPFieldDefEx, exposing its type and name through property
 * objects built in the constructor from lambdas that read the wrapped definition.
 */
using System;
using Garvovex;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    
    internal class FieldDefEx : INPFieldDefEx
    {
        private readonly IFieldDefEx _fieldDefEx;
        private readonly IReadProperty<FieldDefExType> _type;
        private readonly IReadProperty<string> _name;

        public FieldDefEx(IFieldDefEx fieldDefEx)
        {
            _fieldDefEx = fieldDefEx;
            _type = CachingProperty.New(() => _fieldDefEx.GetTypeEx());
            _name = CachingProperty.New(() => _fieldDefEx.Name);
        }

        public FieldDefExType Type => _type.Value;

        public string Name => _name.Value;
    }
}
