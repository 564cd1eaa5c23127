/*
 * Request that evaluates a formula, which is assigned after construction.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class FormulaNodeRequest : ReportingNodeRequest
    {
        private string _formula;

        public FormulaNodeRequest(Guid connectionId, string connectionString, Guid executionId)
            : base(connectionId, connectionString, executionId)
        { }

        public string Formula
        {
            get { return this._formula; }
            set
            {
                this._formula = value;
                // Each assignment rebuilds the correlation id from the runtime type name and the
                // new formula, so the id always follows the latest formula.
                this.StatsCorrelationId = this.GetType().FullName + "." + this._formula;
            }
        }
    }
}
