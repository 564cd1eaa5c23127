/*
 * Manages password reset requests from creation through email to the password change.
 * CreateRequest derives a PBKDF2 hash from the user's id and a random salt, and stores it as
 * "iterations:salt:hash" next to a URL-safe token made from that same hash. SendResetLinkEmail
 * puts the token into a link under a base URL, which GetBaseUrl picks by portal name. Get later
 * finds the request by token and recomputes the hash from the stored salt and iteration count to
 * check it. ResetPassword goes through Get before it replaces the user's salt and password hash.
 * Both send methods need an SmtpConfiguration row, and they report failure by returning false
 * instead of throwing.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Castle.Core.Internal;
using MimeKit;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PasswordResetService : BaseService, IPasswordResetService
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(PasswordResetService));

        /// <summary>
        /// Salt and hash lengths are in bytes; 24 bytes, a multiple of 3, encode to exactly 32
        /// Base64 characters with no padding.
        /// </summary>
        public const int SaltByteSize = 24;
        public const int HashByteSize = 24;
        /// <summary>
        /// This count is written into each stored hash string, and Get reads it back from there, so
        /// changing it affects only requests created afterwards.
        /// </summary>
        public const int Pbkdf2Iterations = 1000;

        /// <summary>
        /// These are the positions of the three colon-separated fields in
        /// PasswordResetRequest.Hash: iteration count, Base64 salt and Base64 hash. Base64 never
        /// contains a colon, so the split is unambiguous.
        /// </summary>
        public const int IterationIndex = 0;
        public const int SaltIndex = 1;
        public const int Pbkdf2Index = 2;

        private readonly SecurityUtils _securityUtils;
        private readonly Options _options;
        private readonly IUserService _userService;
        private readonly IMailService _mailService;

        public PasswordResetService(ISessionManager sessionManager, IUserService userService, SecurityUtils securityUtils, Options options, IMailService mailService)
            : base(sessionManager)
        {
            _userService = userService;
            _securityUtils = securityUtils;
            _options = options;
            _mailService = mailService;
        }

        /// <summary>
        /// An unknown token, an expired request and a hash mismatch all throw the same
        /// ServiceException with the same code, so callers cannot tell them apart.
        /// </summary>
        public PasswordResetRequest Get(string token)
        {
            var query = GetSession().QueryOver<PasswordResetRequest>()
                .Where(l => l.Token == token).SingleOrDefault();
            if (query == null || query.IsExpired)
            {
                throw new ServiceException("Invalid reset link", ServiceExceptionCode.InvalidPasswordResetLink);
            }
            var hashSections = query.Hash.Split(':');
            var iterations = int.Parse(hashSections[IterationIndex]);
            var salt = Convert.FromBase64String(hashSections[SaltIndex]);
            var hash = Convert.FromBase64String(hashSections[Pbkdf2Index]);

            // The check uses the stored iteration count and the decoded hash length, so it passes
            // only if the row's user id is the input the stored hash was derived from.
            var testHash = Pbkdf2(query.User.Id.ToString(), salt, iterations, hash.Length);
            if (!SlowEquals(hash, testHash))
            {
                throw new ServiceException("Invalid reset link", ServiceExceptionCode.InvalidPasswordResetLink);
            }

            return query;
        }

        /// <summary>
        /// Returns null both for a missing or deleted user and while the user's current request is
        /// too recent, so the caller gets the same answer in each case.
        /// </summary>
        public PasswordResetRequest CreateRequest(string email)
        {
            var session = GetSession();
            var user = _userService.FindByEmail(email, false);
            if (user == null || user.Deleted)
            {
                return null;
            }

            var currentRequest = session.QueryOver<PasswordResetRequest>().Where(l => l.User == user).SingleOrDefault();
            if (currentRequest != null && currentRequest.IsTooRecent)
            {
                return null;
            }

            // NHibernate runs inserts before deletes when it flushes, so without this flush the
            // new row would be inserted while the user's old request still exists.
            DeleteRequest(user);
            session.Flush();

            var cryptoProvider = new RNGCryptoServiceProvider();
            var salt = new byte[SaltByteSize];
            cryptoProvider.GetBytes(salt);
            var hash = Pbkdf2(user.Id.ToString(), salt, Pbkdf2Iterations, HashByteSize);

            // A stored value looks like "1000:" plus 32 Base64 salt characters, a colon, and 32
            // Base64 hash characters.
            string cachedHash = $"{Pbkdf2Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";

            // The token encodes the same bytes as the third field of cachedHash. Get finds the row
            // by token and then checks it against that field.
            var token = HttpServerUtility.UrlTokenEncode(hash);
            var request = new PasswordResetRequest
            {
                User = user,
                Hash = cachedHash,
                Token = token
            };

            // Save is not followed by a flush here, so the row reaches the database when the
            // session next flushes.
            session.Save(request);
            return request;
        }

        /// <summary>
        /// Returns false if no SMTP configuration exists or the send fails. A trailing slash on
        /// baseUrl is trimmed, so a base URL with or without one gives the same link ending in
        /// "/#/lostpassword/" plus the token.
        /// </summary>
        public async Task<bool> SendResetLinkEmail(PasswordResetRequest r, string baseUrl)
        {
            var smtpConfiguration = GetSmtpConfiguration();
            if (smtpConfiguration == null)
            {
                return false;
            }

            var link = $"{baseUrl.TrimEnd('/')}/#/lostpassword/{r.Token}";

            var senderEmail = smtpConfiguration.DefaultSender.Email;
            var recipientEmail = r.User.Email;
            var subject = "Garvovex JaldaRex password reset request";
            var body = $"Dear {r.User.Name},\n\nClick on the link below to reset your Garvovex JaldaRex password.\n\n{link}\n\nBest Regards.";

            var mailSender = new MailboxAddress(Encoding.UTF8, senderEmail, senderEmail);

            var message = new MimeMessage();
            message.From.Add(mailSender);
            message.To.Add(new MailboxAddress(Encoding.UTF8, recipientEmail, recipientEmail));
            message.Subject = subject;
            message.ReplyTo.Add(mailSender);
            var builder = new BodyBuilder();
            builder.TextBody = body;
            message.Body = builder.ToMessageBody();

            try
            {
                // The mail service returns a failed send rather than throwing it; it is rethrown
                // here so the catch below logs it and reports false.
                var error = await _mailService.SendEmailAsync(message, smtpConfiguration).ConfigureAwait(false);
                if (error != null)
                {
                    // Capture and Throw keep the original exception's stack trace for the log
                    // below.
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
                Log.InfoFormat("Password reset request email has been sent to {0}.", recipientEmail);
            }
            catch (Exception e)
            {
                Log.Error(e.GetErrorMessage("Failed to send password reset request email to " + recipientEmail, true));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds and sends the message the same way as SendResetLinkEmail, but with no link, and
        /// reports failure the same way.
        /// </summary>
        public async Task<bool> SendConfirmationEmail(PasswordResetRequest r)
        {
            var smtpConfiguration = GetSmtpConfiguration();
            if (smtpConfiguration == null)
            {
                return false;
            }

            var senderEmail = smtpConfiguration.DefaultSender.Email;
            var recipientEmail = r.User.Email;
            var subject = "Garvovex JaldaRex password reset successful";
            var body = $"Dear {r.User.Name},\n\nYour Garvovex JaldaRex password has been reset.\n\nBest Regards.";

            var mailSender = new MailboxAddress(Encoding.UTF8, senderEmail, senderEmail);

            var message = new MimeMessage();
            message.From.Add(mailSender);
            message.To.Add(new MailboxAddress(Encoding.UTF8, recipientEmail, recipientEmail));
            message.Subject = subject;
            message.ReplyTo.Add(mailSender);
            var builder = new BodyBuilder();
            builder.TextBody = body;
            message.Body = builder.ToMessageBody();

            try
            {
                var error = await _mailService.SendEmailAsync(message, smtpConfiguration).ConfigureAwait(false);
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
                Log.InfoFormat("Password reset confirmation email has been sent to {0}.", recipientEmail);
            }
            catch (Exception e)
            {
                Log.Error(e.GetErrorMessage("Failed to send password reset confirmation email to " + recipientEmail, true));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes at most the one request the user has and returns it, or null if there is none.
        /// The delete is not flushed here.
        /// </summary>
        public PasswordResetRequest DeleteRequest(User user)
        {
            var session = GetSession();
            var request = session.QueryOver<PasswordResetRequest>()
                .Where(l => l.User == user).SingleOrDefault();
            if (request != null)
            {
                session.Delete(request);
            }
            return request;
        }

        /// <summary>
        /// Every request is loaded and IsExpired is checked on each one in memory, so the cost
        /// grows with the table. The deletes take effect at the next flush.
        /// </summary>
        public void DeleteExpiredRequests()
        {
            var session = GetSession();
            var requests = session.QueryOver<PasswordResetRequest>().List();
            requests.ForEach(request =>
            {
                if (request.IsExpired)
                {
                    session.Delete(request);
                }
            });
        }

        /// <summary>
        /// Only Token and NewPassword are read from the argument. The object returned is the stored
        /// request found by Get, and the user's changes are tracked by the session rather than
        /// saved explicitly.
        /// </summary>
        public PasswordResetRequest ResetPassword(PasswordResetRequest request)
        {
            if (string.IsNullOrEmpty(request.NewPassword))
            {
                throw new InvalidOperationException("Can not set an empty password");
            }
            var original = Get(request.Token);

            var user = original.User;
            // A fresh 16-character salt on every reset means the stored hash changes even when the
            // same password is set again.
            user.Salt = StringUtils.GetRandomAlphanumericString(16);
            user.HashedPassword = _securityUtils.ComputeHashedPassword(user.Salt, request.NewPassword);

            return original;
        }

        /// <summary>
        /// Rfc2898DeriveBytes with a string password encodes it as UTF-8 and uses HMAC-SHA1 by
        /// default. The same inputs always give the same bytes, which lets Get recompute them.
        /// </summary>
        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, int outputBytes)
        {
            var pbkdf2 = new Rfc2898DeriveBytes(password, salt)
            {
                IterationCount = iterations
            };
            return pbkdf2.GetBytes(outputBytes);
        }

        /// <summary>
        /// Every byte up to the shorter length is compared without an early exit. The length
        /// difference is XORed into diff first, so arrays of different lengths never compare equal.
        /// </summary>
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            uint diff = (uint)a.Length ^ (uint)b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= (uint)a[i] ^ b[i];
            return diff == 0;
        }

        private SmtpConfiguration GetSmtpConfiguration()
        {
            var session = GetSession();
            // Only the first SmtpConfiguration row is used.
            var smtpConfiguration = session.Query<SmtpConfiguration>().FirstOrDefault();
            if (smtpConfiguration == null)
            {
                Log.Error("No smtp configuration present in the database");
                return null;
            }

            return smtpConfiguration;
        }

        public string GetBaseUrl(string portal)
        {
            // Matching ignores case, so "WebConsole" returns WebconsoleAddress. Null becomes an
            // empty string, which falls to the default case and throws.
            switch ((portal ?? string.Empty).ToLowerInvariant())
            {
                case "webconsole":
                    return _options.WebconsoleAddress;
                case "newsstand":
                    return _options.NewsstandAddress;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
