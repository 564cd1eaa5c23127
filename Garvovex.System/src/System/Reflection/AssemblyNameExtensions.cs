/*
 * Turns an assembly name's escaped code base URI into a local file path, or into that file's
 * folder.
 */
using System.IO;

namespace System.Reflection
{
  public static class AssemblyNameExtensions
  {
    public static string GetLocalPath(this AssemblyName @this)
    {
      return new Uri(@this.EscapedCodeBase).LocalPath;
    }
    public static string GetLocalFolder(this AssemblyName @this)
    {
      return Path.GetDirectoryName(GetLocalPath(@this));
    }
  }
}
