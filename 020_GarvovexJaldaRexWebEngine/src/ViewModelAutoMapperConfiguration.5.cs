using System;
using System.Linq;
using AutoMapper;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        /// <summary>
        /// Maps the SAML metadata file to a File reference holding only its id, or to null when the
        /// id is Guid.Empty.
        /// </summary>
        private static void MapSamlConfiguration(IMemberConfigurationExpression<Model.SamlConfiguration> expr)
        {
            // Guid.Empty is treated as "no file"; a non-empty id yields a stub File with only Id
            // set, not a loaded file.
            expr.MapFrom(i =>
                i.IdentityProviderMetadata.Id != Guid.Empty ? new File { Id = i.IdentityProviderMetadata.Id } : null);
        }

        private void MapTemplateFileExtensions(IMemberConfigurationExpression<TemplateFile> expr)
        {
            //Note: interesting syntax: when you want to calculate a field
            //from the source object, you can use this trick:
            expr.MapFrom(i => SupportedTemplateExtensionsFor(i));
        }

        /// <summary>
        /// Same convention as the SAML mapping: an empty FileId means no file and maps to null.
        /// </summary>
        private static void MapTemplateFileToFile(IMemberConfigurationExpression<Model.TemplateFile> expr)
        {
            expr.MapFrom(i => i.FileId != Guid.Empty ? new File { Id = i.FileId } : null);
        }

        private static void MapFilterApp(IMemberConfigurationExpression<Filter> expr)
        {
            expr.MapFrom(i => i.App.Id);
        }

        private static void MapFilterFieldConnectionId(IMemberConfigurationExpression<FilterField> expr)
        {
            expr.MapFrom(i => i.DataConnection.Id);
        }

        private static void MapFilterFieldValue(IMemberConfigurationExpression<FilterFieldValue> expr)
        {
            // The destination value depends on the field value's kind, so it goes through a
            // resolver rather than a single MapFrom expression.
            expr.ResolveUsing(MapFilterFieldValueToValueType);
        }

        private static void MapApiFilterToApp(IMemberConfigurationExpression<Model.API.ApiFilter> expr)
        {
            // AppId is nullable here; reading .Value throws when the request carries no AppId, so
            // mapping needs it set.
            expr.MapFrom(i => new App { Id = i.AppId.Value });
        }

        private static void MapApiFilterRequestToApp(IMemberConfigurationExpression<Model.API.ApiFilterRequest> expr)
        {
            expr.MapFrom(i => new App { Id = i.AppId.Value });
        }

        private static void MapApiFilterFieldToConnection(
            IMemberConfigurationExpression<Model.API.ApiFilterField> expr)
        {
            // As with AppId, ConnectionId must be present or .Value throws during mapping.
            expr.MapFrom(i => new DataConnection { Id = i.ConnectionId.Value });
        }

        private static void MapApiFilterFieldValueIsExpression(
            IMemberConfigurationExpression<Model.API.ApiFilterFieldValue> expr)
        {
            // The comparison ignores case, so "Expression" and "EXPRESSION" also match; a null
            // Type throws.
            expr.MapFrom(i => i.Type.ToLowerInvariant() == "expression");
        }

        private static void MapApiFilterFieldValueIsNumber(
            IMemberConfigurationExpression<Model.API.ApiFilterFieldValue> expr)
        {
            // Any type other than "number" or "expression", ignoring case, leaves both flags
            // false.
            expr.MapFrom(i => i.Type.ToLowerInvariant() == "number");
        }

        private static void MapApiFilterFieldValueValue(IMemberConfigurationExpression<Model.API.ApiFilterFieldValue> expr)
        {
            expr.MapFrom(i => i.Value);
        }

        private static void MapReportQvId(IMemberConfigurationExpression<Report> expr)
        {
            expr.MapFrom(i => i.IxroRaEntity.QvId);
        }

        private void MapReportOutputFormats(IMemberConfigurationExpression<Report> expr)
        {
            expr.MapFrom(i => OutputFormatsFor(i));
        }

        private static void MapReportReportTypeId(IMemberConfigurationExpression<Report> expr)
        {
            expr.MapFrom(i => i.ReportTypeId);
        }

        private static void MapApiReportType(IMemberConfigurationExpression<Model.API.ApiReport> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private static void MapOnDemandRequestType(IMemberConfigurationExpression<OnDemandRequest> expr)
        {
            // The type comes from GetReportType(), while the label below maps the raw Type value.
            expr.MapFrom(i => i.GetReportType());
        }

        private static void MapOnDemandRequestTypeLabel(IMemberConfigurationExpression<OnDemandRequest> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private static void MapOnDemandRequestStatus(IMemberConfigurationExpression<OnDemandRequest> expr)
        {
            expr.ResolveUsing(o => MapStatus(o.Status));
        }

        private static void MapOnDemandRequestsPagedResponse(
            IMemberConfigurationExpression<Model.ApiPagedResponse<OnDemandRequest>> opt)
        {
            // Items is copied into an array so the response holds a materialized collection rather
            // than a lazy sequence.
            opt.MapFrom(src => src.Items.ToArray());
        }

        private static void MapApiTaskType(IMemberConfigurationExpression<Model.API.ApiTask> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private void MapApiTaskApp(IMemberConfigurationExpression<Model.API.ApiTask> expr)
        {
            // The app is looked up from AppId through ResolveApiApp instead of being built as a
            // stub with only an id.
            expr.MapFrom(i => ResolveApiApp(i.AppId));
        }

        private static void MapTaskExecutionTaskType(IMemberConfigurationExpression<TaskExecution> opt)
        {
            opt.MapFrom(i => i.TaskType);
        }

        private static void MapTaskExecutionTaskId(IMemberConfigurationExpression<TaskExecution> opt)
        {
            // Task must be non-null here, otherwise mapping the task id throws.
            opt.MapFrom(i => i.Task.Id);
        }

        private static void MapApiTaskExecutionType(IMemberConfigurationExpression<Model.API.ApiTaskExecution> opt)
        {
            opt.MapFrom(i => i.Type);
        }

        private void MapApiTaskExecutionTask(IMemberConfigurationExpression<Model.API.ApiTaskExecution> opt)
        {
            opt.MapFrom(i => ResolveApiTask(i.Task));
        }

        private static void MapConnectionApp(IMemberConfigurationExpression<DataConnection> expr)
        {
            expr.MapFrom(i => i.App.Id);
        }

        private static void MapUserName(IMemberConfigurationExpression<User> expr)
        {
            expr.MapFrom(i => i.Name);
        }

        private static void MapApiUserRequestUserName(IMemberConfigurationExpression<Model.API.ApiUserRequest> expr)
        {
            expr.MapFrom(i => i.UserName);
        }

        private static void MapApiUsersPagedResponse(IMemberConfigurationExpression<Model.ApiPagedResponse<User>> opt)
        {
            opt.MapFrom(src => src.Items.ToArray());
        }

        private static void MapApiUserGroupsPagedResponse(
            IMemberConfigurationExpression<Model.ApiPagedResponse<UserGroup>> opt)
        {
            opt.MapFrom(src => src.Items.ToArray());
        }

        private static bool GetBooleanValueOrDefault(bool? b)
        {
            // A missing value counts as false.
            return b ?? false;
        }
    }
}
