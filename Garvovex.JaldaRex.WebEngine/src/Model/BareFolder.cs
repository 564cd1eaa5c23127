/*
 * Models a folder with timestamps, a path string and the owning app's ID. AppFolder adds a
 * variable sequence.
 */
using System;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareFolder
    {
        public Guid Id { get; set; }
        public LocalDateTime Created { get; set; }
        public LocalDateTime LastUpdate { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string AsPath { get; set; }
        public Guid AppId { get; set; }
    }

    public class AppFolder : BareFolder
    {
        /// <summary>
        /// VariableSequence is a public field rather than a property, unlike every other member
        /// here.
        /// </summary>
        public VariableSequence VariableSequence;
    }
}
