using System.Collections.Generic;
using System.Linq;
using Garvovex;

namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>IChild interface</summary>
	internal interface IChild : IObject
	{
		#region Property
		/// <summary>Immediate (first-level) parents that have this child</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when the ixroRa object does not exist.</exception>
		IReadProperty<string[], IxroRaGraphicalObject[]> Parents { get; }

		/// <summary>All parents (recursively) that have this child</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when the ixroRa container does not exist.</exception>
		IReadProperty<HashSet<string[]>, ParallelQuery<IxroRaObject[]>> AllParents { get; }
		#endregion
	}
}
