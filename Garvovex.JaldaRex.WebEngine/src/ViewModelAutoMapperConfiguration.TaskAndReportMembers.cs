using AutoMapper;
using DotNetOpenAuth.Messaging;
using NHibernate.Util;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.WebEngine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.WebEngine.Utils;
using NodaTime;
using FilterFieldValue = Garvovex.Printing.Filters.FilterFieldValue;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        /// <summary>
        /// Turns an execution's stored logs into API logs, converting each DateTime to a NodaTime
        /// LocalDateTime. List.Sort() uses the API log type's own comparison, so that type must be
        /// comparable, or Sort throws InvalidOperationException.
        /// </summary>
        private List<Model.TaskExecutionLog> SortedLogs(Repo.Model.TaskExecution i)
        {
            var apiLogs = i.TaskExecutionLogs.Select(l => new Model.TaskExecutionLog()
            {
                Description = l.Description,
                Level = l.Level.ToString(),
                Created = _mapper.Map<DateTime, LocalDateTime>(l.Created)
            }).ToList();
            apiLogs.Sort();
            return apiLogs;
        }

        /// <summary>
        /// Builds only an id reference to the app, without loading it. Guid.Parse throws on a null
        /// or malformed id.
        /// </summary>
        private Repo.Model.App ResolveApiApp(string appId)
        {
            return new Repo.Model.App {Id = Guid.Parse(appId)};
        }

        /// <summary>
        /// Builds a placeholder Task that carries only the id, so a mapped record can reference the
        /// task without a lookup.
        /// </summary>
        private Repo.Model.Task ResolveApiTask(Guid taskId)
        {
            Repo.Model.Task task = new Repo.Model.Task("query")
            {
                Id = taskId
            };
            return task;
        }

        /// <summary>
        /// Reduces the detailed execution states to the few labels the API exposes. For example,
        /// Scheduled counts as "running" and Skipped counts as "failed". A state not listed falls
        /// back to its own enum name in lower case.
        /// </summary>
        private static string MapStatus(Repo.Model.TaskExecution.TaskExecutionStatus status)
        {
            switch (status)
            {
                case Repo.Model.TaskExecution.TaskExecutionStatus.Assigned:
                case Repo.Model.TaskExecution.TaskExecutionStatus.WaitingIncremental:
                    return "queued";
                case Repo.Model.TaskExecution.TaskExecutionStatus.Scheduled:
                case Repo.Model.TaskExecution.TaskExecutionStatus.Running:
                    return "running";
                case Repo.Model.TaskExecution.TaskExecutionStatus.Completed:
                    return "completed";
                case Repo.Model.TaskExecution.TaskExecutionStatus.Aborted:
                case Repo.Model.TaskExecution.TaskExecutionStatus.WaitIncrementalAborted:
                    return "aborted";
                case Repo.Model.TaskExecution.TaskExecutionStatus.Skipped:
                case Repo.Model.TaskExecution.TaskExecutionStatus.Failed:
                    return "failed";
                case Repo.Model.TaskExecution.TaskExecutionStatus.Delayed:
                case Repo.Model.TaskExecution.TaskExecutionStatus.Missed:
                case Repo.Model.TaskExecution.TaskExecutionStatus.Killed:
                    return "warning";
                default:
                    return status.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// A numeric flag takes precedence over Evaluate, so a value marked both numeric and
        /// evaluate reports "number".
        /// </summary>
        private static string MapFilterFieldValueToValueType(Repo.Model.FilterFieldValue value)
        {
            if (value.IsNumeric)
                return "number";
            return value.Evaluate ? "expression" : "text";
        }

        private static void MapPublishTaskWebDestination<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.MapFrom(s => s.GetWebDestination());
        }

        private static void IgnoreRepoTaskMember<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.Ignore();
        }
        
        private static void MapBareTaskApp<TDestination, TMember>(IMemberConfigurationExpression<Model.BarePublishReportTask, TDestination, TMember> s)
        {
            s.MapFrom(i => new Repo.Model.App()
            {
                Id = i.AppId
            });
        }

        private static void MapHubDestinations<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.MapFrom(s => s.GetHubDestinations());
        }

        private static void MapFolderDestinations<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.MapFrom(s => s.GetFolderDestinations());
        }

        private static void MapWebDestination<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.MapFrom(s => s.GetWebDestination());
        }

        private static void MapSmtpDestination<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.MapFrom(s => s.GetSmtpDestination());
        }

        private static void IgnoreRepoTaskDestinationMember<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.Ignore();
        }

