/*
 * Three-state condition kind stored as a 16-bit value: false, true or conditional.
 */
namespace Garvovex.IxroRa11 {
    public enum CondExDefType : short {
        
        False = 0,
        
        True = 1,
        
        Conditional = 2,
    }
}
