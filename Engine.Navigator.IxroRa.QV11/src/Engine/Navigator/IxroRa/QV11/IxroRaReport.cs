/*
 * Represents one report in a document, registered under type code 'R' with its report id, and
 * prints it to a named printer. Print runs inside the document's dialog and graphical execution
 * wrappers. ShowFrame brackets the print: it restores the original visibility and waits for idle,
 * then runs the code. Afterwards it hides all objects and waits for idle again, even when the code
 * throws.
 */
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using System;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaReport : IxroRaObject, IGraphicalObject
    {
        private readonly string _reportId;

        public IxroRaReport(IxroRaDocument ixroRaDocument, string reportId)
            : base(ixroRaDocument, 'R', reportId)
        {
            _reportId = reportId;
        }

        public override void InitializeObject()
        {
        }

        public void Print(string printerName)
        {
            Document.ExecuteCodeWithDialogs(() =>
            {
                Document.ExecuteGraphicalCode(status =>
                {
                    ShowFrame(() => Document.PrintReport(_reportId, printerName));
                });
            });
        }

        public string HideTicketId { get; private set; }

        public bool Show { get; set; }

        public void BeginGraphicalExport()
        {
            Document.VisibilityManager.RestoreOriginalVisibility();
        }

        public void EndGraphicalExport()
        {
            Document.VisibilityManager.HideAllObjects();
        }

        public void ShowFrame(Action code)
        {
            BeginGraphicalExport();
            // Lets the host settle after the visibility change before printing starts.
            Document.WaitForIdle(30000);

            try
            {
                code();
            }
            finally
            {
                // This sits in finally so objects are hidden again even if printing fails.
                EndGraphicalExport();
                Document.WaitForIdle(30000);
            }
        }
    }
}