#if OLDER_FILTER_MODEL
        private void MapPublishTaskFilters(Model.PublishReportTask src, Repo.Model.PublishReportTask dest)
        {
            // A filter whose FieldName matches the destination's SelfFilter custom field is merged
            // into SelfFilter instead of becoming a separate PrintingFilter. An empty or null
            // FieldName always takes the PrintingFilter path, where a null FieldName is stored as
            // "CustomField".
            src.Filters.ForEach(f =>
            {
                if (dest.SelfFilter != null && !String.IsNullOrEmpty(f.FieldName) && dest.SelfFilter.CustomFieldName.Equals(f.FieldName))
                {
                    dest.SelfFilter.AddFilter(s => new FilterFieldValue(s)
                    {
                        IsNumeric = f.Type == "number",
                        Evaluate = f.Type == "expression",
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith,
                    }, true);

                }
                else
                {
                    dest.Filters.Add(new PrintingFilter
                    {
                        Name = f.Name,
                        FieldName = f.FieldName ?? "CustomField",
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith,
                        Basic = true,
                        Values =
                            f.ValuesList.Select(s => new FilterFieldValue(s)
                            {
                                IsNumeric = f.Type == "number",
                                Evaluate = f.Type == "expression"
                            }).ToList()

                    });
                    // The new filter was appended just above, so LastOrDefault() is that filter;
                    // each value gets a back-reference to it. Inserting into Filters between the
                    // Add and this line would attach the values to the wrong filter.
                    dest.Filters.LastOrDefault().Values.Apply(v => v.Filter = dest.Filters.LastOrDefault());
                }
            });
        }
#endif

        private static void IgnoreApiTaskMember<TDestination, TMember>(IMemberConfigurationExpression<Model.PublishReportTask, TDestination, TMember> opt)
        {
            opt.Ignore();
        }

        private static void MapTaskApp<TDestination, TMember>(IMemberConfigurationExpression<Model.PublishReportTask, TDestination, TMember> s)
        {
            s.MapFrom(i => new Repo.Model.App()
            {
                Id = i.AppId
            });
        }

        /// <summary>
        /// Gathers the separate destination properties of the API task into its single Destinations
        /// list, in this order: web, SMTP, folders, hubs. Null entries are skipped. The list is
        /// appended to, not cleared, so running this twice on the same source object duplicates
        /// entries.
        /// </summary>
        private static void CollectDestinations(Model.PublishReportTask src, Repo.Model.PublishReportTask dst)
        {
            if (src.WebDestination != null)
            {
                src.Destinations.Add(src.WebDestination);
            }
            if (src.SmtpDestination != null)
            {
                src.Destinations.Add(src.SmtpDestination);
            }
            if (src.FolderDestinations != null)
            {
                src.Destinations.AddRange(src.FolderDestinations);
            }
            if (src.HubDestinations != null)
            {
                src.Destinations.AddRange(src.HubDestinations);
            }
        }

        private static void MapSubscriptionTaskId<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.Subscription, TDestination, TMember> r)
        {
            r.MapFrom(src => src.Task.Id);
        }

        /// <summary>
        /// The rule type is compared case-insensitively, so "Chart" and "chart" both match. Any
        /// type other than chart or expression maps to null. A null RuleItemType throws before any
        /// comparison.
        /// </summary>
        private Repo.Model.ConditionRuleItem ToRepoConditionRuleItem(Model.ConditionRuleItem ctx)
        {
            string type = ctx.RuleItemType.ToLowerInvariant();
            if (type.Equals("chart"))
            {
                return new Repo.Model.ChartRuleItem
                {
                    Chart = _mapper.Map<Model.IxroRaEntity, Repo.Model.IxroRaEntity>(ctx.Chart),
                    HasValues =
                        (Repo.Model.ChartRuleItemHasValuesOptions)
                            Enum.Parse(typeof(Repo.Model.ChartRuleItemHasValuesOptions), ctx.HasValues),
                };
            }
            if (type.Equals("expression"))
            {
                // The operands are id-only references. A missing operand stays null instead of
                // becoming an empty variable.
                var leftVariable = ctx.LeftOperand != null ? new Repo.Model.IxroRaVariable {Id = ctx.LeftOperand.Id} : null;
                var rightVariable = ctx.RightVariable != null ? new Repo.Model.IxroRaVariable {Id = ctx.RightVariable.Id} : null;
                return new Repo.Model.ExpressionRuleItem
                {
                    LeftOperand = leftVariable,
                    Operator = (Repo.Model.ConditionRulesOperator)
                        Enum.Parse(typeof (Repo.Model.ConditionRulesOperator), ctx.Operator),
                    RightConstant = ctx.RightConstant,
                    RightExpression = ctx.RightExpression,
                    RightVariable = rightVariable
                };
            }

            return null;
        }

