using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.Printing
{
    /// <summary>
    /// A report variable as resolved for one recipient: its raw value and the value after
    /// placeholders were replaced.
    /// </summary>
    public class VariableBag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string VariableType { get; set; }
        public int Position { get; set; }
        public bool IsFileNameVariable { get; set; }
        public string Value { get; set; }
        public string ResolvedValue { get; set; }
        public Guid? ConnectionId { get; set; }
        public Guid AppFolderId { get; set; }

        /// <summary>Copies of every bag, so the copies can be resolved without touching the originals.</summary>
        public static List<VariableBag> cloneList(List<VariableBag> list)
        {
            return list.Select(v => (VariableBag)v.MemberwiseClone()).ToList();
        }
    }
}
