/*
 * Link entity pairing one Filter with one ImportFiltersAndRecipientsTask under its own GUID key.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class FilterImportAssoc
    {
        public virtual Guid Id { get; set; }
        public virtual Filter Filter { get; set; }

        public virtual ImportFiltersAndRecipientsTask ImportTask { get; set; }
    }
}
