/*
 * These resolvers turn ids or bare view models into entities loaded through the session that the
 * session manager currently returns. GetCurrentSession must therefore yield a usable session while
 * mapping runs. All of them except ResolveOutputFormat go through Load. Load returns null for an
 * empty Guid without querying, and the view-model overloads also return null for a null argument.
 */
using System;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.WebEngine
{
    /// <summary>
    /// References from a view model to stored entities are resolved to the existing entities of
    /// the current session, so mapping a view never creates a new app, report, filter and so on.
    /// </summary>
    public partial class ViewModelAutoMapperConfiguration
    {
        private readonly ISessionManager _sessionManager;

        public ViewModelAutoMapperConfiguration(Lazy<IMapper> mapper, IStringCipher stringCipher, ConnectionUtils connectionUtils, ISessionManager sessionManager)
            : this(mapper, stringCipher, connectionUtils)
        {
            _sessionManager = sessionManager;
        }

        private T Load<T>(Guid id) where T : class
        {
            return id == Guid.Empty ? null : _sessionManager.GetCurrentSession().Get<T>(id);
        }

        /// <summary>
        /// A bare view model contributes only its Id. Its other fields play no part here.
        /// </summary>
        private Repo.Model.App ResolveApp(Model.BareApp app) => app == null ? null : Load<Repo.Model.App>(app.Id);

        private Repo.Model.App ResolveApp(Guid appId) => Load<Repo.Model.App>(appId);

        private Repo.Model.File ResolveTemplateFile(string reportTypeId, Guid templateFileId) => Load<Repo.Model.File>(templateFileId);

        private Repo.Model.Report ResolveReport(Model.BareReport report) => report == null ? null : Load<Repo.Model.Report>(report.Id);

        private Repo.Model.Recipient ResolveRecipient(Model.Recipient recipient) => recipient == null ? null : Load<Repo.Model.Recipient>(recipient.Id);

        private Repo.Model.SmtpConfiguration ResolveSmtpConfiguration(Guid smtpConfigurationId) => Load<Repo.Model.SmtpConfiguration>(smtpConfigurationId);

        private Repo.Model.Filter ResolveFilter(Guid filterId) => Load<Repo.Model.Filter>(filterId);

        private static ReportOutputFormatId ResolveOutputFormat(string outputFormatId)
        {
            // Parsing ignores case, so "pdf" and "PDF" both parse. An unknown name throws
            // ArgumentException and null throws ArgumentNullException. A numeric string also
            // parses, even to a value that has no member.
            return (ReportOutputFormatId)Enum.Parse(typeof(ReportOutputFormatId), outputFormatId, true);
        }
    }
}
