/*
 * Tests whether two paths name the same file by opening both and comparing the file index and
 * volume serial number read through GetFileInformationByHandle. It also offers an equality
 * comparer whose hash uses the same three values. Paths that cannot be opened or queried are never
 * equal.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using Garvovex.Windows.Win32;

namespace System.IO
{
	public static class FileEx
	{
        public class PathEqualityComparer : IEqualityComparer<string>
        {
            public static PathEqualityComparer Default { get; } = new PathEqualityComparer();

            public new bool Equals(string x, string y)
            {
                // Two nulls are equal and a null never equals a non-null; only non-null paths
                // reach the file-identity test.
                if (x == null || y == null)
                    return !(x == null ^ y == null);
                return FileEx.Equals(x, y);
            }

            public int GetHashCode(string obj)
            {
                // Hashing the values Equals compares keeps equal paths in one bucket; missing
                // files, directories (File.Exists is false for them) and failed queries all hash
                // to 0.
                if (obj == null || !File.Exists(obj))
                    return 0;
                using (SafeFileHandle file = NativeMethods.CreateFile(obj, 0, FileShare.Read | FileShare.Write | FileShare.Delete, null, FileMode.Open, FileFlagAndAttributes.FileAttributeNormal | FileFlagAndAttributes.FileFlagBackupSemantics, IntPtr.Zero))
                {
                    if (file.IsInvalid)
                        return 0;
                    var handleFileInformation = new ByHandleFileInformation();
                    if (!NativeMethods.GetFileInformationByHandle(file, handleFileInformation))
                        return 0;
                    return (new Tuple<int, int, int>(handleFileInformation.FileIndexLow, handleFileInformation.FileIndexHigh, handleFileInformation.VolumeSerialNumber)).GetHashCode();
                }
            }
        }

        public static bool Equals(string path1, string path2)
		{
            // Access 0 asks for metadata only, the share flags let a file already open elsewhere
            // be opened, and backup semantics allows directory handles.
            using (SafeFileHandle file1 = NativeMethods.CreateFile(path1, 0, FileShare.Read | FileShare.Write | FileShare.Delete, null, FileMode.Open, FileFlagAndAttributes.FileAttributeNormal | FileFlagAndAttributes.FileFlagBackupSemantics, IntPtr.Zero))
            using (SafeFileHandle file2 = NativeMethods.CreateFile(path2, 0, FileShare.Read | FileShare.Write | FileShare.Delete, null, FileMode.Open, FileFlagAndAttributes.FileAttributeNormal | FileFlagAndAttributes.FileFlagBackupSemantics, IntPtr.Zero))
            {
                if (file1.IsInvalid || file2.IsInvalid)
                    return false;
                var info1 = new ByHandleFileInformation();
                var info2 = new ByHandleFileInformation();
                if (!NativeMethods.GetFileInformationByHandle(file1, info1) || !NativeMethods.GetFileInformationByHandle(file2, info2))
                {
                    return false;
                }
                // Text plays no part: a relative and an absolute path to one file, or two hard
                // links to it, compare equal, while a nonexistent path compared with itself is
                // false.
                return info1.FileIndexLow == info2.FileIndexLow && info1.FileIndexHigh == info2.FileIndexHigh && info1.VolumeSerialNumber == info2.VolumeSerialNumber;
            }
        }
	}
}
