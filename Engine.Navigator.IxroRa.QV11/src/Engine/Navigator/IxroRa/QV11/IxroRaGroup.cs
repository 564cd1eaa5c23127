/*
 * Wraps one group of a document, registered with the prefix 'G' and its id, and exposes its field
 * names and its active field. The constructor reads the group's properties once and caches their
 * field count. GetFields builds its name list from those cached properties on first use and
 * returns the same list after that. CycleTo moves the group's active field forward until it has
 * the requested name, and ActiveField resolves the active field through the owning document.
 */
using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.SolriRex;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaGroup : IxroRaObject
    {
        private readonly string _groupId;
        private readonly Group _group;
        private IGroupProperties _groupProperties;
        private List<string> _fieldList;
        private int _totField;

        public IxroRaGroup(IxroRaDocument ixroRaDocument, string groupId, Group group) : base(ixroRaDocument, 'G', groupId)
        {
            _groupId = groupId;
            _group = group;
            _groupProperties = _group.GetProperties();
            _totField = _groupProperties.FieldDefs.Count;
        }

        public override void InitializeObject()
        {
            //nop
        }

        public void CycleTo(string fieldName)
        {
            var totalFields = _totField;

            if (totalFields <= 0)
            {
                return;
            }
            
            var attempts = 0;

            // The attempt limit stops the loop when the name is not in the group. With 3 fields it
            // cycles at most 4 times before returning.
            while (_group.GetActiveField().Name() != fieldName)
            {
                if (attempts > totalFields)
                {
                    return;
                }

                _group.Cycle(1);

                attempts++;
            }
        }

        public string CurrentActiveField => _group.GetActiveField().Name();

        public IList<string> GetFields()
        {
            if (_fieldList != null)
            {
                return _fieldList;
            }

            _fieldList = new List<string>();

            for (var fieldIndex = 0; fieldIndex < _totField; fieldIndex++)
            {
                _fieldList.Add(_groupProperties.FieldDefs[fieldIndex].Name);
            }

            return _fieldList;
        }

        public IxroRaField ActiveField
        {
            get
            {
                var activeField = _group.GetActiveField();

                if (activeField == null)
                {
                    return null;
                }

                return Document.GetField(activeField.Name());
            }
        }

        public bool IsAlwaysFilterable()
        {
            
            // This reads the properties afresh rather than using the cached _groupProperties.
            IArrayOfFieldDefEx fieldDefs = _group.GetProperties().FieldDefs;

            // True only if every definition has the Field type, and an empty group gives true.
            return ParallelEnumerable.Range(0, fieldDefs.Count).Select(index => fieldDefs[index])
                .All(fieldDef => fieldDef.GetTypeEx() == FieldDefExType.Field);
        } 
    }
}
