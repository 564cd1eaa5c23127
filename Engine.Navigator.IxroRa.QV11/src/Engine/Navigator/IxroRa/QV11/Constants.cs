/*
 * Holds the fixed values for the IxroRa 11 build: the application coclass type and global type,
 * the version flags, where settings are found, a default interface setting, a spreadsheet row
 * limit, report output formats and custom property names. The property names are built by
 * concatenation from one shared root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Garvovex.IxroRa11;

using Engine.Navigator.IxroRa.Settings;

namespace Engine.Navigator.IxroRa.QV11
{
  /// <summary>
  /// Compile-time settings for the IxroRa 11 build; the IsQV* flags are const, so checks against
  /// them fold away at compile time.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// Resolved once, through the GetCoClassType extension on the Application interface, when the
    /// class is first touched.
    /// </summary>
    public static readonly Type CoClassType = typeof(Application).GetCoClassType();
    public static readonly Type GlobalType = typeof(Global);

    /// <summary>
    /// The OrHigher flags are cumulative and are true up to 11; of the exact-version flags, only
    /// IsQV11 is true.
    /// </summary>
    public const bool IsQV9OrHigher = true;
    public const bool IsQV10OrHigher = true ;
    public const bool IsQV11OrHigher = true;
    public const bool IsQV12OrHigher = false;

    public const bool IsQV9 = false;
    public const bool IsQV10 = false;
    public const bool IsQV11 = true;
    public const bool IsQV12 = false;

    public const string SettingsRelativePath = @"LanriNix\IxroRa\Settings.ini";
    public const string SettingsRegistryPath = @"'Software\LanriNix\IxroRa";
    
    public const string UsernameVariable = "NP_USER_3245947ABD374B889C64214E8B0EFAE0";

    /// <summary>
    /// Bookmark ids that start with this prefix followed by a number are parsed into
    /// IxroRaDefaultBookmarkIdIndex.
    /// </summary>
    public const string IxroRaBookmarkDefaultIdPrefix = "BM";

    /// <summary>
    /// Wrapped in a ReadOnlyCollection, so callers cannot add or remove entries through the IList;
    /// its single entry passes "Settings 7", "InterfaceLanguage" and "English".
    /// </summary>
    public static readonly IList<IxroRaSettings.DefaultSetting> DefaultSettings = new ReadOnlyCollection<IxroRaSettings.DefaultSetting>(new[] {
							new IxroRaSettings.DefaultSetting("Settings 7", "InterfaceLanguage", "English")
						});

    /// <summary>
    /// 65536 is 2^16, the worksheet row limit of the legacy .xls format; the field is public and
    /// not readonly, so any code can reassign it.
    /// </summary>
    public static int _MaxXlsRow = 65536;

    /// <summary>
    /// Each extension includes its leading dot.
    /// </summary>
    public static string[] SomethingReportPrintFormats = new[]{ ".pdf", ".tiff" };
    public static string[] SomethingReportImageFormats = new[]{ ".png", ".gif", ".bmp", ".jpeg" };
    /// <summary>
    /// Parallel by index to SomethingReportImageFormats: index 0 ".png" pairs with Png, and index 3
    /// ".jpeg" with Jpeg. Reordering one array without the other breaks that pairing.
    /// </summary>
    public static System.Drawing.Imaging.ImageFormat[] SomethingReportImageFormatObjects = new[]{ System.Drawing.Imaging.ImageFormat.Png, 
                                                                                                  System.Drawing.Imaging.ImageFormat.Gif, 
                                                                                                  System.Drawing.Imaging.ImageFormat.Bmp, 
                                                                                                  System.Drawing.Imaging.ImageFormat.Jpeg };
    public static string[] SomethingReportTableFormats = new[]{ ".csv", ".skv", ".tab" };

    public static readonly string CpIxrora = "Ixrora";

    /// <summary>
    /// Names chain by concatenation with no separator after the root, so this is
    /// "IxroraTableProperties", and the next field is "IxroraTableProperties.ShowTotals".
    /// </summary>
    public static readonly string CpTableProperties = CpIxrora + "TableProperties";
    public static readonly string CpTablePropertiesShowTotals = CpTableProperties + ".ShowTotals";
    public static readonly string CpTablePropertiesCustomRows = CpTableProperties + ".CustomRows";
    public static readonly string CpTableColumnProperties = CpIxrora + "TableColumnProperties";
    public static readonly string CpColumnPropertiesGroupField = CpTableColumnProperties + ".GroupField";
  }
}
