/*
 * Declares a three-state condition flag, numbered field data kinds, kinds of field definition, and
 * a struct pairing a group with its active field's name.
 */
namespace Garvovex.IxroRa1210 {
    public enum CondExDefType : short
    {
        False = 0,
        True = 1,
        Conditional = 2
    }

    internal enum FieldAttributesType : short
    {
        Unknown = 0,
        Text = 1,
        Real = 2,
        Date = 3,
        Time = 4,
        Timestamp = 5,
        Interval = 6,
        Integer = 10,
        Fix = 11,
        Money = 12
    }

    internal enum FieldDefExType : int
    {
        /// <summary>
        /// As 0, NotPresent is what an unassigned value holds.
        /// </summary>
        NotPresent,
        Field,
        CyclicGroup,
        DrillDownGroup,
        Variable,
        Expression
    }

    internal struct GroupActiveField
    {
        public Engine.Navigator.IxroRa.QV1210.IxroRaGroup GroupRef;
        public string ActiveFieldName;
    }
}
