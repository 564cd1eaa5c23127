namespace Engine.Navigator.IxroRa.QV11.QMSAPI {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ServiceStatus.eStatusFlag", Namespace="http://schemas.datacontract.org/2004/07/PIX")]
    public enum ServiceStatuseStatusFlag {
        
        CouldNotContact,
        
        OK,
        
        RestartNeeded,
        
        OffDuty,
        
        Multiple,
        
        Unlicensed,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QDSSettingsScope", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum QDSSettingsScope {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Email = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Login = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Advanced = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 65535,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVPRBackupSchedule", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QVPRBackupSchedule {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EveryXMinute = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSCacheObjects", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum QVSCacheObjects {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        License = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Settings = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserDocumentList = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserDocumentMetaData = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CALConfiguration = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 65535,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSLogFileSplitMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QVSLogFileSplitMode {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekly = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monthly = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Yearly = 4,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSSettingsScope", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum QVSSettingsScope {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Folders = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Documents = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Performance = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Logging = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Security = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cluster = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Distribution = 128,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 65535,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSSupervisionAccountType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QVSSupervisionAccountType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaServer = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mount = 1,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSUserDocumentFolderType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QVSUserDocumentFolderType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Server = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Root = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mount = 3,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVWSAuthenticationType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QVWSAuthenticationType1 {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ntlm = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Header = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CustomUser = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QueryTarget", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum QueryTarget {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Resource = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClusterMember = 1,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QvWsLogginLevel", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QvWsLogginLevel {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QvWsLoginType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum QvWsLoginType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Alternate = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Custom = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SQLConnectionModel", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum SQLConnectionModel {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultMethod = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dbnmpntw = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dbmssocn = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dbmsspxn = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dbmsvinn = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dbmsrpcn = 5,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SectionAccessScope", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum SectionAccessScope {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncludeColumns = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncludeData = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServerDocumentLoadMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum ServerDocumentLoadMode {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Preload = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Granular = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceStatusFlag", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum ServiceStatusFlag {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OK = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OffDuty = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CouldNotContact = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestartNeeded = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unlicensed = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QVPRUnavailable = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartupFailed = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LEFInvalid = 128,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Initializing = 256,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceTypes", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.FlagsAttribute()]
    internal enum ServiceTypes {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaManagementService = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaDistributionService = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaServer = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaDirectoryServiceConnector = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaWebServer = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoteIxroRaManagementService = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 65535,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskDistributionDestinationType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskDistributionDestinationType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IxroRaServer = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Folder = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mail = 3,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskReductionType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskReductionType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ByField = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ByBookmark = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskReloadMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskReloadMode {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Partial = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusNodeType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskStatusNodeType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QDS = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Category = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Task = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DependentTask = 3,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusScope", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    internal enum TaskStatusScope {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Extended = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 65535,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusValue", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskStatusValue {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Waiting = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Aborting = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 6,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskTriggerType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskTriggerType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OnceTrigger = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HourlyTrigger = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DailyTrigger = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WeeklyTrigger = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MonthlyTrigger = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContinuousTrigger = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExternalEventTrigger = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TaskFinishedTrigger = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TaskFailedTrigger = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndTrigger = 10,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentTask = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExternalProgramTask = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DBCommandTask = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PauseTask = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QvdCreationTask = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TemplateTask = 6,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskWizardTrack", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum TaskWizardTrack {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReloadOnly = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StaticDistribution = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReduceWithStaticDistribution = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReduceWithDynamicDistribution = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DynamicDistribution = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PersonalDocuments = 6,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UserIdentityValueType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    internal enum UserIdentityValueType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SecurityIdentifier = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DisplayName = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SAMAccountName = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailAddress = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserPrincipalName = 128,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailAddressNoValidate = 2048,
    }

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ws.lanrinix.com/ANY/11/", ConfigurationName="QMSAPI.IQTService")]
    internal interface IQTService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/Ping", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/PingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/ANY/11/IQTService/PingExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Engine.Navigator.IxroRa.QV11.QMSAPI.ServiceStatuseStatusFlag Ping();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/Ping", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/PingResponse")]
        System.Threading.Tasks.Task<Engine.Navigator.IxroRa.QV11.QMSAPI.ServiceStatuseStatusFlag> PingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetKey", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetKeyResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/ANY/11/IQTService/GetKeyExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Engine.Navigator.IxroRa.QV11.QMSAPI.GetKeyResponse GetKey(Engine.Navigator.IxroRa.QV11.QMSAPI.GetKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetKey", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetKeyResponse")]
        System.Threading.Tasks.Task<Engine.Navigator.IxroRa.QV11.QMSAPI.GetKeyResponse> GetKeyAsync(Engine.Navigator.IxroRa.QV11.QMSAPI.GetKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetTimeLimitedRequestKey", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetTimeLimitedRequestKeyResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/ANY/11/IQTService/GetTimeLimitedRequestKeyExceptionFaul" +
            "t", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Engine.Navigator.IxroRa.QV11.QMSAPI.GetTimeLimitedRequestKeyResponse GetTimeLimitedRequestKey(Engine.Navigator.IxroRa.QV11.QMSAPI.GetTimeLimitedRequestKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetTimeLimitedRequestKey", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetTimeLimitedRequestKeyResponse")]
        System.Threading.Tasks.Task<Engine.Navigator.IxroRa.QV11.QMSAPI.GetTimeLimitedRequestKeyResponse> GetTimeLimitedRequestKeyAsync(Engine.Navigator.IxroRa.QV11.QMSAPI.GetTimeLimitedRequestKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetSystemInformation", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetSystemInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/ANY/11/IQTService/GetSystemInformationExceptionF" +
            "ault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Engine.Navigator.IxroRa.QV11.QMSAPI.GetSystemInformationResponse GetSystemInformation(Engine.Navigator.IxroRa.QV11.QMSAPI.GetSystemInformationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/ANY/11/IQTService/GetSystemInformation", ReplyAction="http://ws.lanrinix.com/ANY/11/IQTService/GetSystemInformationResponse")]
        System.Threading.Tasks.Task<Engine.Navigator.IxroRa.QV11.QMSAPI.GetSystemInformationResponse> GetSystemInformationAsync(Engine.Navigator.IxroRa.QV11.QMSAPI.GetSystemInformationRequest request);
    }
}
