/*
 * Lets a .NET object answer COM QueryInterface calls by delegating to whatever object
 * UnknownSupports returns for the requested interface identifier.
 */
namespace Engine.Reporting.Support
{
    using global::JaldaRex.Reporting;

    using System;
    using System.Runtime.InteropServices;

    internal class BaseComClass : MarshalByRefObject, ICustomQueryInterface
    {
        public CustomQueryInterfaceResult GetInterface(ref Guid iid, out IntPtr ppv)
        {
            object iUnknown;

            if (!this.UnknownSupports(iid, out iUnknown))
            {
                ppv = IntPtr.Zero;
                return CustomQueryInterfaceResult.Failed;
            }

            // When the supporting object is this instance, NotHandled passes the request back to
            // the runtime's default QueryInterface for this object.
            if (Equals(this, iUnknown))
            {
                ppv = IntPtr.Zero;
                return CustomQueryInterfaceResult.NotHandled;
            }

            var pUnknown = Marshal.GetIUnknownForObject(iUnknown);

            try
            {
                return Marshal.QueryInterface(pUnknown, ref iid, out ppv) == 0
                    ? CustomQueryInterfaceResult.Handled
                    : CustomQueryInterfaceResult.Failed;
            }
            finally
            {
                // Release balances the reference added by GetIUnknownForObject; ppv keeps its own
                // reference from QueryInterface, which returns 0 on success.
                Marshal.Release(pUnknown);
            }
        }
    }
}
