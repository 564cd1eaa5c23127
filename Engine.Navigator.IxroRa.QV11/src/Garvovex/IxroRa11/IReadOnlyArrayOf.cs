using System.Collections.Generic;

namespace Garvovex.IxroRa11
{
    /// <summary>
    /// Read-only view over an engine array: its item count, indexed access and enumeration.
    /// </summary>
    public interface IReadOnlyArrayOf<out TIxroRaItem> : IReadOnlyList<TIxroRaItem> where TIxroRaItem : class
    {
    }
}
