/*
 * Helpers that turn report variables into text. They put user fields and resolved connection
 * variables into strings, resolve String, JaldaRex, Date and Time variables through an NHibernate
 * session, and build Variable entities from imported report data. SolveSimpleVariable fills only
 * the kinds it can resolve by itself; for IxroRa and Field variables it returns the connection id
 * and false.
 */
using NodaTime;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class VariableUtils
    {
        /// <summary>
        /// Replaces each SystemTags user placeholder with the matching user property. A null user
        /// leaves the string unchanged, and a null property removes its tag, because string.Replace
        /// treats a null replacement as empty.
        /// </summary>
        public static String ReplaceUserRelatedVariableNamesWithValues(this String st, User user)
        {
            if (user != null)
            {
                st = st.Replace(SystemTags.UserNameVar, user.Name);
                st = st.Replace(SystemTags.UserCompanyVar, user.Company);
                st = st.Replace(SystemTags.UserDepartmentVar, user.Department);
                st = st.Replace(SystemTags.UserFolderVar, user.Folder);
                st = st.Replace(SystemTags.UserSubFolderVar, user.SubFolder);
                st = st.Replace(SystemTags.UserOfficeVar, user.Office);
            }

            return st;
        }

        /// <summary>
        /// For each variable with a resolved value, builds the token
        /// %%QV_&lt;id&gt;_&lt;name&gt;%%, with the id formatted by "N" as 32 hex digits and no
        /// hyphens, then replaces every match. Variables whose ResolvedValue is null are skipped,
        /// so their tokens stay in the path.
        /// </summary>
        public static String ReplaceIxroRaVariablesInPath(this String path, List<VariableBag> resolvedVariables)
        {
            String newPath = path;

            foreach (VariableBag r in resolvedVariables.Where(r => r.ResolvedValue != null))
            {
                var qvNameToReplace = String.Format("%%QV_{0}_{1}%%", (r.ConnectionId ?? System.Guid.Empty).ToString("N"), r.Name);

                newPath = newPath.Replace(qvNameToReplace, r.ResolvedValue);
            }
                
            return newPath;
        }

        /// <summary>
        /// Returns an empty string for null, and also for an object whose ToString returns null.
        /// </summary>
        public static string NullToString(object o)
        {
            return o?.ToString() ?? "";
        }

        /// <summary>
        /// Maps the format patterns a Date or Time variable stores to .NET custom format strings. D
        /// and Y become lowercase, and hh becomes HH, so times print on a 24-hour clock; for
        /// example, 14:05:09 with hh-mm-ss gives 14-05-09. Keys must match exactly, including case,
        /// or the lookup below throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> _dateTimeMap = new Dictionary<string, string>
        {
            // Time
            { "hh-mm-ss", "HH-mm-ss" },
            { "hhmmss", "HHmmss" },
            { "hh mm ss", "HH mm ss" },
            { "hh.mm.ss", "HH.mm.ss" },

            // Date alone
            { "YYYY-MM-DD", "yyyy-MM-dd" },
            { "YYYYMMDD", "yyyyMMdd" },
            { "YYYY MM DD", "yyyy MM dd" },

            { "YYYY-MM", "yyyy-MM" },
            { "YYYYMM", "yyyyMM" },
            { "YYYY MM", "yyyy MM" },

            { "MM-DD-YYYY", "MM-dd-yyyy" },
            { "MM DD YYYY", "MM dd yyyy" },
            { "MMDDYYYY", "MMddyyyy" },

            { "MM-YYYY", "MM-yyyy" },
            { "MMYYYY", "MMyyyy" },
            { "MM YYYY", "MM yyyy" },

            { "DD-MM-YYYY", "dd-MM-yyyy" },
            { "DDMMYYYY", "ddMMyyyy" },
            { "DD MM YYYY", "dd MM yyyy" }
        };

        /// <summary>
        /// Resolves one variable into its stored form and its value for a given recipient and
        /// report. It returns true for String, JaldaRex, Date and Time variables. IxroRa and Field
        /// variables set qvVariable and qvConnectionId but return false with both strings empty,
        /// and so does any other type, which also leaves qvVariable false.
        /// </summary>
        public static bool SolveSimpleVariable(ISession session, OrderedVariable orderedVariable, User recipient, string reportTitle, out string variableValue, out string resolvedVariableValue, out bool qvVariable, out Guid? qvConnectionId)
        {
            qvVariable = false;
            qvConnectionId = null;

            if (orderedVariable.Variable.VariableType.Equals(VariableType.String))
            {
                // A String variable's stored value is already final, so both outputs receive it.
                variableValue = resolvedVariableValue = session.Load<StringVariable>(orderedVariable.Variable.Id).Value;
                return true;
            }

            if (orderedVariable.Variable.VariableType.Equals(VariableType.JaldaRex))
            {
                JaldarexVariable npv = session.Load<JaldarexVariable>(orderedVariable.Variable.Id);
                variableValue = npv.AsReplaceablePath();
                // variableValue keeps the path template with its tags; the resolved copy has the
                // user tags and the report name tag filled in.
                resolvedVariableValue = ReplaceUserRelatedVariableNamesWithValues(variableValue, recipient).Replace(SystemTags.ReportNameVar, reportTitle);
                return true;
            }

            if (orderedVariable.Variable.VariableType.Equals(VariableType.Date) || orderedVariable.Variable.VariableType.Equals(VariableType.Time))
            {
                // The recipient's zone is looked up in the NodaTime Tzdb provider before the
                // variable loads; a zone id it does not know throws here.
                DateTimeZone userTimeZone = DateTimeZoneProviders.Tzdb[recipient.Timezone];

                if (orderedVariable.Variable.VariableType.Equals(VariableType.Date))
                {
                    DateVariable v = session.Load<DateVariable>(orderedVariable.Variable.Id);
                    variableValue = v.Format;
                }
                else
                {
                    TimeVariable v = session.Load<TimeVariable>(orderedVariable.Variable.Id);
                    variableValue = v.Format;
                }

                // Takes the current UTC instant, moves it into the recipient's zone, and formats
                // the result as local wall-clock time.
                Instant instantNow = Instant.FromDateTimeUtc(DateTime.Now.ToUniversalTime());
                ZonedDateTime presentUserTime = instantNow.InZone(userTimeZone);

                // Date and Time share one map, so either kind formats with whatever pattern its
                // Format names.
                resolvedVariableValue = presentUserTime.ToDateTimeUnspecified().ToString(_dateTimeMap[variableValue]);
                return true;
            }

            if (orderedVariable.Variable.VariableType.Equals(VariableType.IxroRa))
            {
                // This branch and the Field branch only record the connection; execution then
                // falls through to the empty-string false return.
                qvVariable = true;
                IxroRaVariable qv = session.Load<IxroRaVariable>(orderedVariable.Variable.Id);
                qvConnectionId = qv.DataConnection.Id;
            }

            if (orderedVariable.Variable.VariableType.Equals(VariableType.Field))
            {
                qvVariable = true;
                FieldVariable fv = session.Load<FieldVariable>(orderedVariable.Variable.Id);
                qvConnectionId = fv.DataConnection.Id;
            }

            variableValue = resolvedVariableValue = "";
            return false;
        }

        /// <summary>
        /// Builds a Variable from an imported report variable according to its type string. Most
        /// types produce new, unsaved entities from the import fields; IxroRa is instead looked up
        /// among existing variables.
        /// </summary>
        public static Variable GetVariable(this Model.ImportExport.ReportImportVariable t, ISession session)
        {
            switch (t.VariableType)
            {
                case VariableType.JaldaRex:
                    return new JaldarexVariable
                    {
                        EntityName = t.EntityName,
                        PropertyName = t.PropertyName,
                        IsSystem = t.IsSystem,
                        VariableType = VariableType.JaldaRex,
                        Name = t.Name
                    };
                case VariableType.String:
                    return new StringVariable
                    {
                        Value = t.Value,
                        IsSystem = t.IsSystem,
                        VariableType = VariableType.String,
                        Name = t.Name
                    };
                // Matches by name and by the connection the import was mapped to; FirstOrDefault
                // returns null when there is no match.
                case VariableType.IxroRa:
                    return session.Query<IxroRaVariable>()
                        .FirstOrDefault(v => v.Name == t.Name && v.DataConnection.Id == t.DataConnection.MatchingConnectionId);
                case VariableType.Date:
                    return new DateVariable
                    {
                        Format = t.Format,
                        IsSystem = t.IsSystem,
                        VariableType = VariableType.Date,
                        Name = t.Name
                    };
                case VariableType.Time:
                    return new TimeVariable
                    {
                        Format = t.Format,
                        IsSystem = t.IsSystem,
                        VariableType = VariableType.Time,
                        Name = t.Name
                    };
                // The connection is looked up by the mapped id and is null if nothing matches.
                case VariableType.Field:
                    return new FieldVariable
                    {
                        IsSystem = t.IsSystem,
                        DataConnection = session.Query<DataConnection>().FirstOrDefault(c => c.Id == t.DataConnection.MatchingConnectionId),
                        VariableType = VariableType.Field,
                        Name = t.Name
                    };
                // Any other type string, including one that differs only in case, throws an
                // ArgumentException naming t.
                default:
                    throw new ArgumentException("Unsupported variable type", "t");
            }
        }
    }
}
