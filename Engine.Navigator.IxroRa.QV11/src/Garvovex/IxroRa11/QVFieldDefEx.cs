/*
 * Two enums that classify fields: a 16-bit data-type code and the kind of definition an entry
 * holds.
 */
namespace Garvovex.IxroRa11 {
    
    
    /// <summary>
    /// Numbers are explicit and skip 7 to 9, so keep them fixed when adding members.
    /// </summary>
    internal enum FieldAttributesType : short {
        
        Unknown = 0,
        
        Text = 1,
        
        Real = 2,
        
        Date = 3,
        
        Time = 4,
        
        Timestamp = 5,
        
        Interval = 6,
        
        Integer = 10,
        
        Fix = 11,
        
        Money = 12,
    }
    
    /// <summary>
    /// NotPresent is 0, so an unset value of this type reads as NotPresent.
    /// </summary>
    internal enum FieldDefExType {
        
        NotPresent = 0,
        
        Field = 1,
        
        CyclicGroup = 2,
        
        DrillDownGroup = 3,
        
        Variable = 4,
        
        Expression = 5,
    }
}
