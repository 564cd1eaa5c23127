/*
 * Holds the member rules and whole-object converters that this partial AutoMapper configuration
 * uses to map between web view models, repository entities and navigator connection strings. Each
 * Init method configures one destination member, either computing it with MapFrom or leaving it
 * alone with Ignore. Each Convert method takes a source and destination pair and adjusts objects
 * as a whole. Many rules turn a bare id into a new repository entity that has only its Id set, so
 * the mapped object points to an existing record instead of carrying its data. The non-static
 * members depend on the instance's _connectionUtils and _stringCipher fields.
 */
using System;
using System.Globalization;
using AutoMapper;
using NodaTime;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.WebEngine.Model;

using RepoModel = Garvovex.JaldaRex.Repo.Model;
using WebModel = Garvovex.JaldaRex.WebEngine.Model;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        /// <summary>
        /// Settings go out as JSON text for the web side. The repository direction below turns them
        /// into a dictionary instead.
        /// </summary>
        private static void InitPublishedReport<TDestination, TMember>(IMemberConfigurationExpression<WebModel.PublishedReport, TDestination, TMember> s) => s.MapFrom(i => RepoAdvancedSettingsUtils.GetJsonForAdvancedSettings(i.AdvancedSettings));
        private static void InitPublishReportTaskReport<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.PublishReportTaskReport, TDestination, TMember> s) => s.MapFrom(i => RepoAdvancedSettingsUtils.GetAdvanceSettingsDictionary(i.AdvancedSettings));
        /// <summary>
        /// Sends the enum's text form. The rule after it parses that text back.
        /// </summary>
        private static void InitPublishReportTaskReportToString<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.PublishReportTaskReport, TDestination, TMember> s) => s.MapFrom(i => i.OutputFormat.ToString());
        /// <summary>
        /// Because ignoreCase is false, the text must match a member name with exact casing, or be
        /// a numeric string. A null or unknown value throws, and the whole mapping fails.
        /// </summary>
        private static void InitPublishReportTaskReport_ReportOutputFormatId<TDestination, TMember>(IMemberConfigurationExpression<WebModel.PublishReportTaskReport, TDestination, TMember> s) => s.MapFrom(i => (ReportOutputFormatId) Enum.Parse(typeof(ReportOutputFormatId), i.OutputFormatId, false));
        private static void InitWebEngineReportPublishReportTaskReport<TDestination, TMember>(IMemberConfigurationExpression<WebModel.PublishReportTaskReport, TDestination, TMember> s) => s.MapFrom(i => RepoAdvancedSettingsUtils.GetJsonForAdvancedSettings(i.AdvancedSettings));

        private static void InitPublishReportTaskReport_Report<TDestination, TMember>(IMemberConfigurationExpression<WebModel.PublishReportTaskReport, TDestination, TMember> s)
        {
            // Only Id is filled, so the report is linked by key and its other data is not copied.
            s.MapFrom(i => new RepoModel.Report { Id = i.ReportId });
        }

        private static void InitPublishReportTaskRecipient<TDestination, TMember>(IMemberConfigurationExpression<WebModel.PublishReportTaskRecipient, TDestination, TMember> s)
        {
            // RecipientId is treated as the id of a UserGroup, not of a single user.
            s.MapFrom(i => new RepoModel.UserGroup {Id = i.RecipientId });
        }

        private static void InitPublishReportTask<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.PublishReportTask, TDestination, TMember> opt)
        {
            // AutoMapper leaves this destination member as it is, so the task has to be supplied
            // some other way.
            opt.Ignore();
        }

        /// <summary>
        /// Changes the source, not dst. It appends the separate SmtpDestination to src.Destinations
        /// so later mapping sees it with the others. Destinations must not be null whenever
        /// SmtpDestination is set.
        /// </summary>
        private static void ConvertTaskEmailMessage(WebModel.TaskEmailMessage src, RepoModel.PublishReportTask dst)
        {
            if (src.SmtpDestination != null)
                src.Destinations.Add(src.SmtpDestination);
        }

        private static void InitApp<TDestination, TMember>(IMemberConfigurationExpression<WebModel.App, TDestination, TMember> s)
        {
            // Refers to the SMTP configuration by id alone.
            s.MapFrom(i => new RepoModel.SmtpConfiguration { Id = i.SmtpConfigurationId });
        }

        private static void InitAppRepo<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.App, TDestination, TMember> r) => r.MapFrom(s => s.Id.ToString("N"));
        private static void InitFilterField<TDestination, TMember>(IMemberConfigurationExpression<WebModel.FilterField, TDestination, TMember> s) => s.MapFrom(i => new RepoModel.Filter {Id = i.FilterId});
        private static void InitIxroRaConnectionStringClusterId<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> opt) => opt.Ignore();
        private static void InitIxroRaConnectionStringHasAuthentication<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.HasAuthentication());
        private static void InitIxroRaConnectionStringNavigatorDocument<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> opt) => opt.Ignore();
        private static void InitIxroRaConnectionStringNavigatorDocumentPath<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.DocumentPath.Replace("qvp://", ""));
        private static void InitIxroRaConnectionStringNavigatorDocumentUserId<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.HasAuthentication());
        private static void InitIxroRaConnectionStringNavigatorHasAuthentication<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.HasAuthentication());
        /// <summary>
        /// Path, cluster id and cluster URL each come from the connection string's own helper
        /// methods, not from stored members.
        /// </summary>
        private static void InitIxroRaConnectionStringNavigatorPath<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.GetDocumentPath());
        private static void InitIxroRaConnectionStringNavigatorIxroRaClusterId<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.GetClusterId());
        private static void InitIxroRaConnectionStringNavigatorCluster<TDestination, TMember>(IMemberConfigurationExpression<IxroRaConnectionString, TDestination, TMember> s) => s.MapFrom(i => i.GetQmsUrl());

        /// <summary>
        /// Runs after the member rules have built the nested connection objects. It copies the
        /// repository flag onto each one that exists. Connection kinds that mapped to null are
        /// skipped, so only the kinds a record has get the flag.
        /// </summary>
        private static void ConvertApplyUserSessionAccess(RepoModel.DataConnection repo, WebModel.DataConnection web)
        {
            if (web.SelneTroConnection != null)
                web.SelneTroConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;

            if (web.IxroRaServerConnection != null)
                web.IxroRaServerConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;

            if (web.IxroRaClusterConnection != null)
                web.IxroRaClusterConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;
        }

        /// <summary>
        /// All six rules hand the whole repository record to _connectionUtils. One DataConnection
        /// therefore yields separate SelneTro, Cluster, Local and Server strings, plus a connection
        /// type and a navigator.
        /// </summary>
        private void InitDataConnectionSelneTroConnection<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetSelneTroConnectionString(i));
        /// <summary>
        /// The IxroRaConnectionType argument is the only difference between the Cluster, Local and
        /// Server variants.
        /// </summary>
        private void InitDataConnectionIxroRaClusterConnection<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Cluster));
        private void InitDataConnectionIxroRaDirectAccessConnection<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Local));
        private void InitDataConnectionIxroRaServerConnection<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Server));
        private void InitDataConnectionIxroRaConnectionType<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetConnectionType(i));
        private void InitDataConnectionNavigator<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => _connectionUtils.GetNavigator(i));

        /// <summary>
        /// Going the other way, the flag is read back from the web connection by
        /// GetApplyUserSessionAccess, since the web model keeps it on its nested connections.
        /// </summary>
        private void InitDataConnectionApplyUserSessionAccess<TDestination, TMember>(IMemberConfigurationExpression<WebModel.DataConnection, TDestination, TMember> s) => s.MapFrom(i => GetApplyUserSessionAccess(i));

        private void ConvertSmtpConfiguration(WebModel.SmtpConfiguration s, RepoModel.SmtpConfiguration d)
        {
            // The password is not copied as a plain member. SetPassword receives both the web
            // password and _stringCipher, and the repository entity decides how the value is
            // stored.
            d.SetPassword(s.Password, _stringCipher);
        }

        /// <summary>
        /// Folders and import tasks link to their app by AppId through an App entity that has only
        /// its Id set.
        /// </summary>
        private static void InitBareFolder<TDestination, TMember>(IMemberConfigurationExpression<WebModel.BareFolder, TDestination, TMember> s) => s.MapFrom(i => new RepoModel.App { Id = i.AppId });
        private static void InitAppFolder<TDestination, TMember>(IMemberConfigurationExpression<WebModel.AppFolder, TDestination, TMember> s) => s.MapFrom(i => new RepoModel.App { Id = i.AppId });
        private static void InitImportReportTask<TDestination, TMember>(IMemberConfigurationExpression<WebModel.ImportReportTask, TDestination, TMember> s) => s.MapFrom(i => new RepoModel.App { Id = i.AppId });

        /// <summary>
        /// Only DateTime filters are touched. The text must be exactly eight digits in year, month,
        /// day order, so hyphenated or time-bearing text fails. A failed parse leaves DateTimeValue
        /// unchanged and raises no error. The result is written to the source's DateTimeValue as a
        /// NodaTime LocalDateTime at midnight.
        /// </summary>
        private static void ConvertQueryFilter(WebModel.QueryFilter src, RepoModel.QueryFilter dst)
        {
            if (src.Type != RepoModel.QueryFilterFieldType.DateTime)
                return;

            DateTime date;
            if (DateTime.TryParseExact(src.Value, "yyyyMMdd", 
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                src.DateTimeValue = LocalDateTime.FromDateTime(date);
            }
        }

        /// <summary>
        /// The destination gets the execution's logs as ordered by SortedLogs, not in their stored
        /// order.
        /// </summary>
        private void InitExecutionLogs<TDestination, TMember>(IMemberConfigurationExpression<RepoModel.TaskExecution, TDestination, TMember> s) => s.MapFrom(i => SortedLogs(i));

        /// <summary>
        /// Picks the repository subtype from the text of VariableType. ToLowerInvariant makes the
        /// match case-insensitive, so "Date" and "DATE" both give a DateVariable. A null or
        /// unrecognised type returns null, not an exception.
        /// </summary>
        private static RepoModel.Variable ConvertVariable(WebModel.Variable ctx)
        {
            if (ctx.VariableType == null)
                return null;

            string lower = ctx.VariableType.ToLowerInvariant();

            if (lower.Equals("string"))
                return new RepoModel.StringVariable { Value = ctx.Value };
            // Only EntityName and PropertyName are carried over, and the Value is dropped.
            if (lower.Equals("jaldarex"))
                return new RepoModel.JaldarexVariable { EntityName = ctx.EntityName, PropertyName = ctx.PropertyName };
            // Created with no members set, so nothing from the web variable reaches it.
            if (lower.Equals("ixrora"))
                return new RepoModel.IxroRaVariable();
            // DataConnectionId.Value throws InvalidOperationException when the id is null, so a
            // "field" variable must name a connection.
            if (lower.Equals("field"))
                return new RepoModel.FieldVariable { DataConnection = new RepoModel.DataConnection { Id = ctx.DataConnectionId.Value } };
            // Date and time variables keep only their Format string.
            if (lower.Equals("date"))
                return new RepoModel.DateVariable { Format = ctx.Format };
            if (lower.Equals("time"))
                return new RepoModel.TimeVariable { Format = ctx.Format };

            return null;
        }
    }
}
