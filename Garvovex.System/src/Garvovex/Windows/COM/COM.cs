using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Garvovex.Windows.Win32;

namespace Garvovex.Windows.COM
{
    /// <summary>
    /// Access to running COM servers.
    /// </summary>
    public static class COM
    {
        /// <summary>
        /// The object registered as active for the class id; throws a COMException when none is.
        /// </summary>
        public static object GetActiveObject(Guid clsid)
        {
            object result;
            NativeMethods.Ole32.GetActiveObject(ref clsid, IntPtr.Zero, out result);
            return result;
        }

        /// <summary>
        /// The attributes of a type library (its GUID, version and locale).
        /// </summary>
        public static System.Runtime.InteropServices.ComTypes.TYPELIBATTR GetLibAttr(this ITypeLib @this)
        {
            IntPtr attributes;
            @this.GetLibAttr(out attributes);
            try
            {
                return (System.Runtime.InteropServices.ComTypes.TYPELIBATTR)Marshal.PtrToStructure(attributes, typeof(System.Runtime.InteropServices.ComTypes.TYPELIBATTR));
            }
            finally
            {
                @this.ReleaseTLibAttr(attributes);
            }
        }
    }
}
