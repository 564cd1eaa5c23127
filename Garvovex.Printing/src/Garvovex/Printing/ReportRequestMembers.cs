using System;
using System.Collections.Generic;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing
{
    /// <summary>
    /// What a report request carries: the template, the content tree made from it, the output
    /// settings, the connection strings by connection id, the cycle fields and the variables.
    /// </summary>
    public partial interface IReportRequest
    {
        Template Template { get; }

        ContentTree ContentTree { get; set; }

        OutputSettings OutputSettings { get; }

        Dictionary<Guid, string> ConnectionStrings { get; }

        List<RootCycleProperties> RootCycleproperties { get; }

        List<VariableBag> VariableValues { get; }

        string DefaultEmptyContentText { get; }
    }
}