#if OLDER_FILTER_MODEL
        private void MapReportFilters(Model.Report src, Repo.Model.Report dest)
        {
            // Filters on the report's own custom field are merged into SelfFilter; all others
            // become PrintingFilters owned by this report. Unlike the task mapping, a null
            // FieldName is kept as null here.
            src.Filters.ForEach(f =>
            {
                if (dest.SelfFilter != null && !String.IsNullOrEmpty(f.FieldName) && dest.SelfFilter.CustomFieldName.Equals(f.FieldName))
                {
                    dest.SelfFilter.AddFilter(s => new FilterFieldValue(s)
                    {
                        IsNumeric = f.Type == "number",
                        Evaluate = f.Type == "expression",
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith,
                    }, true);
                }
                else
                {
                    dest.Filters.Add(new PrintingFilter
                    {
                        report = dest,
                        Name = f.Name,
                        FieldName = f.FieldName,
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith,
                        Basic = true,
                        Values =
                        f.ValuesList.Select(s => new FilterFieldValue(s)
                        {
                            IsNumeric = f.Type == "number",
                            Evaluate = f.Type == "expression"
                        }).ToList()

                    });
                    // LastOrDefault() is the filter added just above; each value is pointed back
                    // at it so both sides of the relation are set before the report is saved.
                    dest.Filters.LastOrDefault().Values.Apply(v => v.Filter = dest.Filters.LastOrDefault());
                }
            });
        }
#endif

        private static void IgnoreApiReportMember<TDestination, TMember>(IMemberConfigurationExpression<Model.Report, TDestination, TMember> opt)
        {
            opt.Ignore();
        }

        private static void MapTemplateFile<TDestination, TMember>(IMemberConfigurationExpression<Model.Report, TDestination, TMember> s)
        {
            // An empty Guid means the report has no template, so the mapping yields null instead
            // of a File with an empty id.
            s.MapFrom(i => (i.TemplateFileId != System.Guid.Empty ? new Repo.Model.File() { Id = i.TemplateFileId }
                    : null)
                );
        }

        private static void MapReportApp<TDestination, TMember>(IMemberConfigurationExpression<Model.Report, TDestination, TMember> exp)
        {
            exp.MapFrom(i => new Repo.Model.App()
            {
                Id = i.AppId,
                Name = i.AppName
            });
        }

        private static void MapCycleFieldDataConnection<TDestination, TMember>(IMemberConfigurationExpression<Model.ReportCycleField, TDestination, TMember> s)
        {
            s.MapFrom(i => new Repo.Model.DataConnection()
            {
                Id = i.DataConnectionId
            });
        }

        private void MapOutputFormats<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.Report, TDestination, TMember> s)
            => s.MapFrom(i => OutputFormatsFor(i));

        /// <summary>
        /// Every mapping produces a fresh id, so the source id is never carried over.
        /// </summary>
        private static void MapNewId<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.Report, TDestination, TMember> s)
            => s.MapFrom(r => Guid.NewGuid());

        private static void IgnoreRepoReportMember<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.Report, TDestination, TMember> s)
            => s.Ignore();

        private static void MapIsAdmin<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.User, TDestination, TMember> dr)
            => dr.MapFrom(s => s.IsAdminFromRoles());

