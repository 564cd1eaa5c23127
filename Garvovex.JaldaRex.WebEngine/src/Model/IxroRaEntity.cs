/*
 * Holds an entity from an IxroRa document, tied to one data connection.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class IxroRaEntity
    {
        public System.Guid Id { get; set; }
        public string QvId { get; set; }
        public string Name { get; set; }
        public bool DeletedFromDocument { get; set; }

        /// <summary>
        /// Built on each read, for example QvId "F1" and Name "Sales" give "F1 - Sales". A null
        /// part becomes empty, giving " - Sales".
        /// </summary>
        public string Label
        {
            get { return this.QvId + " - " + this.Name; }
        }

        public System.Guid DataConnectionId { get; set; }
    }
}
