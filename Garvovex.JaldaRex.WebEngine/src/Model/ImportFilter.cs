/*
 * Extends BaseFilter with a matching filter id, a match option and import fields, and pairs a bare
 * import filter with a matching string.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class ImportFilter : BaseFilter
    {
        public Guid MatchingFilterId { get; set; }

        public string MatchOption { get; set; }

        public List<ImportFilterField> Fields { get; set; }
    }

    public class FilterWithMatching
    {
        public BareImportFilter Filter { get; set; }

        public string Matching { get; set; }
    }
}
