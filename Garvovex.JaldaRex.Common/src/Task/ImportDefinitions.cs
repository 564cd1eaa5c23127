/*
 * Plain data shapes for importing filters and recipients, where users sit alongside groups and
 * filters and refer to filters, groups and roles by name. Every constructor creates its lists
 * empty, so a newly built object starts without null lists, though the public fields can still be
 * set to null later.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Task
{
    public class ImportFiltersAndRecipientsData
    {
        public List<ImportFilter> Filters;
        public List<ImportUser> Users;
        public List<ImportGroup> Groups;

        public ImportFiltersAndRecipientsData()
        {
            Filters = new List<ImportFilter>();
            Users = new List<ImportUser>();
            Groups = new List<ImportGroup>();
        }
    }

    public class ImportGroup
    {
        public string Description;
        public string Name;
    }

    public class ImportUser
    {
        public string Company;
        public string Department;
        public string DomainAccount;
        public string Email;
        public bool Enabled;

        public List<string> FilterNames;
        public List<string> GroupNames;
        public List<string> RoleNames;

        public string JobTitle;
        public string Locale;
        public string Name;
        public string Nickname;
        public string Office;
        public string Password;
        public string Timezone;
        public string Title;

        public ImportUser()
        {
            FilterNames = new List<string>();
            GroupNames = new List<string>();
            RoleNames = new List<string>();
        }
    }

    public class ImportFilter
    {
        public string AppName;
        public string ConnectionName;
        public string Description;
        public bool Enabled;
        /// <summary>
        /// Values are grouped by kind: text and formula entries hold strings and numeric entries
        /// hold doubles, each as one field name with its list of values.
        /// </summary>
        public List<ImportFilterValue<string>> FormulaValues;
        public string Name;
        public List<ImportFilterValue<double>> NumericValues;
        public List<ImportFilterValue<string>> TextValues;

        public ImportFilter()
        {
            TextValues = new List<ImportFilterValue<string>>();
            NumericValues = new List<ImportFilterValue<double>>();
            FormulaValues = new List<ImportFilterValue<string>>();
        }
    }

    /// <summary>
    /// Pairs one field name with all values for that field; for example, a field with values 10 and
    /// 20 in NumericValues is one ImportFilterValue&lt;double&gt; with two entries.
    /// </summary>
    public class ImportFilterValue<T>
    {
        public string FieldName;
        public List<T> FieldValues;

        public ImportFilterValue()
        {
            FieldValues = new List<T>();
        }
    }
}
