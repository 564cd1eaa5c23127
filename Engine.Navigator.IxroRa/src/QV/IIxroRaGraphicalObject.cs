/*
 * Sheet object contract that is also a document object, with a visibility flag and a pair of calls
 * that bracket a graphical export.
 */
using Engine.Navigator.SolriRex;
using System;

namespace Engine.Navigator.IxroRa.QV
{
    public interface IIxroRaGraphicalObject :
        IIxroRaObject,
        IGarvovexDocumentObject
    {
        Boolean Show { get; set; }
        void BeginGraphicalExport();
        void EndGraphicalExport();
    }
}
