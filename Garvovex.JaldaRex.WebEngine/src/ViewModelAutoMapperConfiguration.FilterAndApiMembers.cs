/*
 * Supplies the per-member MapFrom rules for the view-model AutoMapper configuration, one helper
 * per destination member. Each helper is generic over the destination and member types and
 * receives AutoMapper's member configuration expression for a fixed source type, so it fits any
 * ForMember call on a map from that source. The source lambdas run when a mapping executes, not
 * when the helper is called. The rules flatten a related entity to its Id, rebuild a stub entity
 * from an Id, derive flags from a type string, or hand off to other conversion methods of the
 * class.
 */
using System;
using System.Linq;
using AutoMapper;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        private static void MapSamlConfiguration<TDestination, TMember>(IMemberConfigurationExpression<Model.SamlConfiguration, TDestination, TMember> expr)
        {
            // An empty Guid means no metadata file is attached, so the member becomes null instead
            // of a File whose Id is Guid.Empty; any other id yields a File stub carrying only that
            // Id.
            expr.MapFrom(i =>
                i.IdentityProviderMetadata.Id != Guid.Empty ? new File { Id = i.IdentityProviderMetadata.Id } : null);
        }

        private void MapTemplateFileExtensions<TDestination, TMember>(IMemberConfigurationExpression<TemplateFile, TDestination, TMember> expr)
        {
            //Note: interesting syntax: when you want to calculate a field
            //from the source object, you can use this trick:
            expr.MapFrom(i => SupportedTemplateExtensionsFor(i));
        }

        private static void MapTemplateFileToFile<TDestination, TMember>(IMemberConfigurationExpression<Model.TemplateFile, TDestination, TMember> expr)
        {
            // Follows the same rule as the SAML metadata: a FileId of Guid.Empty maps to null, and
            // any other id maps to a File holding just that id.
            expr.MapFrom(i => i.FileId != Guid.Empty ? new File { Id = i.FileId } : null);
        }

        private static void MapFilterApp<TDestination, TMember>(IMemberConfigurationExpression<Filter, TDestination, TMember> expr)
        {
            // Flattens the related App to its key, so the destination gets the id rather than a
            // nested app.
            expr.MapFrom(i => i.App.Id);
        }

        private static void MapFilterFieldConnectionId<TDestination, TMember>(IMemberConfigurationExpression<FilterField, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.DataConnection.Id);
        }

        private static void MapFilterFieldValue<TDestination, TMember>(IMemberConfigurationExpression<FilterFieldValue, TDestination, TMember> expr)
        {
            expr.MapFrom(v => MapFilterFieldValueToValueType(v));
        }

        private static void MapApiFilterToApp<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiFilter, TDestination, TMember> expr)
        {
            // Rebuilds only a key-bearing App stub from the filter's AppId; no other App fields
            // are filled, and AppId must hold a value here.
            expr.MapFrom(i => new App { Id = i.AppId.Value });
        }

        private static void MapApiFilterRequestToApp<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiFilterRequest, TDestination, TMember> expr)
        {
            expr.MapFrom(i => new App { Id = i.AppId.Value });
        }

        private static void MapApiFilterFieldToConnection<TDestination, TMember>(
            IMemberConfigurationExpression<Model.API.ApiFilterField, TDestination, TMember> expr)
        {
            // Uses the same stub pattern for the field's data connection, built from ConnectionId.
            expr.MapFrom(i => new DataConnection { Id = i.ConnectionId.Value });
        }

        private static void MapApiFilterFieldValueIsExpression<TDestination, TMember>(
            IMemberConfigurationExpression<Model.API.ApiFilterFieldValue, TDestination, TMember> expr)
        {
            // Lower-casing with the invariant culture makes the check case-insensitive: a Type of
            // "Expression" or "EXPRESSION" gives true, and any other text gives false.
            expr.MapFrom(i => i.Type.ToLowerInvariant() == "expression");
        }

        private static void MapApiFilterFieldValueIsNumber<TDestination, TMember>(
            IMemberConfigurationExpression<Model.API.ApiFilterFieldValue, TDestination, TMember> expr)
        {
            // This flag is computed independently of the expression flag, so a Type that is
            // neither "number" nor "expression" leaves both flags false.
            expr.MapFrom(i => i.Type.ToLowerInvariant() == "number");
        }

        private static void MapApiFilterFieldValueValue<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiFilterFieldValue, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.Value);
        }

        private static void MapReportQvId<TDestination, TMember>(IMemberConfigurationExpression<Report, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.IxroRaEntity.QvId);
        }

        private void MapReportOutputFormats<TDestination, TMember>(IMemberConfigurationExpression<Report, TDestination, TMember> expr)
        {
            expr.MapFrom(i => OutputFormatsFor(i));
        }

        private static void MapReportReportTypeId<TDestination, TMember>(IMemberConfigurationExpression<Report, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.ReportTypeId);
        }

        private static void MapApiReportType<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiReport, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private static void MapOnDemandRequestType<TDestination, TMember>(IMemberConfigurationExpression<OnDemandRequest, TDestination, TMember> expr)
        {
            // Takes the report type computed by GetReportType, while the label member below copies
            // the raw Type value.
            expr.MapFrom(i => i.GetReportType());
        }

        private static void MapOnDemandRequestTypeLabel<TDestination, TMember>(IMemberConfigurationExpression<OnDemandRequest, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private static void MapOnDemandRequestStatus<TDestination, TMember>(IMemberConfigurationExpression<OnDemandRequest, TDestination, TMember> expr)
        {
            // Status goes through MapStatus rather than being copied, so the destination holds its
            // converted form.
            expr.MapFrom(o => MapStatus(o.Status));
        }

        private static void MapOnDemandRequestsPagedResponse<TDestination, TMember>(
            IMemberConfigurationExpression<Model.ApiPagedResponse<OnDemandRequest>, TDestination, TMember> opt)
        {
            // ToArray copies the page's Items into a new array, giving the destination an array
            // however Items is stored.
            opt.MapFrom(src => src.Items.ToArray());
        }

        private static void MapApiTaskType<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiTask, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.Type);
        }

        private void MapApiTaskApp<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiTask, TDestination, TMember> expr)
        {
            // The app is resolved from AppId through ResolveApiApp instead of being built as a
            // plain stub.
            expr.MapFrom(i => ResolveApiApp(i.AppId));
        }

        private static void MapTaskExecutionTaskType<TDestination, TMember>(IMemberConfigurationExpression<TaskExecution, TDestination, TMember> opt)
        {
            opt.MapFrom(i => i.TaskType);
        }

        private static void MapTaskExecutionTaskId<TDestination, TMember>(IMemberConfigurationExpression<TaskExecution, TDestination, TMember> opt)
        {
            // Flattens the execution's task to its id.
            opt.MapFrom(i => i.Task.Id);
        }

        private static void MapApiTaskExecutionType<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiTaskExecution, TDestination, TMember> opt)
        {
            opt.MapFrom(i => i.Type);
        }

        private void MapApiTaskExecutionTask<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiTaskExecution, TDestination, TMember> opt)
        {
            // The task comes from ResolveApiTask applied to the execution's Task value.
            opt.MapFrom(i => ResolveApiTask(i.Task));
        }

        private static void MapConnectionApp<TDestination, TMember>(IMemberConfigurationExpression<DataConnection, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.App.Id);
        }

        private static void MapUserName<TDestination, TMember>(IMemberConfigurationExpression<User, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.Name);
        }

        private static void MapApiUserRequestUserName<TDestination, TMember>(IMemberConfigurationExpression<Model.API.ApiUserRequest, TDestination, TMember> expr)
        {
            expr.MapFrom(i => i.UserName);
        }

        private static void MapApiUsersPagedResponse<TDestination, TMember>(IMemberConfigurationExpression<Model.ApiPagedResponse<User>, TDestination, TMember> opt)
        {
            opt.MapFrom(src => src.Items.ToArray());
        }

        private static void MapApiUserGroupsPagedResponse<TDestination, TMember>(
            IMemberConfigurationExpression<Model.ApiPagedResponse<UserGroup>, TDestination, TMember> opt)
        {
            opt.MapFrom(src => src.Items.ToArray());
        }

        /// <summary>
        /// Treats a missing value as false: null gives false, while true and false pass through
        /// unchanged.
        /// </summary>
        private static bool GetBooleanValueOrDefault(bool? b)
        {
            return b ?? false;
        }
    }
}
