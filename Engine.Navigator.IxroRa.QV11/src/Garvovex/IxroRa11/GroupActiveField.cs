/*
 * Value pair linking a group to the name of its active field; a default instance holds two nulls.
 */
namespace Garvovex.IxroRa11 {

    internal struct GroupActiveField {
        
        public Engine.Navigator.IxroRa.QV11.IxroRaGroup GroupRef;
        
        public string ActiveFieldName;
    }
}
