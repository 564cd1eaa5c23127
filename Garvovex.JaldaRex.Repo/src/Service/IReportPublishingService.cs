/*
 * Receives publishing outcomes: a success from a destination request, a failure or an ignored
 * destination from a failure request, and mail template fragments tied to a mail and an execution
 * within a caller-supplied NHibernate session.
 */
using System;
using NHibernate;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IReportPublishingService
    {
        void PublishSuccess(DestinationPublishingRequest reportProductionResponse);
        void PublishFailure(ReportFailureRequest reportFailureRequest);
        void OnMailTemplate(MailTemplateFragment mailTemplate, Guid mailId, Guid executionId, ISession session);
        void PublishIgnoreDestination(ReportFailureRequest msg);
    }
}
