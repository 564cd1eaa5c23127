/*
 * Registers the AutoMapper maps between the repository entities in Repo.Model and the web and API
 * models in WebEngine.Model, all on the profile expression passed to Configure. Read maps mostly
 * copy members and compute a few view-only values through helpers. Write maps resolve references
 * such as apps, reports, recipients and filters through the class's Resolve helpers instead of
 * building new entities. Several maps ignore a collection and rebuild it in a BeforeMap or
 * AfterMap hook. Those hooks call _mapper, _connectionUtils and _stringCipher only when a map
 * runs, so those fields must be ready before mapping starts but not while these maps are
 * registered. A final map turns a null bool? into false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AutoMapper;
using NodaTime;
using NHibernate.Util;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using DotNetOpenAuth.Messaging;
using Action = Garvovex.JaldaRex.Repo.Model.Action;
using File = Garvovex.JaldaRex.Repo.Model.File;
using Filter = Garvovex.JaldaRex.Repo.Model.Filter;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        /// <summary>
        /// Adds every map to c. The time zone resolver is handed only to the two LocalDateTime
        /// converters, which are created once here and shared by every conversion done through this
        /// configuration.
        /// </summary>
        public void Configure(IProfileExpression c, IDateTimeZoneResolver dateTimeZoneResolver)
        {
            // DateTime and LocalDateTime convert through converter objects built with the
            // resolver, so zone handling depends on what that resolver returns.
            c.CreateMap<DateTime, LocalDateTime>()
                .ConvertUsing(new DateTimeTypeConverter(dateTimeZoneResolver));
            c.CreateMap<LocalDateTime, DateTime>()
                .ConvertUsing(new LocalDateTimeTypeConverter(dateTimeZoneResolver));
            
            // The Instant pair takes no resolver, unlike the LocalDateTime pair above.
            c.CreateMap<DateTime, Instant>()
                .ConvertUsing(new ApiDateTimeTypeConverter());
            c.CreateMap<Instant, DateTime>()
                .ConvertUsing(new InstantTypeConverter());

            // Tasks
            c.CreateMap<Repo.Model.PublishReportTask, BarePublishReportTask>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.Destinations, opt => opt.Ignore()) //Ignoring destinations as we are going to map them manually later
                .ForMember(d => d.WebDestination, opt => opt.MapFrom(s => s.GetWebDestination()));   // Exposing just the first one publish destination specified
            // Only App gets special handling in this direction. Destinations and WebDestination
            // are not rebuilt here, so the bare model's destinations do not reach the entity
            // through this map.
            c.CreateMap<BarePublishReportTask, Repo.Model.PublishReportTask>()
                .ForMember(d => d.App, opt => opt.MapFrom(r => ResolveApp(r.App)));
            // Reading a full task splits the single Destinations list into typed view properties
            // through the task's Get methods. SMTP and web each expose one destination, while
            // folder and hub destinations stay as lists.
            c.CreateMap<Repo.Model.PublishReportTask, WebEngine.Model.PublishReportTask>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.Destinations, opt => opt.Ignore()) //Ignoring destinations as we are going to map them manually later
                .ForMember(d => d.SmtpDestination, opt => opt.MapFrom(s => s.GetSmtpDestination()))   // Exposing just the first one publish destination specified
                .ForMember(d => d.WebDestination, opt => opt.MapFrom(s => s.GetWebDestination()))   // Exposing just the first one publish destination specified
                .ForMember(d => d.FolderDestinations, opt => opt.MapFrom(s => s.GetFolderDestinations()))
                .ForMember(d => d.HubDestinations, opt => opt.MapFrom(s => s.GetHubDestinations()))
                .ForMember(d => d.Filters, opt => opt.Ignore());    // Ignoring filters as we will manually map them later
            // In the write direction Destinations is not ignored. The BeforeMap therefore appends
            // the typed destinations to the source's own Destinations list, in the order web,
            // SMTP, folders, hubs, and ordinary member mapping then carries that list across
            // through the base Destination map with its subtype includes. The hook changes the
            // source object, and it assumes src.Destinations is not null.
            c.CreateMap<WebEngine.Model.PublishReportTask, Repo.Model.PublishReportTask>()
                .BeforeMap((src, dst) =>
                {
                    // A destination that is null on the view is skipped, so an empty view task
                    // contributes no destinations.
                    if (src.WebDestination != null)
                        src.Destinations.Add(src.WebDestination);
                    if (src.SmtpDestination != null)
                        src.Destinations.Add(src.SmtpDestination);
                    // Folder and hub destinations are whole lists and are added with AddRange,
                    // unlike the single web and SMTP destinations.
                    if (src.FolderDestinations != null)
                        src.Destinations.AddRange(src.FolderDestinations);
                    if (src.HubDestinations != null)
                        src.Destinations.AddRange(src.HubDestinations);
                })
                
                .ForMember(d => d.App, opt => opt.MapFrom(r => ResolveApp(r.App)))   // Using a custom resolver instead of AutoMapper one as we don't want to create a new app
                .ForMember(r => r.Filters, opt => opt.Ignore())     // Manually mapping filters
                .AfterMap((src, dest) => src.Filters.ForEach(f =>
                {
                    // Runs after member mapping and edits the fields of the source's filters in
                    // place, while dest.Filters stays ignored. Each field's Value is normalised by
                    // one of the two branches below.
                    foreach (var field in f.Fields)
                    {
                        // The null-conditional treats a missing AssociatedPublicFilter and a
                        // filter with a null Id the same way.
                        if (field.AssociatedPublicFilter?.Id == null)
                        {
                            int id;
                            // With no public filter, a purely numeric value is cleared and any
                            // other value is kept. For example "42" becomes null, while "North"
                            // stays "North".
                            field.Value = int.TryParse(field.Value, out id) ? null : field.Value;
                            continue;
                        }

                        // The linked public filter is mapped to a repository Filter, and that
                        // filter's Id, written as a string, replaces the field's Value.
                        var pubFilter = _mapper.Map<Filter>(field.AssociatedPublicFilter);
                        field.Value = pubFilter.Id.ToString();
                    }
                }));

            // Subscriptions
            c.CreateMap<Repo.Model.Subscription, WebEngine.Model.Subscription>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.Id, opt => opt.MapFrom(r => r.Id == Guid.Empty ? null : r.Id.ToString("N")));     // Mapping null instead of the Empty guid for legacy reasons
            // Only the read direction has the custom Id rule. This map relies on AutoMapper's
            // default member matching.
            c.CreateMap<WebEngine.Model.Subscription, Repo.Model.Subscription>();
            
            // ReverseMap registers both directions with plain member matching.
            c.CreateMap<Repo.Model.Task, WebEngine.Model.Task>().ReverseMap();
            c.CreateMap<Repo.Model.AppTask, WebEngine.Model.AppTask>().ReverseMap();

            // Conditions are mapped both as the bare summary and as the full model, and each map
            // is reversible.
            c.CreateMap<Repo.Model.Condition, BareCondition>()
               .IncludePagedResultMapping(c)
               .ReverseMap();
            c.CreateMap<Repo.Model.Condition, WebEngine.Model.Condition>()
               .IncludePagedResultMapping(c)
               .ReverseMap();
            // Condition rules follow the same pattern as conditions: a bare and a full map, both
            // reversible.
            c.CreateMap<Repo.Model.ConditionRule, BareConditionRule>()
               .IncludePagedResultMapping(c)
               .ReverseMap();
            c.CreateMap<Repo.Model.ConditionRule, WebEngine.Model.ConditionRule>()
               .IncludePagedResultMapping(c)
               .ReverseMap();
            // Each concrete rule item has its own reversible map to the single web rule item type.
            // The base map below includes them, so an item held as the base type is dispatched to
            // the right map.
            c.CreateMap<ChartRuleItem, WebEngine.Model.ConditionRuleItem>().ReverseMap();
            c.CreateMap<ExpressionRuleItem, WebEngine.Model.ConditionRuleItem>().ReverseMap();
            // Rule items are held as the base type; each is mapped by its runtime type.
            c.CreateMap<Repo.Model.ConditionRuleItem, WebEngine.Model.ConditionRuleItem>()
                .Include<ChartRuleItem, WebEngine.Model.ConditionRuleItem>()
                .Include<ExpressionRuleItem, WebEngine.Model.ConditionRuleItem>();
            
            // The read direction also applies the paged-result mapping, which the write direction
            // does not.
            c.CreateMap<Repo.Model.TaskToConditionEvaluation, WebEngine.Model.TaskToConditionEvaluation>().IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.TaskToConditionEvaluation, Repo.Model.TaskToConditionEvaluation>();
            // Report evaluations use one plain reversible map.
            c.CreateMap<Repo.Model.TaskReportToConditionEvaluation, WebEngine.Model.TaskReportToConditionEvaluation>().ReverseMap();

            // The web model carries one flat rule item, so the concrete repository type is picked
            // from RuleItemType. The text is lower-cased with the invariant culture, so "Chart"
            // and "CHART" both match. A null RuleItemType throws when ToLowerInvariant is called
            // on it.
            c.CreateMap<WebEngine.Model.ConditionRuleItem, Repo.Model.ConditionRuleItem>()
                .ConstructUsing((ctx, resolutionContext) =>
                {
                    switch (ctx.RuleItemType.ToLowerInvariant())
                    {
                        case "chart":
                            // The chart entity is mapped through _mapper. HasValues is parsed by
                            // enum name, and Enum.Parse throws if that name does not match a
                            // ChartRuleItemHasValuesOptions member.
                            return new ChartRuleItem
                            {
                                Chart = _mapper.Map<WebEngine.Model.IxroRaEntity, Repo.Model.IxroRaEntity>(ctx.Chart),
                                HasValues = (ChartRuleItemHasValuesOptions)Enum.Parse(typeof(ChartRuleItemHasValuesOptions), ctx.HasValues)
                            };
                        case "expression":
                            // Operands are built as IxroRaVariable objects that carry only the Id,
                            // so they refer to existing variables by Id rather than copying them.
                            // A missing operand stays null. An Operator name that Enum.Parse
                            // cannot match throws.
                            return new ExpressionRuleItem
                            {
                                LeftOperand = ctx.LeftOperand != null ? new IxroRaVariable { Id = ctx.LeftOperand.Id } : null,
                                Operator = (ConditionRulesOperator)Enum.Parse(typeof(ConditionRulesOperator), ctx.Operator),
                                RightConstant = ctx.RightConstant,
                                RightExpression = ctx.RightExpression,
                                RightVariable = ctx.RightVariable != null ? new IxroRaVariable { Id = ctx.RightVariable.Id } : null
                            };
                        // Any other rule item type yields null from the constructor.
                        default:
                            return null;
                    }
                });

            // Reports
            c.CreateMap<Repo.Model.Report, WebEngine.Model.Report>()
                .IncludePagedResultMapping(c)
                .ForMember(r => r.Filters, opt => opt.Ignore()); // Manually mapping filters
            // App is resolved from AppId. The template file is resolved from both the report type
            // and the template file id. Filters are then normalised with the same two-branch rule
            // as task filters.
            c.CreateMap<WebEngine.Model.Report, Repo.Model.Report>()
                .ForMember(r => r.App, opt => opt.MapFrom(r => ResolveApp(r.AppId)))
                .ForMember(r => r.TemplateFile, opt => opt.MapFrom(r => ResolveTemplateFile(r.ReportTypeId, r.TemplateFileId)))
                .ForMember(r => r.Filters, opt => opt.Ignore()) // Manually mapping filters
                .AfterMap((src, dest) => src.Filters.ForEach(f =>
                {
                    // Same field rule as for task filters: an unlinked numeric value is cleared,
                    // and a linked field takes its public filter's Id.
                    foreach (var field in f.Fields)
                    {
                        if (field.AssociatedPublicFilter?.Id == null)
                        {
                            // For example, "7" becomes null here, while a non-numeric label is
                            // kept as it is.
                            int id;
                            field.Value = int.TryParse(field.Value, out id) ? null : field.Value;
                            continue;
                        }

                        // The linked filter goes through _mapper, and its Id, written as a string,
                        // becomes the field value.
                        var pubFilter = _mapper.Map<Filter>(field.AssociatedPublicFilter);
                        field.Value = pubFilter.Id.ToString();
                    }
                }));
            // The bare report summary has a read map and a plain write map.
            c.CreateMap<Repo.Model.Report, BareReport>()
                .IncludePagedResultMapping(c);
            c.CreateMap<BareReport, Repo.Model.Report>();
            // Cycle fields are reversible here. The separate write map below adds a custom rule
            // for DataConnection.
            c.CreateMap<Repo.Model.ReportCycleField, WebEngine.Model.ReportCycleField>()
                .ReverseMap();
            // MapCycleFieldDataConnection receives the member options and decides how
            // DataConnection is filled.
            c.CreateMap<WebEngine.Model.ReportCycleField, Repo.Model.ReportCycleField>()
                .ForMember(d => d.DataConnection, MapCycleFieldDataConnection);

            // The available output formats are computed per report by OutputFormatsFor, which the
            // API report map also uses.
            c.CreateMap<Repo.Model.Report, ReportWithAvailableOutputFormats>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.AvailableFormats, opt => opt.MapFrom(i => OutputFormatsFor(i)));

            // Import Export
            c.CreateMap<Repo.Model.Report, Repo.Model.ImportExport.ReportImport>()
                .ForMember(d => d.Filters, opt => opt.Ignore())                           // Manually mapping filters
                .ForMember(d => d.ObjectFilters, opt => opt.Ignore())                     // Manually mapping filters
                .ForMember(d => d.Id, opt => opt.MapFrom(r => Guid.NewGuid())); // Mapping a new id to the report imported
            // The data connections, filters, fields and values of an export are copied member by
            // member into their import counterparts.
            c.CreateMap<Repo.Model.DataConnection, Repo.Model.ImportExport.ReportImportDataConnection>();
            c.CreateMap<Filter, ReportImportFilter>();
            c.CreateMap<Repo.Model.FilterField, ReportImportFilterField>();
            c.CreateMap<Repo.Model.FilterFieldValue, ReportImportFilterFieldValue>();
            // Each concrete variable type gets its own map to the one import variable type, as
            // well as the base type map.
            c.CreateMap<Repo.Model.Variable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<StringVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<JaldarexVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<DateVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<TimeVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<IxroRaVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<FieldVariable, Repo.Model.ImportExport.ReportImportVariable>()
                .IncludePagedResultMapping(c);
            // Ordered variables, variable sequences, IxroRa entities and cycle fields have one-way
            // maps into the import models.
            c.CreateMap<Repo.Model.VariableSequence, Repo.Model.ImportExport.ReportImportVariableSequence>();
            c.CreateMap<Repo.Model.OrderedVariable, Repo.Model.ImportExport.ReportImportOrderedVariable>();
            c.CreateMap<Repo.Model.IxroRaEntity, Repo.Model.ImportExport.ReportImportIxroRaEntity>();
            c.CreateMap<Repo.Model.ReportCycleField, Repo.Model.ImportExport.ReportImportCycleField>();

            // Import filters have two reversible view maps, a bare one and a full one.
            c.CreateMap<ReportImportFilter, BareImportFilter>().ReverseMap();
            c.CreateMap<ReportImportFilter, ImportFilter>().ReverseMap();
            // Filters with matching information are only mapped toward the view.
            c.CreateMap<Repo.Model.ImportExport.FilterWithMatching, WebEngine.Model.FilterWithMatching>();
            // The import filter fields and values round-trip between the import models and the web
            // models.
            c.CreateMap<ReportImportFilterField, ImportFilterField>().ReverseMap();
            c.CreateMap<ReportImportFilterFieldValue, WebEngine.Model.FilterFieldValue>().ReverseMap();
            // The remaining import models each have a reversible map to a web counterpart with the
            // same shape.
            c.CreateMap<Repo.Model.ImportExport.ReportImport, WebEngine.Model.ReportImport>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportDataConnection, WebEngine.Model.ReportImportDataConnection>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportVariable, WebEngine.Model.ReportImportVariable>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportOrderedVariable, WebEngine.Model.ReportImportOrderedVariable>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportVariableSequence, WebEngine.Model.ReportImportVariableSequence>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportIxroRaEntity, WebEngine.Model.ReportImportIxroRaEntity>().ReverseMap();
            c.CreateMap<Repo.Model.ImportExport.ReportImportCycleField, WebEngine.Model.ReportImportCycleField>().ReverseMap();

            // Users
            c.CreateMap<Role, UserRole>()
                .ReverseMap();
            // IsAdmin is computed from the user's roles by IsAdminFromRoles, not copied. Filters
            // are left for separate mapping.
            c.CreateMap<Repo.Model.User, WebEngine.Model.User>()
                .IncludePagedResultMapping(c)
                .ForMember(u => u.IsAdmin, dr => dr.MapFrom(s => s.IsAdminFromRoles()))
                .ForMember(u => u.Filters, opt => opt.Ignore()); // Manually mapping filters
            // Writing a user normalises filter fields with the same rule as reports and tasks, and
            // also logs each unlinked field.
            c.CreateMap<WebEngine.Model.User, Repo.Model.User>()
                .ForMember(r => r.Filters, opt => opt.Ignore())     // Manually mapping filters
                .AfterMap((src, dest) => src.Filters.ForEach(f =>
                {
                    foreach (var field in f.Fields)
                    {
                        // The missing-link branch is taken for both a null public filter and a
                        // null Id.
                        if (field.AssociatedPublicFilter?.Id == null)
                        {
                            int id;
                            // A numeric value without a public filter is cleared. For example "15"
                            // becomes null, and the warning below then logs an empty value.
                            field.Value = int.TryParse(field.Value, out id) ? null : field.Value;
                            // The warning names the user's Id and the value left on the field,
                            // once for each unlinked field.
                            Log.Warn($"The Id of a public filter for user {src.Id} is null. field value updated to {field.Value}.");
                            continue;
                        }

                        // A linked field's value becomes the Id of the public filter mapped
                        // through _mapper.
                        var pubFilter = _mapper.Map<Filter>(field.AssociatedPublicFilter);
                        field.Value = pubFilter.Id.ToString();
                    }
                }));                                    //Mapping filters;
            // Bare users map one way for reading and have a plain reverse map for writing.
            c.CreateMap<Repo.Model.User, BareUser>()
                .IncludePagedResultMapping(c);
            c.CreateMap<BareUser, Repo.Model.User>();
            // The login model takes its roles from GetRoles() and its Username from the entity's
            // Name.
            c.CreateMap<Repo.Model.User, LoginUser>()
                .ForMember(u => u.Roles, opt => opt.MapFrom(s => s.GetRoles()))
                .ForMember(u => u.Username, dr => dr.MapFrom(res => res.Name));
            // User groups and recipients each have a bare or full read map with paging, plus a
            // plain write map.
            c.CreateMap<Repo.Model.UserGroup, BareUserGroup>()
                .IncludePagedResultMapping(c);
            c.CreateMap<BareUserGroup, Repo.Model.UserGroup>();
            c.CreateMap<Repo.Model.UserGroup, WebEngine.Model.UserGroup>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.UserGroup, Repo.Model.UserGroup>();
            c.CreateMap<Repo.Model.Recipient, WebEngine.Model.Recipient>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.Recipient, Repo.Model.Recipient>();

            // Security
            c.CreateMap<Repo.Model.File, WebEngine.Model.File>();
            // Files map plainly both ways, and uploads use one reversible map.
            c.CreateMap<WebEngine.Model.File, Repo.Model.File>();
            c.CreateMap<Repo.Model.File, FileUpload>()
                .ReverseMap();
            // Roles are exposed as bare and security views. Only the security view maps back to
            // Role.
            c.CreateMap<Role, BareRole>()
                .IncludePagedResultMapping(c);
            c.CreateMap<Role, SecurityRole>()
                .IncludePagedResultMapping(c);
            c.CreateMap<SecurityRole, Role>();
            // Actions map to their view with paging, and plainly back.
            c.CreateMap<Action, WebEngine.Model.Action>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.Action, Action>();

            // Engine
            c.CreateMap<Repo.Model.PublishedReport, WebEngine.Model.PublishedReport>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.OutputFormat, s => s.MapFrom(i => i.OutputFormat.ToString()))
                .ForMember(d => d.AdvancedSettings, s => s.MapFrom(i => RepoAdvancedSettingsUtils.GetAdvanceSettingsDictionary(i.AdvancedSettings)));
            // Writing a published report turns the settings dictionary back into JSON, the reverse
            // of the read map.
            c.CreateMap<WebEngine.Model.PublishedReport, Repo.Model.PublishedReport>()
                .ForMember(d => d.AdvancedSettings, s => s.MapFrom(i => RepoAdvancedSettingsUtils.GetJsonForAdvancedSettings(i.AdvancedSettings)));
            // The output format is exposed as text through ToString. Advanced settings are stored
            // as JSON and exposed as a dictionary.
            c.CreateMap<Repo.Model.PublishReportTaskReport, WebEngine.Model.PublishReportTaskReport>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.OutputFormatId, s => s.MapFrom(i => i.OutputFormat.ToString()))
                .ForMember(d => d.AdvancedSettings, s => s.MapFrom(i => RepoAdvancedSettingsUtils.GetAdvanceSettingsDictionary(i.AdvancedSettings)));
            // The report and the output format are resolved from the view's references, and the
            // settings dictionary is turned back into JSON.
            c.CreateMap<WebEngine.Model.PublishReportTaskReport, Repo.Model.PublishReportTaskReport>()
                .ForMember(d => d.Report, s => s.MapFrom(i => ResolveReport(i.Report)))
                .ForMember(d => d.OutputFormat, s => s.MapFrom(i => ResolveOutputFormat(i.OutputFormatId)))
                .ForMember(d => d.AdvancedSettings, s => s.MapFrom(i => RepoAdvancedSettingsUtils.GetJsonForAdvancedSettings(i.AdvancedSettings)));
            // Writing a task recipient resolves Recipient through ResolveRecipient instead of
            // mapping a new one.
            c.CreateMap<Repo.Model.PublishReportTaskRecipient, WebEngine.Model.PublishReportTaskRecipient>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.PublishReportTaskRecipient, Repo.Model.PublishReportTaskRecipient>()
                .ForMember(d => d.Recipient, s => s.MapFrom(i => ResolveRecipient(i.Recipient)));
            // A task execution can be shown as a bare task through member matching alone.
            c.CreateMap<PublishReportTaskExecution, BarePublishReportTask>()
                .IncludePagedResultMapping(c);

            // Task Email
            c.CreateMap<Repo.Model.PublishReportTask, TaskEmailMessage>()
                .ForMember(d => d.Destinations, opt => opt.Ignore());
            
            // Only the SMTP destination is appended to the source's own Destinations list before
            // mapping, which then copies that list. The list is assumed to be non-null.
            c.CreateMap<TaskEmailMessage, Repo.Model.PublishReportTask>()
                .BeforeMap((src, dst) =>
                {
                    if (src.SmtpDestination != null)
                        src.Destinations.Add(src.SmtpDestination);
                });

            // Triggers
            c.CreateMap<Repo.Model.TimeBasedTrigger, WebEngine.Model.TimeBasedTrigger>()
                .IncludePagedResultMapping(c);
            // Time-based triggers are read with paging and written with plain member matching.
            c.CreateMap<WebEngine.Model.TimeBasedTrigger, Repo.Model.TimeBasedTrigger>();
            // Trigger end, schedule and daily frequency are plain reversible maps.
            c.CreateMap<Repo.Model.TriggerEnd, WebEngine.Model.TriggerEnd>()
                .ReverseMap();
            c.CreateMap<Repo.Model.TriggerSchedule, WebEngine.Model.TriggerSchedule>()
                .ReverseMap();
            c.CreateMap<Repo.Model.TriggerDailyFrequency, WebEngine.Model.TriggerDailyFrequency>()
                .ReverseMap();

            // Apps
            c.CreateMap<Repo.Model.App, BareApp>()
                .IncludePagedResultMapping(c);
            // Bare apps write back by member matching.
            c.CreateMap<BareApp, Repo.Model.App>();
            c.CreateMap<Repo.Model.App, WebEngine.Model.App>()
                .IncludePagedResultMapping(c);
            // Writing an app resolves SmtpConfiguration from SmtpConfigurationId rather than
            // mapping a nested object.
            c.CreateMap<WebEngine.Model.App, Repo.Model.App>()
                .ForMember(a => a.SmtpConfiguration, opt => opt.MapFrom(s => ResolveSmtpConfiguration(s.SmtpConfigurationId)));
            // Format "N" writes the Guid as 32 hex digits without hyphens or braces.
            c.CreateMap<Repo.Model.App, AppForNpClient>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.Id, s => s.MapFrom(r => r.Id.ToString("N")));
            // Apps with their connections map both ways, and reading applies paging.
            c.CreateMap<Repo.Model.App, AppWithConnections>()
                .IncludePagedResultMapping(c);
            c.CreateMap<AppWithConnections, Repo.Model.App>();
            // Filters, filter fields and filter values each have a paged read map and a write map.
            c.CreateMap<Filter, BareFilter>()
                .IncludePagedResultMapping(c);
            c.CreateMap<BareFilter, Filter>();
            c.CreateMap<Repo.Model.FilterField, WebEngine.Model.FilterField>()
                .IncludePagedResultMapping(c);
            // Writing a filter field resolves its Filter from FilterId.
            c.CreateMap<WebEngine.Model.FilterField, Repo.Model.FilterField>()
                .ForMember(d => d.Filter, opt => opt.MapFrom(s => ResolveFilter(s.FilterId)));
            c.CreateMap<Repo.Model.FilterFieldValue, WebEngine.Model.FilterFieldValue>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.FilterFieldValue, Repo.Model.FilterFieldValue>();

            // Connections
            c.CreateMap<Repo.Model.IxroRaLocalConnection, WebEngine.Model.IxroRaLocalConnection>()
                .ReverseMap();
            // The server, cluster and SelneTro connection views each round-trip with their entity,
            // like the local view.
            c.CreateMap<Repo.Model.IxroRaServerConnection, WebEngine.Model.IxroRaServerConnection>()
                .ReverseMap();
            c.CreateMap<Repo.Model.IxroRaClusterConnection, WebEngine.Model.IxroRaClusterConnection>()
                .ReverseMap();
            c.CreateMap<Repo.Model.SelneTroConnection, WebEngine.Model.SelneTroConnection>()
                .ReverseMap();

            // A local view built from a connection string gets HasAuthentication computed and
            // never receives the password.
            c.CreateMap<IxroRaConnectionString, WebEngine.Model.IxroRaLocalConnection>()
                .ForMember(d => d.HasAuthentication, s => s.MapFrom(i => i.HasAuthentication()))
                .ForMember(d => d.Password, opt => opt.Ignore());

            c.CreateMap<IxroRaConnectionString, WebEngine.Model.IxroRaServerConnection>()
                .ForMember(d => d.HasAuthentication, s => s.MapFrom(i => i.HasAuthentication()))
                .ForMember(d => d.DocumentPath, s => s.MapFrom(i => i.DocumentPath.Replace("qvp://", "")))
                .ForMember(d => d.Password, opt => opt.Ignore());

            // The cluster view takes its QMS URL, cluster id and document path from the connection
            // string's getter methods.
            c.CreateMap<IxroRaConnectionString, WebEngine.Model.IxroRaClusterConnection>()
                .ForMember(d => d.QmsUrl, s => s.MapFrom(i => i.GetQmsUrl()))
                .ForMember(d => d.ClusterId, s => s.MapFrom(i => i.GetClusterId()))
                .ForMember(d => d.DocumentPath, s => s.MapFrom(i => i.GetDocumentPath()))
                .ForMember(d => d.HasAuthentication, s => s.MapFrom(i => i.HasAuthentication()));

            // SelneTro connection strings map by member matching alone.
            c.CreateMap<SelneTroConnectionString, WebEngine.Model.SelneTroConnection>();

            // The navigator, the connection type and the connection views come from
            // _connectionUtils. Each IxroRa view is requested with its own connection type, so
            // local, server and cluster are filled independently.
            c.CreateMap<Repo.Model.DataConnection, WebEngine.Model.DataConnection>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.Navigator, s => s.MapFrom(i => _connectionUtils.GetNavigator(i)))
                .ForMember(d => d.Type, s => s.MapFrom(i => _connectionUtils.GetConnectionType(i)))
                .ForMember(d => d.IxroRaLocalConnection, s => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Local)))
                .ForMember(d => d.IxroRaServerConnection, s => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Server)))
                .ForMember(d => d.IxroRaClusterConnection, s => s.MapFrom(i => _connectionUtils.GetIxroRaConnectionString(i, IxroRaConnectionType.Cluster)))
                .ForMember(d => d.SelneTroConnection, s => s.MapFrom(i => _connectionUtils.GetSelneTroConnectionString(i)))
                .AfterMap((repo, web) =>
                {
                    // ApplyUserSessionAccess is copied from the entity onto each connection view
                    // present, for the SelneTro, server and cluster views only. The local view
                    // does not get it.
                    if (web.SelneTroConnection != null)
                        web.SelneTroConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;
                    if (web.IxroRaServerConnection != null)
                        web.IxroRaServerConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;
                    if (web.IxroRaClusterConnection != null)
                        web.IxroRaClusterConnection.ApplyUserSessionAccess = repo.ApplyUserSessionAccess;
                });
            // In the write direction the flag is computed by GetApplyUserSessionAccess from the
            // whole view.
            c.CreateMap<WebEngine.Model.DataConnection, Repo.Model.DataConnection>()
                .ForMember(d => d.ApplyUserSessionAccess, s => s.MapFrom(i => GetApplyUserSessionAccess(i)));
                
                
            // Connection fields and field values are read with paging and written plainly.
            // Verification results are only mapped toward the view.
            c.CreateMap<Repo.Model.DataConnectionField, WebEngine.Model.DataConnectionField>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.DataConnectionField, Repo.Model.DataConnectionField>();
            c.CreateMap<Repo.Model.DataConnectionFieldValue, WebEngine.Model.DataConnectionFieldValue>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.DataConnectionFieldValue, Repo.Model.DataConnectionFieldValue>();
            c.CreateMap<Repo.Model.DataConnectionVerification, WebEngine.Model.DataConnectionVerification>();

            c.CreateMap<Repo.Model.SmtpConfiguration, WebEngine.Model.SmtpConfiguration>()
                .IncludePagedResultMapping(c);
            // The AfterMap runs after member mapping, so the password that SetPassword sets with
            // _stringCipher is the one left on the entity.
            c.CreateMap<WebEngine.Model.SmtpConfiguration, Repo.Model.SmtpConfiguration>()
                .AfterMap((s, d) => d.SetPassword(s.Password, _stringCipher));

            // Email addresses round-trip, and engines are read with paging and written plainly.
            c.CreateMap<Repo.Model.EmailAddress, WebEngine.Model.EmailAddress>()
                .ReverseMap();

            c.CreateMap<Repo.Model.Engine, EngineView>()
                .IncludePagedResultMapping(c);
            c.CreateMap<EngineView, Repo.Model.Engine>();
            
            // SMTP and web destinations each have a paged read map and a plain write map.
            c.CreateMap<Repo.Model.SmtpDestination, WebEngine.Model.SmtpDestination>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.SmtpDestination, Repo.Model.SmtpDestination>();
            
            c.CreateMap<Repo.Model.WebDestination, WebEngine.Model.WebDestination>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.WebDestination, Repo.Model.WebDestination>();

            // Folders are read plainly. Writing one resolves its App from AppId in both the bare
            // and full forms.
            c.CreateMap<Repo.Model.AppFolder, BareFolder>()
                .IncludePagedResultMapping(c);
            c.CreateMap<BareFolder, Repo.Model.AppFolder>()
                .ForMember(d => d.App, opt => opt.MapFrom(r => ResolveApp(r.AppId)));
            c.CreateMap<Repo.Model.AppFolder, WebEngine.Model.AppFolder>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.AppFolder, Repo.Model.AppFolder>()
                .ForMember(d => d.App, opt => opt.MapFrom(r => ResolveApp(r.AppId)));
            // Folder and hub destinations, and hubs, map both ways by member matching.
            c.CreateMap<Repo.Model.FolderDestination, WebEngine.Model.FolderDestination>();
            c.CreateMap<WebEngine.Model.FolderDestination, Repo.Model.FolderDestination>();
            
            c.CreateMap<Repo.Model.Hub, WebEngine.Model.Hub>().ReverseMap();
            c.CreateMap<Repo.Model.HubDestination, WebEngine.Model.HubDestination>().ReverseMap();

            // A destination held as the base type is mapped by its runtime subtype through these
            // four includes. The task write map depends on this when copying Destinations.
            c.CreateMap<WebEngine.Model.Destination, Repo.Model.Destination>()
                .Include<WebEngine.Model.FolderDestination, Repo.Model.FolderDestination>()
                .Include<WebEngine.Model.HubDestination, Repo.Model.HubDestination>()
                .Include<WebEngine.Model.WebDestination, Repo.Model.WebDestination>()
                .Include<WebEngine.Model.SmtpDestination, Repo.Model.SmtpDestination>();


            // Auto/Bulk Import
            c.CreateMap<Repo.Model.ImportFiltersAndRecipientsTask, WebEngine.Model.ImportFiltersAndRecipientsTask>()
                .IncludePagedResultMapping(c);
            // Bulk filter and recipient import tasks write back plainly.
            c.CreateMap<WebEngine.Model.ImportFiltersAndRecipientsTask, Repo.Model.ImportFiltersAndRecipientsTask>();
            c.CreateMap<Repo.Model.ImportReportTask, WebEngine.Model.ImportReportTask>()
                .IncludePagedResultMapping(c);
            // Importing a report resolves the App, and NpProjectPath is taken from the view's App
            // instead of a member of the same name.
            c.CreateMap<WebEngine.Model.ImportReportTask, Repo.Model.ImportReportTask>()
                .ForMember(d => d.App, opt => opt.MapFrom(r => ResolveApp(r.App)))
                .ForMember(d => d.NpProjectPath, opt => opt.MapFrom(r => r.App.NpProjectPath));
            
            // Reports
            c.CreateMap<WebEngine.Model.QueryFilter, Repo.Model.QueryFilter>()
                .BeforeMap((src, dst) =>
                {
                    // Only DateTime filters get the extra parsing. Other types map without it.
                    if (src.Type != QueryFilterFieldType.DateTime)
                        return;

                    DateTime parsedDate;
                    // The value must be exactly eight digits in the form year, month, day with the
                    // invariant culture. Separators or extra characters make parsing fail, and
                    // DateTimeValue is then left as it was.
                    if (DateTime.TryParseExact(src.Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                    {
                        // The parsed date has no time part, so the local date-time is midnight of
                        // that day. It is set on the source before member mapping copies it.
                        src.DateTimeValue = LocalDateTime.FromDateTime(parsedDate);
                    }
                });

            // Published Report
            c.CreateMap<Repo.Model.PublishedReportInfo, WebEngine.Model.PublishedReportInfo>();
            
            // Task Executions
            c.CreateMap<Repo.Model.TaskExecution, BareTaskExecution>()
                .IncludePagedResultMapping(c);
            // Execution logs are passed through SortedLogs before being mapped, so the view
            // receives them in that order.
            c.CreateMap<Repo.Model.TaskExecution, WebEngine.Model.TaskExecution>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.TaskExecutionLogs, s => s.MapFrom(i => SortedLogs(i)));
            // Logs and statistics are read with paging only. Neither has a write map here.
            c.CreateMap<Repo.Model.TaskExecutionLog, WebEngine.Model.TaskExecutionLog>()
                .IncludePagedResultMapping(c);
            c.CreateMap<Repo.Model.TaskExecutionStats, WebEngine.Model.TaskExecutionStats>()
                .IncludePagedResultMapping(c);
            
            // Variables
            c.CreateMap<Repo.Model.Variable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            // Each concrete variable type has its own map to the single web variable type.
            c.CreateMap<StringVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<JaldarexVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<DateVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<TimeVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<IxroRaVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            c.CreateMap<FieldVariable, WebEngine.Model.Variable>()
                .IncludePagedResultMapping(c);
            // The concrete entity type is picked from VariableType, lower-cased with the invariant
            // culture. A null or unknown type yields null from the constructor. Member mapping
            // then fills the remaining members of the object built here.
            c.CreateMap<WebEngine.Model.Variable, Repo.Model.Variable>()
                .ConstructUsing((ctx, resolutionContext) =>
                {
                    if (ctx.VariableType == null)
                        return null;

                    switch (ctx.VariableType.ToLowerInvariant())
                    {
                        case "string":
                            return new StringVariable { Value = ctx.Value };
                        case "jaldarex":
                            // A jaldarex variable is seeded with the entity and property names it
                            // points to.
                            return new JaldarexVariable { EntityName = ctx.EntityName, PropertyName = ctx.PropertyName };
                        case "ixrora":
                            // An IxroRa variable starts empty, with its members left to the normal
                            // member mapping.
                            return new IxroRaVariable();
                        case "field":
                            // The field variable gets a stub DataConnection that holds only the Id
                            // taken from DataConnectionId.Value.
                            return new FieldVariable { DataConnection = new Repo.Model.DataConnection { Id = ctx.DataConnectionId.Value } };
                        case "date":
                            // Date and time variables carry only their format string at
                            // construction.
                            return new DateVariable { Format = ctx.Format };
                        case "time":
                            return new TimeVariable { Format = ctx.Format };
                        default:
                            return null;
                    }
                });
            // Ordered variables and sequences map plainly in both directions.
            c.CreateMap<Repo.Model.OrderedVariable, WebEngine.Model.OrderedVariable>();
            c.CreateMap<WebEngine.Model.OrderedVariable, Repo.Model.OrderedVariable>();
            c.CreateMap<Repo.Model.VariableSequence, WebEngine.Model.VariableSequence>();
            c.CreateMap<WebEngine.Model.VariableSequence, Repo.Model.VariableSequence>();

            // Settings
            c.CreateMap<Repo.Model.Setting, WebEngine.Model.Setting>().ReverseMap();

            // SAML configuration also maps one way to the login setting view.
            c.CreateMap<Repo.Model.SamlConfiguration, WebEngine.Model.SamlLoginSetting>();
            c.CreateMap<Repo.Model.JwtConfiguration, WebEngine.Model.JwtConfiguration>().ReverseMap();

            // The full SAML view is read with paging. Writing it fills IdentityProviderMetadata
            // through MapSamlConfiguration.
            c.CreateMap<Repo.Model.SamlConfiguration, WebEngine.Model.SamlConfiguration>()
                .IncludePagedResultMapping(c);
            c.CreateMap<WebEngine.Model.SamlConfiguration, Repo.Model.SamlConfiguration>()
                .ForMember(r => r.IdentityProviderMetadata, opt => MapSamlConfiguration(opt));

            // Authentication Settings
            c.CreateMap<Repo.Model.AuthenticationSettings, WebEngine.Model.AuthenticationSettings>().ReverseMap();

            // Setup App Import
            c.CreateMap<Repo.Service.AppImportResult, WebEngine.Model.AppImportResult>().ReverseMap();
            // The nested log entry and statistics types need their own reversible maps for import
            // results to map fully.
            c.CreateMap<Repo.Service.AppImportResult.LogEntry, WebEngine.Model.AppImportResult.LogEntry>().ReverseMap();
            c.CreateMap<Repo.Service.AppImportResult.Statistics, WebEngine.Model.AppImportResult.Statistics>().ReverseMap();

            // IxroRa entities are reversible and read with paging.
            c.CreateMap<Repo.Model.IxroRaEntity, WebEngine.Model.IxroRaEntity>()
                .IncludePagedResultMapping(c)
                .ReverseMap();

            // License information is read directly from the service object by member matching.
            c.CreateMap<LicenseService, Model.License>();

            // Activation Emails
            c.CreateMap<Repo.Model.PasswordResetRequest, WebEngine.Model.PasswordResetRequest>().ReverseMap();

            // Template Files
            c.CreateMap<Repo.Model.TemplateFile, WebEngine.Model.TemplateFile>()
                .IncludePagedResultMapping(c)
                .ForMember(d => d.SupportedExtensions, s => s.MapFrom(i => SupportedTemplateExtensionsFor(i)));
            // Writing a template file ignores File, so mapping never sets the stored file content.
            c.CreateMap<WebEngine.Model.TemplateFile, Repo.Model.TemplateFile>()
                .ForMember(d => d.File, opt => opt.Ignore());

            // OnDemand Origin
            c.CreateMap<Repo.Model.OnDemandOrigin, WebEngine.Model.OnDemandOrigin>()
                .IncludePagedResultMapping(c);
            // On-demand origins write back plainly.
            c.CreateMap<WebEngine.Model.OnDemandOrigin, Repo.Model.OnDemandOrigin>();

            // API
            #region API
            c.CreateMap<Repo.Model.App, ApiApp>()
                .IncludeListResultMapping(c);
            // API apps map back to entities plainly.
            c.CreateMap<ApiApp, Repo.Model.App>();

            // AppId is flattened from App.Id. Fields is ignored, so API filters leave this map
            // without fields.
            c.CreateMap<Filter, ApiFilter>()
                .IncludeListResultMapping(c)
                .ForMember(d => d.AppId, s => s.MapFrom(i => i.App.Id))
                .ForMember(d => d.Fields, s => s.Ignore());

            // ConnectionId is flattened from DataConnection.Id. Values is ignored.
            c.CreateMap<Repo.Model.FilterField, ApiFilterField>()
                .ForMember(d => d.ConnectionId, s => s.MapFrom(i => i.DataConnection.Id))
                .ForMember(d => d.Values, s => s.Ignore());

            // The value type is computed from the whole value by MapFilterFieldValueToValueType.
            c.CreateMap<Repo.Model.FilterFieldValue, ApiFilterFieldValue>()
                .ForMember(d => d.Type, s => s.MapFrom(v => MapFilterFieldValueToValueType(v)));

            // App is configured by MapApiFilterToApp, which receives the member options.
            c.CreateMap<ApiFilter, Filter>()
                .ForMember(d => d.App, s => MapApiFilterToApp(s));
            // Filter requests use their own App rule, MapApiFilterRequestToApp.
            c.CreateMap<ApiFilterRequest, Filter>()
                .ForMember(d => d.App, s => MapApiFilterRequestToApp(s));
            // The field's DataConnection is set through MapApiFilterFieldToConnection.
            c.CreateMap<ApiFilterField, Repo.Model.FilterField>()
                .ForMember(d => d.DataConnection, s => MapApiFilterFieldToConnection(s));
            // DisplayValue is copied from Value. IsNumeric and Evaluate are ignored and keep
            // whatever the new entity starts with.
            c.CreateMap<ApiFilterFieldValue, Repo.Model.FilterFieldValue>()
                .ForMember(d => d.DisplayValue, s => s.MapFrom(i => i.Value))
                .ForMember(d => d.IsNumeric, s => s.Ignore())
                .ForMember(d => d.Evaluate, s => s.Ignore());

            // The API report exposes ReportTypeId as Type, the computed output formats, and the
            // IxroRa entity's QvId as EntityId.
            c.CreateMap<Repo.Model.Report, ApiReport>()
                .IncludeListResultMapping(c)
                .ForMember(d => d.Type, s => s.MapFrom(i => i.ReportTypeId))
                .ForMember(d => d.OutputFormats, s => s.MapFrom(i => OutputFormatsFor(i)))
                .ForMember(d => d.EntityId, s => s.MapFrom(i => i.IxroRaEntity.QvId));
            // Only Type needs renaming when an API report is written back.
            c.CreateMap<ApiReport, Repo.Model.Report>()
                .ForMember(d => d.ReportTypeId, s => s.MapFrom(i => i.Type));

            // API roles map both ways.
            c.CreateMap<Role, ApiRole>()
                .IncludeListResultMapping(c);
            c.CreateMap<ApiRole, Role>();

            // The status is translated through MapStatus. RequestType and ReportType come from the
            // request's Type and GetReportType().
            c.CreateMap<OnDemandRequest, ApiOnDemandRequestStatus>()
                .ForMember(d => d.Status, s => s.MapFrom(o => MapStatus(o.Status)))
                .ForMember(d => d.RequestType, s => s.MapFrom(i => i.Type))
                .ForMember(d => d.ReportType, s => s.MapFrom(i => i.GetReportType()));
            // Items is materialised with ToArray before mapping into the API page.
            c.CreateMap<ApiPagedResponse<OnDemandRequest>, ApiPagedResponse<ApiOnDemandRequestStatus>>()
                .ForMember(dest => dest.Items, opt => opt.MapFrom(src => src.Items.ToArray()));


            // App is resolved from the API app id. IncludeListResultMapping follows ReverseMap, so
            // it applies to the reversed task-to-API map.
            c.CreateMap<ApiTask, Repo.Model.PublishReportTask>()
                .ForMember(d => d.App, s => s.MapFrom(i => ResolveApiApp(i.AppId)))
                .ForMember(d => d.TaskType, s => s.MapFrom(i => i.Type))
                .ReverseMap()
                .IncludeListResultMapping(c);

            // The API execution exposes only the task's Id, and its Type comes from TaskType.
            c.CreateMap<Repo.Model.TaskExecution, ApiTaskExecution>()
                .ForMember(d => d.Task, s => s.MapFrom(i => i.Task.Id))
                .ForMember(d => d.Type, s => s.MapFrom(i => i.TaskType))
                .IncludeListResultMapping(c);
            // Writing back resolves the task from that Id through ResolveApiTask.
            c.CreateMap<ApiTaskExecution, Repo.Model.TaskExecution>()
                .ForMember(d => d.Task, s => s.MapFrom(i => ResolveApiTask(i.Task)))
                .ForMember(d => d.TaskType, s => s.MapFrom(i => i.Type));

            // The connection's AppId is flattened from App.Id.
            c.CreateMap<Repo.Model.DataConnection, ApiDataConnection>()
                .ForMember(d => d.AppId, s => s.MapFrom(i => i.App.Id))
                .IncludeListResultMapping(c);

            // The API user shows the entity's Name as UserName.
            c.CreateMap<Repo.Model.User, ApiUser>()
                .ForMember(d => d.UserName, s => s.MapFrom(i => i.Name))
                .IncludeListResultMapping(c);

            // The same Name and UserName pairing is used for writing requests, and it is
            // reversible.
            c.CreateMap<ApiUserRequest, Repo.Model.User>()
                .ForMember(d => d.Name, s => s.MapFrom(i => i.UserName))
                .ReverseMap();

            // User and group pages convert Items to arrays before mapping each one.
            c.CreateMap<ApiPagedResponse<Repo.Model.User>, ApiPagedResponse<ApiUser>>()
                .ForMember(dest => dest.Items, opt => opt.MapFrom(src => src.Items.ToArray()));

            c.CreateMap<ApiPagedResponse<Repo.Model.UserGroup>, ApiPagedResponse<ApiGroup>>()
                .ForMember(dest => dest.Items, opt => opt.MapFrom(src => src.Items.ToArray()));

            // API groups map both ways.
            c.CreateMap<Repo.Model.UserGroup, ApiGroup>()
               .IncludeListResultMapping(c);
            c.CreateMap<ApiGroup, Repo.Model.UserGroup>();
            #endregion API

            // AutoMapper defaults
            c.CreateMap<bool?, bool>()
                .ConvertUsing(b => b ?? false);
        }
    }
}
