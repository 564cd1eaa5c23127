/*
 * Holds the id, name and type text that describe one object.
 */
namespace Garvovex.Reporting.Engine.Messages {
    public class ObjectMetadata {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
