/*
 * Declares conversion of a file stream into imported filters-and-recipients data.
 */
using System.IO;
using Garvovex.JaldaRex.Common.Task;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public interface IFilterAndRecipientConverter
	{
		ImportFiltersAndRecipientsData Convert(Stream file);
	}
}
