using System.IO;

namespace System.Reflection
{
  /// <summary>
  /// Where an assembly was loaded from, read from its code base like the AssemblyName variants.
  /// </summary>
  public static class AssemblyLocationExtensions
  {
    public static string GetLocalPath(this Assembly @this)
    {
      return @this.GetName().GetLocalPath();
    }

    public static string GetLocalFolder(this Assembly @this)
    {
      return Path.GetDirectoryName(GetLocalPath(@this));
    }
  }
}
