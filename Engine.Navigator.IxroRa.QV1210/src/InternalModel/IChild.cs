using Engine.Navigator.IxroRa.QV;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Navigator.IxroRa.QV1210.InternalModel
{
    /// <summary>
    /// Provides members for IxroRa child objects of parent IxroRa objects, such as objects that are placed into containers.
    /// </summary>
    internal interface IChild : IObject
    {
        /// <summary>
        /// Gets the unique identifiers of the parent IxroRa objects of the current IxroRa object.
        /// </summary>
        Garvovex.IReadProperty<string[], IxroRaGraphicalObject[]> Parents { get; }

        /// <summary>
        /// Gets the unique identifiers, including chained identifiers of multi-level parent IxroRa objects, of parent IxroRa graphical objects of the current IxroRa object.
        /// </summary>
        Garvovex.IReadProperty<HashSet<string[]>, ParallelQuery<IxroRaObject[]>> AllParents { get; }
    }
}
