/*
 * Manages the SMTP configuration entity on top of the generic CRUD base. Create, Update,
 * CheckSmtpHost, TestSmtpServer and Get check a Settings permission first. Create and update clear
 * the credentials when no username is given. They also replace the default sender with an address
 * entity that the email service finds or creates by email. Update keeps the stored password unless
 * a change was requested, and TestSmtpServer borrows the stored password in the same way before it
 * sends a plain-text test message. Get and GetDefaultEmailAddress treat the first configuration
 * row as the configuration.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate.Linq;
using System.Net.Mail;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class SmtpConfigurationService : BaseCrudService<SmtpConfiguration>, ISmtpConfigurationService
    {
        private readonly Options _options;
        private readonly IMailService _mailService;
        private readonly IEmailService _emailService;
        private readonly IAuthorizationService _authorizationService;
        private readonly string _salt;
        public SmtpConfigurationService(ISessionManager sessionManager, QueryUtils queryUtils, Options options, IMailService mailService, IEmailService emailService, IAuthorizationService authorizationService) : base(sessionManager, queryUtils)
        {
            _options = options;
            _mailService = mailService;
            _emailService = emailService;
            _authorizationService = authorizationService;
            _salt = "";


        }

        public override SmtpConfiguration Create(SmtpConfiguration t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            // An empty username means no authentication, so the password is discarded too and both
            // are stored as null.
            if (string.IsNullOrEmpty(t.Username))
            {
                t.EncryptedPassword = null;
                t.Username = null;
            }


            // Replaces the incoming sender with the entity found or created for its address;
            // DefaultSender must be non-null here.
            t.DefaultSender = _emailService.FindByEmailOrNew(t.DefaultSender.Email);
            var session = GetSession();

            session.Save(t);
            return t;
        }

        public override bool Update(SmtpConfiguration t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            // The permission is checked here, and then OnUpdate does the merge.
            return OnUpdate(t);
        }

        protected override bool OnUpdate(SmtpConfiguration t)
        {
            var session = GetSession();
            // The stored row is loaded to reject an unknown id and to recover its password.
            var originalSmtpConfiguration = session.Get<SmtpConfiguration>(t.Id);

            if (originalSmtpConfiguration == null)
                throw new InvalidOperationException($"The SmtpConfiguration id {t.Id} is invalid.");

            if (string.IsNullOrEmpty(t.Username))
            {
                t.EncryptedPassword = null;
                t.Username = null;
            }

            else if (!t.ChangePassword)
            {
                // Without ChangePassword the stored password wins; the incoming value is kept only
                // when none is stored, e.g. stored "" with incoming "x" keeps "x".
                t.EncryptedPassword = string.IsNullOrEmpty(originalSmtpConfiguration.EncryptedPassword)
                    ? t.EncryptedPassword
                    : originalSmtpConfiguration.EncryptedPassword;
            }

            t.DefaultSender = _emailService.FindByEmailOrNew(t.DefaultSender.Email);
            // Merge copies the detached object's state onto the persistent instance loaded above
            // instead of attaching t itself.
            session.Merge(t);
            return true;
        }

        public bool IsSmtpConfigured()
        {
            var session = GetSession();
            return session.Query<SmtpConfiguration>().Any();
        }

        public bool CheckSmtpHost(string address)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);

            // With validation turned off in the options any address passes; otherwise it must be a
            // host name or IP address that Uri.CheckHostName recognises.
            if (_options.SmtpAddressValidationOff)
                return true;
            return Uri.CheckHostName(address) != UriHostNameType.Unknown;
        }

        public async Task<Exception> TestSmtpServer(SmtpConfiguration config)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            // For a saved configuration that has a username but a blank password, the stored
            // password is reused; an unsaved one with an empty Guid id has no row to read.
            if (!string.IsNullOrEmpty(config.Username) && string.IsNullOrEmpty(config.EncryptedPassword) && Guid.Empty != config.Id)
            {
                var session = GetSession();
                config.EncryptedPassword = session.Get<SmtpConfiguration>(config.Id).EncryptedPassword;
            }
            using (var message = new MailMessage(new MailAddress(config.DefaultSender.Email), new MailAddress(config.TestEmailTo))
            {
                IsBodyHtml = false,
                Subject = "JaldaRex test email",
                Body = DateTime.Now.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture),
                BodyEncoding = Encoding.UTF8
            })
            {
                message.ReplyToList.Add(new MailAddress(config.DefaultSender.Email));
                // The await sits inside the using block, so the message is disposed only after the
                // send completes.
                return await _mailService.SendEmailAsync(message, config);
            } 



        }

        public SmtpConfiguration Get()
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            var session = GetSession();
            // Returns null when no configuration row exists.
            return session.Query<SmtpConfiguration>().FirstOrDefault();
        }

        public EmailAddress GetDefaultEmailAddress()
        {
            var session = GetSession();
            var res = session.Query<SmtpConfiguration>().FirstOrDefault();

            if (res == null)
            {
                return null;
            }

            return res.DefaultSender;
        }
    }
}
