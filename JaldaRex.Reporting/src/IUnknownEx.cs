/*
 * Queries whether an object supports an interface GUID, optionally returning its implementer.
 */
using System;

namespace JaldaRex.Reporting
{
    public interface IUnknownEx
    {
        bool SupportEx(Guid iid);

        bool SupportExx(Guid iid, out object implementingObject);
    }
}
