// Stands in for the IxroRa BI host's COM interop assembly: the type library's id, the Application
// coclass interface with its class, and the Global dispatch interface. The ids are this stand-in's
// own; the IxroRa navigator reads them to match a running or installed host to a version adapter.
using System.Runtime.InteropServices;

[assembly: Guid("b1551278-a125-44bb-8226-5fab2dc88336")]

namespace Garvovex.IxroRa11
{
    /// <summary>
    /// The host application's main object.
    /// </summary>
    [Guid("fc9d5214-9568-4351-8e98-0bd82d3f033c")]
    public partial interface Global
    {
    }

    /// <summary>
    /// The coclass interface of the host application.
    /// </summary>
    [Guid("fc9d5214-9568-4351-8e98-0bd82d3f033c")]
    [CoClass(typeof(ApplicationClass))]
    public partial interface Application : Global
    {
    }

    /// <summary>
    /// The host application's class; its GUID is the class id the host registers when it runs.
    /// </summary>
    [Guid("7df7c353-fc21-43a8-89e6-00dd5d3a8a8a")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class ApplicationClass
    {
    }
}
