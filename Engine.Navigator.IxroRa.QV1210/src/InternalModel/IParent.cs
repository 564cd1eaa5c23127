using Engine.Navigator.IxroRa.QV;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Navigator.IxroRa.QV1210.InternalModel
{
    /// <summary>
    /// Provides members for IxroRa parent objects, such as containers.
    /// </summary>
    internal interface IParent : IObject
    {
        /// <summary>
        /// Gets the unique identifiers of the child objects of the current object.
        /// </summary>
        Garvovex.IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> Children { get; }

        /// <summary>
        /// Gets the unique identifiers, including chained identifiers of multi-level child objects, of child objects of the current object.
        /// </summary>
        Garvovex.IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> AllChildren { get; }
    }
}
