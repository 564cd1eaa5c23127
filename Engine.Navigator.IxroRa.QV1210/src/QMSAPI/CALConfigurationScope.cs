using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace Engine.Navigator.IxroRa.QV1210.QMSAPI
{
    /// <summary>
    /// Defines scope for access rights access in GetCALs
    /// </summary>
    [DataContract(Name = "CALConfigurationScope", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum CALConfigurationScope
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        DocumentCALs = 1,
        [EnumMember]
        NamedCALs = 2,
        [EnumMember]
        SessionCALs = 4,
        [EnumMember]
        UsageCALs = 8,
        [EnumMember]
        All = 65535,
    }

    /// <summary>
    /// Priority of thread in document executor.
    /// </summary>
    [DataContract(Name = "CPUPriority", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum CPUPriority
    {
        [EnumMember]
        High = 0,
        [EnumMember]
        Normal = 1,
        [EnumMember]
        Low = 2,
    }

    /// <summary>
    /// Defines scope for returned category
    /// </summary>
    [DataContract(Name = "CategoriesScope", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum CategoriesScope
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        Used = 1,
    }

    /// <summary>
    /// Directory Service Provider Type
    /// </summary>
    [DataContract(Name = "DSPType", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DSPType
    {
        [EnumMember]
        AD = 0,
        [EnumMember]
        Custom = 1,
        [EnumMember]
        Odbc = 2,
        [EnumMember]
        Ldap = 3,
        [EnumMember]
        Local = 4,
        [EnumMember]
        NT = 5,
    }

    /// <summary>
    /// What type of user or group we are looking for
    /// </summary>
    [DataContract(Name = "DSResourceType", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DSResourceType
    {
        [EnumMember]
        AD = 0,
        [EnumMember]
        Custom = 1,
        [EnumMember]
        Odbc = 2,
        [EnumMember]
        Ldap = 3,
        [EnumMember]
        Local = 4,
        [EnumMember]
        NT = 5,
    }

    /// <summary>
    /// Directory Service Object Types.
    /// </summary>
    [DataContract(Name = "DirectoryServiceObjectType", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DirectoryServiceObjectType
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Named = 1,
        [EnumMember]
        Authenticated = 2,
        [EnumMember]
        Anonymous = 3,
    }

    /// <summary>
    /// Defines the supported Document access methods
    /// </summary>
    [DataContract(Name = "DocumentAccessMethods", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum DocumentAccessMethods
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Download = 1,
        [EnumMember]
        PluginClient = 2,
        [EnumMember]
        ZeroFootprintClient = 4,
        [EnumMember]
        MobileClient = 8,
        [EnumMember]
        All = 65535,
    }

    /// <summary>
    /// ClearOptions
    /// </summary>
    [DataContract(Name = "DocumentClearOptions", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum DocumentClearOptions
    {
        [EnumMember]
        UnlockAll = 1,
        [EnumMember]
        ClearSelectionsWithUnlockBefore = 2,
        [EnumMember]
        ClearSelections = 4,
        [EnumMember]
        ClearAllOneAndAlwaysOne = 8,
    }

    /// <summary>
    /// What privileges the current user has on the document.
    /// </summary>
    [DataContract(Name = "DocumentCollaborationCreationMode", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DocumentCollaborationCreationMode
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        Restricted = 1,
        [EnumMember]
        None = 2,
    }

    /// <summary>
    /// Who is allowed to download the document.
    /// </summary>
    [DataContract(Name = "DocumentDownloadAccess", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DocumentDownloadAccess
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        Restricted = 1,
        [EnumMember]
        None = 2,
    }

    /// <summary>
    /// Folder types
    /// </summary>
    [DataContract(Name = "DocumentFolderScope", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum DocumentFolderScope
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        General = 1,
        [EnumMember]
        Services = 2,
        [EnumMember]
        Administrators = 4,
        [EnumMember]
        All = 65535,
    }

    /// <summary>
    /// Defines metadata scope. This is used when requesting additional metadata for documents.
    /// </summary>
    [DataContract(Name = "DocumentMetaDataScope", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum DocumentMetaDataScope
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Authorization = 1,
        [EnumMember]
        DocumentInfo = 2,
        [EnumMember]
        Collaboration = 4,
        [EnumMember]
        Server = 8,
        [EnumMember]
        Licensing = 16,
        [EnumMember]
        All = 65535,
    }

    /// <summary>
    /// The current document state
    /// </summary>
    [DataContract(Name = "DocumentState", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum DocumentState
    {
        [EnumMember]
        NoAttemptToOpenHasBeenMade = 1,
        [EnumMember]
        OpenedSuccessfully = 2,
        [EnumMember]
        CouldNotOpenDocument = 3,
        [EnumMember]
        CouldNotGetSlot = 4,
        [EnumMember]
        Closed = 5,
        [EnumMember]
        OtherError = 6,
    }

    /// <summary>
    /// The triggerings for document tasks
    /// </summary>
    [DataContract(Name = "DocumentTaskScope", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum DocumentTaskScope
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        General = 1,
        [EnumMember]
        Reload = 2,
        [EnumMember]
        Reduce = 4,
        [EnumMember]
        Distribute = 8,
        [EnumMember]
        DocumentInfo = 16,
        [EnumMember]
        Triggering = 32,
        [EnumMember]
        Server = 64,
        [EnumMember]
        All = 65535,
    }

    /// <summary>
    /// Result of task start
    /// </summary>
    [DataContract(Name = "EDXTaskStartResult", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum EDXTaskStartResult
    {
        [EnumMember]
        Success = 0,
        [EnumMember]
        TaskNotFound = 1,
        [EnumMember]
        TaskIsAlreadyRunning = 2,
        [EnumMember]
        NoEDXTriggerFound = 3,
        [EnumMember]
        CouldNotDetermineTaskByName = 7,
        [EnumMember]
        FailedToContactDistributionService = 8,
        [EnumMember]
        OtherError = 9,
    }

    /// <summary>
    /// Defines a filter on connection state.
    /// </summary>
    [DataContract(Name = "EnabledState", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    enum EnabledState
    {
        [EnumMember]
        Any = 0,
        [EnumMember]
        Enabled = 1,
        [EnumMember]
        Disabled = 2,
    }

    /// <summary>
    /// The state of a field value, can be excluded, alternative, or selected, or any combination of state of these three states.
    /// Implements: <see cref="IIxroRaFieldValue.State"/>
    /// </summary>
    [DataContract(Name = "FieldValueState", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Flags]
    enum FieldValueState
    {
        [EnumMember]
        InternalUnknown = 1,
        [EnumMember]
        Selected = 2,
        [EnumMember]
        Optional = 4,
        [EnumMember]
        Excluded = 8,
        [EnumMember]
        Locked = 16,
        [EnumMember]
        Alternative = 32,
        [EnumMember]
        Deselected = 64,
        [EnumMember]
        InternalSelectedExcluded = 10,
        [EnumMember]
        All = 127,
    }
}
