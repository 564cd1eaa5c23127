/*
 * Defines the names used for user, report and task placeholders. The %%-wrapped strings are whole
 * tokens matched by IsUserVar, and the constants are plain tag names that are also gathered in
 * All.
 */
namespace Garvovex.JaldaRex.Common
{
    public class SystemTags
    {
        /// <summary>
        /// These placeholders are static but not readonly, so any code can reassign them and change
        /// what IsUserVar matches.
        /// </summary>
        public static string UserNameVar = "%%NP_User_Name%%";
        public static string UserFolderVar = "%%NP_User_Folder%%";
        public static string UserSubFolderVar = "%%NP_User_SubFolder%%";
        public static string UserCompanyVar = "%%NP_User_Company%%";
        public static string UserDepartmentVar = "%%NP_User_Department%%";
        public static string UserOfficeVar = "%%NP_User_Office%%";

        public static string ReportNameVar = "%%NP_Report_Name%%";

        public const string UserName = "User_Name";
        public const string UserEmailAddress = "User_Email_Address";
        public const string UserFullName = "User_FullName";
        public const string UserFolder = "User_Folder";
        public const string UserSubFolder = "User_SubFolder";
        public const string UserNickname = "User_Nickname";
        public const string UserTitle = "User_Title";
        public const string UserJobTitle = "User_JobTitle";
        public const string UserCompany = "User_Company";
        public const string UserDepartment = "User_Department";
        public const string UserOffice = "User_Office";
        public const string UserCurrentSelections = "User_Current_Selections";
        public const string TaskExecutionDate = "Task_Execution_Date";
        public const string TaskExecutionTime = "Task_Execution_Time";

        /// <summary>
        /// All is an instance field, so reading it needs a SystemTags instance; it lists all
        /// fourteen constants but none of the %% placeholders.
        /// </summary>
        public string[] All = {UserName, UserEmailAddress, UserFullName, UserFolder, UserSubFolder, UserNickname,
        UserTitle, UserJobTitle, UserCompany, UserDepartment, UserOffice, UserCurrentSelections, TaskExecutionDate, TaskExecutionTime};

        /// <summary>
        /// Matches by exact, case-sensitive equality against the six user placeholders only;
        /// ReportNameVar, any other text and null all return false.
        /// </summary>
        public static bool IsUserVar(string st)
        {
            return st == UserNameVar || st == UserFolderVar || st == UserSubFolderVar ||st == UserCompanyVar ||st == UserDepartmentVar ||st == UserOfficeVar;
        }
    }
}
