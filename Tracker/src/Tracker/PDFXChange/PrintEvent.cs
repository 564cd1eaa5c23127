/*
 * Numbers the stages a print job passes through, from document start to saved and sent file.
 */
using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
[TypeIdentifier("0A8E6A2C-43A6-48FE-953C-4668DC9F0352", "Tracker.PDFXChange.PrintEvent")]
public enum PrintEvent
{
	event_None = 0,
	event_StartDoc = 1,
	event_StartPage = 2,
	event_EndPage = 3,
	event_EndDoc = 4,
	event_DocumentSaved = 5,
	event_DocumentSent = 6
}
}
