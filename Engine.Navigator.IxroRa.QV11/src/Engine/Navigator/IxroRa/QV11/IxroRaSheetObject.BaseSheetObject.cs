/*
 * Adds a sheet-object properties type to the shared base and a ChangeSettings form for code that
 * returns nothing.
 */
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
	internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, InternalModel.ISheetObject
    {
        public abstract partial class BaseSheetObject<TSheetObject, TSheetObjectProperties, TBaseSheetObject> : IxroRaSheetObject.BaseSheetObject<TSheetObject, TBaseSheetObject>
			where TSheetObject : class
			where TSheetObjectProperties : class
			where TBaseSheetObject : BaseSheetObject<TSheetObject, TSheetObjectProperties, TBaseSheetObject>
        {
			protected BaseSheetObject(IxroRaDocument ixroRaDocument, string sheetObjectId, TSheetObject sheetObject) :
				base(ixroRaDocument, sheetObjectId, sheetObject) { }
            public void ChangeSettings(System.Action<TSheetObject> modifySheetObject, System.Action<System.Func<TSheetObjectProperties>> setProperties, System.Action code)
            {
                // The action is wrapped in a function returning null, so it reuses the generic
                // overload with object as its result type and the result is dropped.
                ChangeSettings<object>(modifySheetObject, setProperties, () =>
                {
                    code();
                    return null;
                });
            }
        }
    }
}
