/*
 * Gathers the fixed values the navigator shares: file and registry locations, id and location
 * prefixes, thread pool names and limits, a cache size and the file extensions offered for export.
 * The const fields are inlined into callers at compile time, while the static readonly paths are
 * computed once, when the class is first used, from the current user's and the machine's special
 * folders. The five format arrays feed AllSimpleFormats. The two registry tables pair a hive with
 * a key path, and the second table adds a value name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Engine.Navigator.IxroRa
{
    internal static class Constants
    {
        /// <summary>
        /// Relative to the roaming application data folder; combined into AppDataIxroRaPath
        /// below.
        /// </summary>
        public const string AppDataIxroRaRelativePath = "LanriNix\\IxroRa";

        /// <summary>
        /// LocationDelimiter and IdPrefixDelimiter are both a single backslash, but the string
        /// prefixes further down spell out their own backslash rather than reading these fields, so
        /// editing a delimiter here leaves those prefixes unchanged.
        /// </summary>
        public const char LocationDelimiter = '\\';
        public const string Extension = ".qvw";
        public const string ServerScheme = "qvp";
        public const char IdPrefixDelimiter = '\\';

        /// <summary>
        /// These single-letter partial prefixes are each joined with a backslash below to form a
        /// full id prefix, for example 'B' becoming "B\".
        /// </summary>
        public const char BookmarkPartialIdPrefix = 'B';
        public const char VariablePartialIdPrefix = 'V';
        public const char FieldPartialIdPrefix = 'F';
        public const char GroupPartialIdPrefix = 'G';
        public const char SheetObjectPartialIdPrefix = 'O';
        public const char SheetPartialIdPrefix = 'S';
        public const char ReportPartialIdPrefix = 'R';

        public const string CachePath = "IxroRa\\Cache";
        public const int BookmarkCacheCapacity = 128;

        public const string ExpressionPrefix = "=";

        /// <summary>
        /// Pool names and their concurrency limits come in pairs, name first: 16 for the non-COM
        /// pool, 8 for the main pool and 2 for the blocking pool.
        /// </summary>
        public const string MaxConcurrentNonIxroRaThreadsPoolName = "IxroRaMT Non-COM Thread Pool";
        public const int MaxConcurrentNonIxroRaThreads = 16;

        public const string MaxConcurrentIxroRaThreadsPoolName = "IxroRaMT Thread Pool";
        public const int MaxConcurrentIxroRaThreads = 8;

        public const string MaxConcurrentBlockingIxroRaThreadsPoolName = "IxroRaMT Blocking Thread Pool";
        public const int MaxConcurrentBlockingIxroRaThreads = 2;

        public const int TimeBetweenObjectListUpdate = 120000;

        /// <summary>
        /// The trailing backslash lets the file names below be appended by plain concatenation,
        /// giving "LanriNix\IxroRa\Lef.txt".
        /// </summary>
        public const string LocalAppDataRelativePath = "LanriNix\\IxroRa\\";
        public const string LefFilename = "Lef.txt";
        public const string LefLocalAppDataRelativePath = LocalAppDataRelativePath + LefFilename;

        public const string SettingsFilename = "Settings.ini";
        /// <summary>
        /// Evaluates to "LanriNix\IxroRa\Settings.ini"; because it is built only from consts, it is
        /// itself a compile-time constant.
        /// </summary>
        public const string SettingsLocalAppDataRelativePath = LocalAppDataRelativePath + SettingsFilename;
        public const string SettingsRegistryPath = "Software\\LanriNix\\IxroRa";

        /// <summary>
        /// Resolved once, at type initialization, from the current user's roaming folder plus
        /// "LanriNix\IxroRa"; later changes to the environment are not picked up.
        /// </summary>
        public static readonly string AppDataIxroRaPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppDataIxroRaRelativePath);

        /// <summary>
        /// Follows the same pattern, but is rooted in the machine-wide common application data
        /// folder, which all users of the machine share.
        /// </summary>
        public static readonly string JaldaRexIxroRaPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "JaldaRex\\IxroRa");

        /// <summary>
        /// One bookmark folder under each of the two roots: a per-user one and a shared one.
        /// </summary>
        public static readonly string AppDataIxroRaBookmarksPath = Path.Combine(AppDataIxroRaPath, "Bookmarks");
        public static readonly string JaldaRexIxroRaBookmarksPath = Path.Combine(JaldaRexIxroRaPath, "Bookmarks");

        /// <summary>
        /// Each of these prefixes ends in a backslash, giving "User\", "Document\" and "Server\".
        /// </summary>
        public static readonly string LocationUserPrefix = "User" + @"\";
        public static readonly string LocationDocumentPrefix = "Document" + @"\";
        public static readonly string LocationServerPrefix = "Server" + @"\";

        /// <summary>
        /// Adding a char to a string yields a string, so BookmarkIdPrefix is "B\", and the others
        /// follow in the same way, from "V\" through "R\".
        /// </summary>
        public static readonly string BookmarkIdPrefix = BookmarkPartialIdPrefix + @"\";
        public static readonly string VariableIdPrefix = VariablePartialIdPrefix + @"\";
        public static readonly string FieldIdPrefix = FieldPartialIdPrefix + @"\";
        public static readonly string GroupIdPrefix = GroupPartialIdPrefix + @"\";
        public static readonly string SheetObjectIdPrefix = SheetObjectPartialIdPrefix + @"\";
        public static readonly string SheetIdPrefix = SheetPartialIdPrefix + @"\";
        public static readonly string ReportIdPrefix = ReportPartialIdPrefix + @"\";


        /// <summary>
        /// The object formats include ".print"; the no-print list below is the same set without it.
        /// </summary>
        public static readonly string[] SomethingObjectFormats =
        {
            ".print",
            ".png", ".jpeg", ".bmp", ".gif"

        };

        public static readonly string[] SomethingObjectNoPrintFormats =
        {
            ".png", ".jpeg", ".bmp", ".gif"
        };

        /// <summary>
        /// The table formats add ".csv", ".skv" and ".tab" to the object set.
        /// </summary>
        public static readonly string[] SomethingTableFormats =
        {
            ".print",
            ".png", ".jpeg", ".bmp", ".gif",
            ".csv", ".skv", ".tab"
        };

        public static readonly string[] SomethingReportFormats =
        {
            ".print"
        };

        /// <summary>
        /// The sheet formats match the no-print object list, which holds image extensions only.
        /// </summary>
        public static readonly string[] SomethingSheetFormats =
        {
            ".png", ".jpeg", ".bmp", ".gif"
        };

        /// <summary>
        /// A fresh array is built on every read. Union drops duplicates using case-sensitive string
        /// comparison and keeps first-seen order, so the result has eight entries: ".print",
        /// ".png", ".jpeg", ".bmp", ".gif", ".csv", ".skv", ".tab".
        /// </summary>
        public static string[] AllSimpleFormats
        {
            get
            {
                return
                    SomethingObjectFormats.Union(SomethingObjectNoPrintFormats)
                        .Union(SomethingTableFormats)
                        .Union(SomethingReportFormats)
                        .Union(SomethingSheetFormats)
                        .ToArray();
            }
        }

        /// <summary>
        /// Wrapped in a ReadOnlyCollection, so Add, Remove or index assignment through IList throws
        /// NotSupportedException. Each path carries a {0} placeholder that string.Format fills in.
        /// </summary>
        public static readonly IList<IxroRaRegistryClassPath> IxroraRegistryClassPaths =
            new ReadOnlyCollection<IxroRaRegistryClassPath>(new[]
            {
                // Located in HKEY_CURRENT_USER/Software/Classes - when installed for single user
                new IxroRaRegistryClassPath(
                    RegistryHive.CurrentUser,
                    @"\Software\Classes\{0}\LocalServer32"),

                // Located in HKEY_LOCAL_MACHINE/Software/Classes - when installed for all users
                new IxroRaRegistryClassPath(
                    RegistryHive.ClassesRoot,
                    @"\CLSID\{0}\LocalServer32")
            });

        /// <summary>
        /// Entries with a null Value name no registry value; when a null name is passed to
        /// RegistryKey.GetValue, it reads the key's default value. In the uninstall paths the
        /// doubled braces are composite-format escapes, and string.Format turns each pair into a
        /// single literal brace.
        /// </summary>
        public static readonly IxroRaRegistryPathValue[] IxroRaRegistryPathValues =
        {
            // Installed for single user, data in HKEY_CURRENT_USER
            new IxroRaRegistryPathValue(
                RegistryHive.CurrentUser,
                @"\Software\Classes\{0}\LocalServer32",
                null),

            // Installed for all users, data in HKEY_LOCAL_MACHINE
            new IxroRaRegistryPathValue(
                RegistryHive.ClassesRoot,
                @"\CLSID\{0}\LocalServer32",
                null),

            new IxroRaRegistryPathValue(
                RegistryHive.LocalMachine,
                @"\Software\Microsoft\Windows\CurrentVersion\App Paths\Qv.exe",
                null),

            new IxroRaRegistryPathValue(
                RegistryHive.LocalMachine,
                @"\Software\Microsoft\Windows\CurrentVersion\App Paths\Qv.exe",
                "Path"),

            new IxroRaRegistryPathValue(
                RegistryHive.LocalMachine,
                @"\Software\Microsoft\Windows\CurrentVersion\Uninstall\{{0BD26E4A-562A-47CD-8F1E-C55519B94863}}",
                "InstallLocation"),

            new IxroRaRegistryPathValue(
                RegistryHive.LocalMachine,
                @"\Software\Microsoft\Windows\CurrentVersion\Uninstall\{{64545D0E-C793-4F27-9AE3-08213D4A01A0}}",
                "InstallLocation")
        };

        /// <summary>
        /// An immutable pair of a hive and a key path: both fields are readonly and are exposed
        /// only through getters.
        /// </summary>
        public struct IxroRaRegistryClassPath
        {
            private readonly RegistryHive _root;
            private readonly string _path;

            public IxroRaRegistryClassPath(RegistryHive root, string path)
            {
                _root = root;
                _path = path;
            }

            public RegistryHive Root
            {
                get { return _root; }
            }

            public string Path
            {
                get { return _path; }
            }
        }

        /// <summary>
        /// Holds the same pair as IxroRaRegistryClassPath, plus Value, a registry value name under
        /// Path that may be null.
        /// </summary>
        public struct IxroRaRegistryPathValue
        {
            private readonly RegistryHive _root;
            private readonly string _path;
            private readonly string _value;

            public IxroRaRegistryPathValue(RegistryHive root, string path, string value)
            {
                _root = root;
                _path = path;
                _value = value;
            }

            public RegistryHive Root
            {
                get { return _root; }
            }

            public string Path
            {
                get { return _path; }
            }

            public string Value
            {
                get { return _value; }
            }
        }
    }
}
