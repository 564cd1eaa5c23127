/*
 * Id, name and system flag describing one variable.
 */
namespace Garvovex.Reporting.Engine.Messages
{
    public class VariableMetadata
    {
        public string Id { get; set; } 

        public string Name { get; set; } 

        public bool IsSystem { get; set; } 
    }
}
