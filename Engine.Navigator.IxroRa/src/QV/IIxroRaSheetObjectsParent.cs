/*
 * Contract for containers of sheet objects, which can list either their direct objects or all
 * objects, as objects or as ids.
 */
using System;
using System.Collections.Generic;

namespace Engine.Navigator.IxroRa.QV
{
    public interface IIxroRaSheetObjectsParent
    {
        System.Linq.ParallelQuery<IIxroRaSheetObject> GetSheetObjects();
        string[] GetSheetObjectIds();
        System.Linq.ParallelQuery<IIxroRaSheetObject> GetAllSheetObjects();
        HashSet<String> GetAllSheetObjectIds();
    }
}
