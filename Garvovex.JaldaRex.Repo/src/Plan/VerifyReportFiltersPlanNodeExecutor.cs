/*
 * Checks report filters before generation. It answers requests locally where possible and sends
 * the rest to the content resolver. Each ReportFailureRequest gets an EmptyContentNodeResponse. A
 * FilterMaterializationRequest with no filters gets an immediate response holding a new
 * FilterSequence started from its initial bookmark. Only requests with filters are dispatched, and
 * request types not listed here are ignored.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo.Model;
using System.Runtime.CompilerServices;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class VerifyReportFiltersPlanNodeExecutor : BasePlanNodeExecutor<VerifyReportFiltersPlanNode, FilterMaterializationResponse>
    {
        private IContentResolver _dispatcher;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(TaskFilterMaterializationPlanNodeExecutor));

        public VerifyReportFiltersPlanNodeExecutor(IContentResolver dispatcher, IIndex<Type, IPlanNodeExecutor> executors) 
            : base(executors)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _dispatcher = dispatcher;
        }

        public override void Process(List<IContentNodeRequest> nodeRequests)
        {
            // These responses are emitted before any filter work, so failed reports are answered
            // even if the dispatch below throws.
            foreach (ReportFailureRequest request in nodeRequests.OfType<ReportFailureRequest>())
            {
                Process(new EmptyContentNodeResponse(request));
            }

            if (nodeRequests.Any())
            {
                List<FilterMaterializationRequest> requests = nodeRequests.OfType<FilterMaterializationRequest>().ToList();

                // Both queries are deferred and read the list when enumerated. For requests with
                // 0, 2 and 0 filters, two responses are built locally and only the one with two
                // filters is dispatched.
                var noFilterRequests = requests.Where((r) => r.FilterSequenceToMaterialize.Filters.Count == 0);
                var nonEmptySeqRequests = requests.Where((r) => r.FilterSequenceToMaterialize.Filters.Count != 0);
                // Return a "virtual response" for all the requests without filters. This avoid API call to NP Filter Service
                foreach (FilterMaterializationRequest request in noFilterRequests)
                {
                    FilterMaterializationResponse response =
                        new FilterMaterializationResponse(request)
                        {
                            FilterSequenceMaterialized = new FilterSequence(request.FilterSequenceToMaterialize.InitialBookmarkId)
                        };
                    Process(response);
                }
                // This call is made whenever the batch is non-empty, even when every request was
                // answered locally and the filtered sequence is empty.
                _dispatcher.Process(nonEmptySeqRequests);                
            }
        }
    }
}
