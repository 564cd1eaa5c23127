/*
 * Data shape for a recipient; IsGroup and IsUser are independent flags and nothing here keeps them
 * exclusive.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Recipient
    {
        public Guid Id { get; set; }
        public virtual int Version { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsGroup { get; set; }
        public bool IsUser { get; set; }
    }
}