#if OLDER_FILTER_MODEL
        private void MapUserFilters(Garvovex.JaldaRex.WebEngine.Model.User src, Repo.Model.User dest)
        {
            // Filters on the user's own custom field are merged into SelfFilter; all others become
            // PrintingFilters owned by this user.
            src.Filters.ForEach(f =>
            {
                if (dest.SelfFilter != null && !String.IsNullOrEmpty(f.FieldName) && dest.SelfFilter.CustomFieldName.Equals(f.FieldName))
                {
                    dest.SelfFilter.AddFilter(s => new FilterFieldValue(s)
                    {
                        IsNumeric = f.Type == "number",
                        Evaluate = f.Type == "expression",
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith
                    }, true);
                }
                else
                {
                    dest.Filters.Add(new PrintingFilter
                    {
                        user = dest,
                        Name = f.Name,
                        FieldName = f.FieldName,
                        RangeType = f.ValueRangeOptions != null
                            ? (FilterFieldValue.RangeOption)
                                Enum.Parse(typeof(FilterFieldValue.RangeOption), f.ValueRangeOptions)
                            : FilterFieldValue.RangeOption.None,
                        RangeArgument = f.ValueRangeArgument,
                        SearchText = f.SearchText,
                        SearchTextType = f.SearchTextType != null
                            ? (FilterFieldValue.ListSearchType)
                                Enum.Parse(typeof(FilterFieldValue.ListSearchType), f.SearchTextType)
                            : FilterFieldValue.ListSearchType.StartsWith,
                        Basic = true,
                        Values = f.ValuesList.Select(s => new FilterFieldValue(s)
                        {
                            IsNumeric = f.Type == "number",
                            Evaluate = f.Type == "expression"
                        }).ToList()
                    });
                    // LastOrDefault() is the filter added just above; each value gets a
                    // back-reference to that filter, so this must directly follow the Add.
                    dest.Filters.LastOrDefault().Values.Apply(v => v.Filter = dest.Filters.LastOrDefault());

                }
            });
        }
#endif

        private static void IgnoreApiUserMember<TDestination, TMember>(IMemberConfigurationExpression<Garvovex.JaldaRex.WebEngine.Model.User, TDestination, TMember> opt)
        {
            opt.Ignore();
        }

        /// <summary>
        /// Role names are lower-cased so that API clients can compare them without regard to case.
        /// </summary>
        private static void MapRoleNames<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.User, TDestination, TMember> dr)
            => dr.MapFrom(e => e.Roles.Select(r => r.Name.ToLowerInvariant()).ToArray());

        private static void MapAdvancedSettings<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishedReport, TDestination, TMember> s)
            => s.MapFrom(i => RepoAdvancedSettingsUtils.GetAdvanceSettingsDictionary(i.AdvancedSettings));

        private static void MapOutputFormat<TDestination, TMember>(IMemberConfigurationExpression<Repo.Model.PublishedReport, TDestination, TMember> s)
            => s.MapFrom(i => i.OutputFormat.ToString());
    }
}
