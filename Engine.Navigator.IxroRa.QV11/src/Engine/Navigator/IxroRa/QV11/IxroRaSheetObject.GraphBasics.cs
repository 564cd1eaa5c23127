/*
 * Wraps document sheet objects in typed classes that share the BaseSheetObject base. Each wrapper
 * is built from a document, an object id and the underlying library object. BaseGraphBasics stores
 * its object as a library GraphBasics but exposes it through a narrower type parameter, casting
 * through object in both directions. Button passes its own property getter and setter to the
 * shared ChangeSettings helper, and Container keeps property fields for its child objects, active
 * object and mode.
 */
namespace Engine.Navigator.IxroRa.QV11
{
    using Engine.Navigator.SolriRex;
    using Engine.Navigator.IxroRa.QV;
    using Engine.Navigator.IxroRa.QV11.InternalModel;
    using Garvovex.IxroRa11;
    using Garvovex.Reporting.Engine.Messages;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal abstract partial class IxroRaSheetObject
    {
        public abstract partial class GraphBasics : BaseSheetObject<Garvovex.IxroRa11.GraphBasics, Garvovex.IxroRa11.IGraphProperties, GraphBasics>
        {
        }

        /// <summary>
        /// TGraphBasics is constrained only to class, so the compiler cannot check that it derives
        /// from GraphBasics; both casts are checked at run time instead.
        /// </summary>
        public abstract class BaseGraphBasics<TGraphBasics> : GraphBasics
            where TGraphBasics : class
        {
            /// <summary>
            /// The typed object is cast through object because TGraphBasics is only constrained to
            /// class; the cast fails at run time if the argument is not a Garvovex GraphBasics.
            /// </summary>
            protected BaseGraphBasics(IxroRaDocument ixroRaDocument, string sheetObjectId, TGraphBasics graphBasics)
                : base(ixroRaDocument, sheetObjectId, (Garvovex.IxroRa11.GraphBasics)(object)graphBasics)
            {
            }

            public TGraphBasics SheetObject
            {
                get
                {
                    // Reverses the constructor's cast, so it succeeds whenever TGraphBasics
                    // matches or is a base of the type of the stored object.
                    return (TGraphBasics)(object)base.SheetObject;
                }
            }
        }

        /// <summary>
        /// Uses GraphBasics itself as the type argument, so both casts in BaseGraphBasics always
        /// succeed for any non-null argument.
        /// </summary>
        public sealed class GenericGraphBasics : BaseGraphBasics<Garvovex.IxroRa11.GraphBasics>
        {
            public GenericGraphBasics(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.GraphBasics graphBasics)
                : base(ixroRaDocument, sheetObjectId, graphBasics)
            {
            }
        }

        /// <summary>
        /// Unlike Button, this base takes no properties interface type argument.
        /// </summary>
        public sealed class GenericSheetObject : BaseSheetObject<Garvovex.IxroRa11.SheetObject, GenericSheetObject>
        {
            public GenericSheetObject(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.SheetObject sheetObject)
                : base(ixroRaDocument, sheetObjectId, sheetObject)
            {
            }
        }

        public class Button : BaseSheetObject<Garvovex.IxroRa11.Button, Garvovex.IxroRa11.IButtonProperties, Button>, INotPrintableSomethingObject
        {
            public Button(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.Button button)
                : base(ixroRaDocument, sheetObjectId, button)
            {
            }

            public override T ChangeSettings<T>(Action<Garvovex.IxroRa11.Button> modifySheetObject, Action<Func<Garvovex.IxroRa11.IButtonProperties>> setProperties, Func<T> code)
            {
                // The method groups bind to the SheetObject value read here, so the helper reads
                // and writes the properties of this button's object.
                return this.ChangeSettings<T, Garvovex.IxroRa11.Button, Garvovex.IxroRa11.IButtonProperties>(modifySheetObject, setProperties, code, SheetObject, SheetObject.GetProperties, SheetObject.SetProperties);
            }
        }

        public partial class Container : BaseSheetObject<Garvovex.IxroRa11.Container, Container>, IContainer, INotPrintableSomethingObject
        {
            /// <summary>
            /// Each field's second type argument gives the shape of the value it produces, such as
            /// a parallel query of wrapped objects from an array or set of ids.
            /// </summary>
            private readonly Garvovex.IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> _sheetObjects;
            private readonly Garvovex.IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> _allSheetObjects;
            private readonly Garvovex.IReadWriteProperty<IxroRaSheetObject> _activeSheetObject;
            private readonly Garvovex.IReadProperty<Garvovex.IxroRa11.IContainerProperties, ContainerMode> _containerMode;
        }
    }
}
