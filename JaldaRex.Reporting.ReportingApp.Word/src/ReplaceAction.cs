/*
 * Declares four named choices: replace, skip, stop, or replace and then stop.
 */
namespace JaldaRex.Reporting.ReportingApp.Word
{
	enum ReplaceAction
	{
		Replace,
		Skip,
		Stop,
		ReplaceAndStop
	}
}
