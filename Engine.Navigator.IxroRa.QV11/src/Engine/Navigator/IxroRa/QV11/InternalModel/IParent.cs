using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.IxroRa.QV;
using Garvovex;

namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>IParent interface</summary>
	internal interface IParent : IObject
	{
		#region Property
		/// <summary>Immediate (first-level) children</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when the ixroRa parent does not exist.</exception>
		IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> Children { get; }

		/// <summary>All children (recursively)</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when the ixroRa parent does not exist.</exception>
		IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> AllChildren { get; }
		#endregion
	}
}
