/*
 * Holds a document's field, variable and object metadata lists. Callers fill the lists in place.
 * Only the object list can be replaced as a whole, through its setter.
 */
using System.Collections.Generic;

namespace Garvovex.Reporting.Engine.Messages
{
    public class IxroRaDocumentMetadata
    {
        private readonly List<FieldMetadata> _fields = new List<FieldMetadata>();
        private List<ObjectMetadata> _objects = new List<ObjectMetadata>();
        private readonly List<VariableMetadata> _variables = new List<VariableMetadata>();

        public List<FieldMetadata> Fields
        {
            get { return this._fields; }
        }


        public List<VariableMetadata> Variables
        {
            get { return this._variables; }
        }

        public List<ObjectMetadata> Objects
        {
            get { return this._objects; } set { this._objects = value; }
        }
    }
}
