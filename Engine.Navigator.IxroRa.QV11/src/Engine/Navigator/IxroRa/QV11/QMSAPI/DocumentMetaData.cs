using System.ComponentModel;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Engine.Navigator.IxroRa.QV11.QMSAPI
{

    [Serializable]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DocumentMetaData", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [DebuggerStepThrough]
    internal class DocumentMetaData : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;
        [OptionalField]
        private DocumentMetaDataAuthorization AuthorizationField;
        [OptionalField]
        private DocumentMetaDataCollaboration CollaborationField;
        [OptionalField]
        private DocumentMetaDataDocumentInfo DocumentInfoField;
        [OptionalField]
        private DocumentMetaDataLicensing LicensingField;
        [OptionalField]
        private Guid QVSIDField;
        [OptionalField]
        private DocumentMetaDataScope ScopeField;
        [OptionalField]
        private DocumentMetaDataServer ServerField;
        [OptionalField]
        private DocumentNode UserDocumentField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        internal DocumentMetaDataAuthorization Authorization
        {
            get
            {
                return this.AuthorizationField;
            }
            set
            {
                if ((object.ReferenceEquals(this.AuthorizationField, value) != true))
                {
                    this.AuthorizationField = value;
                    this.RaisePropertyChanged("Authorization");
                }
            }
        }

        [DataMember]
        internal DocumentMetaDataCollaboration Collaboration
        {
            get
            {
                return this.CollaborationField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CollaborationField, value) != true))
                {
                    this.CollaborationField = value;
                    this.RaisePropertyChanged("Collaboration");
                }
            }
        }

        [DataMember]
        internal DocumentMetaDataDocumentInfo DocumentInfo
        {
            get
            {
                return this.DocumentInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DocumentInfoField, value) != true))
                {
                    this.DocumentInfoField = value;
                    this.RaisePropertyChanged("DocumentInfo");
                }
            }
        }

        [DataMember]
        internal DocumentMetaDataLicensing Licensing
        {
            get
            {
                return this.LicensingField;
            }
            set
            {
                if ((object.ReferenceEquals(this.LicensingField, value) != true))
                {
                    this.LicensingField = value;
                    this.RaisePropertyChanged("Licensing");
                }
            }
        }

        [DataMember]
        internal Guid QVSID
        {
            get
            {
                return this.QVSIDField;
            }
            set
            {
                if ((this.QVSIDField.Equals(value) != true))
                {
                    this.QVSIDField = value;
                    this.RaisePropertyChanged("QVSID");
                }
            }
        }

        [DataMember]
        internal DocumentMetaDataScope Scope
        {
            get
            {
                return this.ScopeField;
            }
            set
            {
                if ((this.ScopeField.Equals(value) != true))
                {
                    this.ScopeField = value;
                    this.RaisePropertyChanged("Scope");
                }
            }
        }

        [DataMember]
        internal DocumentMetaDataServer Server
        {
            get
            {
                return this.ServerField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ServerField, value) != true))
                {
                    this.ServerField = value;
                    this.RaisePropertyChanged("Server");
                }
            }
        }

        [DataMember]
        internal DocumentNode UserDocument
        {
            get
            {
                return this.UserDocumentField;
            }
            set
            {
                if ((object.ReferenceEquals(this.UserDocumentField, value) != true))
                {
                    this.UserDocumentField = value;
                    this.RaisePropertyChanged("UserDocument");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [Serializable]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentMetaData.DocumentMetaDataAuthorization", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [DebuggerStepThrough]
        internal class DocumentMetaDataAuthorization : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized]
            private ExtensionDataObject extensionDataField;
            [OptionalField]
            private DocumentAccessEntry[] AccessField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return this.extensionDataField;
                }
                set
                {
                    this.extensionDataField = value;
                }
            }

            [DataMember]
            internal DocumentAccessEntry[] Access
            {
                get
                {
                    return this.AccessField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.AccessField, value) != true))
                    {
                        this.AccessField = value;
                        this.RaisePropertyChanged("Access");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [Serializable]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentMetaData.DocumentMetaDataCollaboration", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [DebuggerStepThrough]
        internal class DocumentMetaDataCollaboration : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized]
            private ExtensionDataObject extensionDataField;
            [OptionalField]
            private DocumentCollaborationCreationMode CreationModeField;
            [OptionalField]
            private string[] CreatorUserNamesField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return this.extensionDataField;
                }
                set
                {
                    this.extensionDataField = value;
                }
            }

            [DataMember]
            internal DocumentCollaborationCreationMode CreationMode
            {
                get
                {
                    return this.CreationModeField;
                }
                set
                {
                    if ((this.CreationModeField.Equals(value) != true))
                    {
                        this.CreationModeField = value;
                        this.RaisePropertyChanged("CreationMode");
                    }
                }
            }

            [DataMember]
            internal string[] CreatorUserNames
            {
                get
                {
                    return this.CreatorUserNamesField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.CreatorUserNamesField, value) != true))
                    {
                        this.CreatorUserNamesField = value;
                        this.RaisePropertyChanged("CreatorUserNames");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [Serializable]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentMetaData.DocumentMetaDataDocumentInfo", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [DebuggerStepThrough]
        internal class DocumentMetaDataDocumentInfo : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized]
            private ExtensionDataObject extensionDataField;
            [OptionalField]
            private DocumentAttribute[] AttributesField;
            [OptionalField]
            private string CategoryField;
            [OptionalField]
            private string DescriptionField;
            [OptionalField]
            private string SourceNameField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return this.extensionDataField;
                }
                set
                {
                    this.extensionDataField = value;
                }
            }

            [DataMember]
            internal DocumentAttribute[] Attributes
            {
                get
                {
                    return this.AttributesField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.AttributesField, value) != true))
                    {
                        this.AttributesField = value;
                        this.RaisePropertyChanged("Attributes");
                    }
                }
            }

            [DataMember]
            internal string Category
            {
                get
                {
                    return this.CategoryField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.CategoryField, value) != true))
                    {
                        this.CategoryField = value;
                        this.RaisePropertyChanged("Category");
                    }
                }
            }

            [DataMember]
            internal string Description
            {
                get
                {
                    return this.DescriptionField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DescriptionField, value) != true))
                    {
                        this.DescriptionField = value;
                        this.RaisePropertyChanged("Description");
                    }
                }
            }

            [DataMember]
            internal string SourceName
            {
                get
                {
                    return this.SourceNameField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.SourceNameField, value) != true))
                    {
                        this.SourceNameField = value;
                        this.RaisePropertyChanged("SourceName");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [Serializable]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentMetaData.DocumentMetaDataLicensing", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [DebuggerStepThrough]
        internal class DocumentMetaDataLicensing : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized]
            private ExtensionDataObject extensionDataField;
            [OptionalField]
            private bool AllowDynamicCALAssignmentField;
            [OptionalField]
            private AssignedNamedCAL[] AssignedCALsField;
            [OptionalField]
            private int CALsAllocatedField;
            [OptionalField]
            private int CALsEmbeddedField;
            [OptionalField]
            private AssignedNamedCAL[] RemovedAssignedCALsField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return this.extensionDataField;
                }
                set
                {
                    this.extensionDataField = value;
                }
            }

            [DataMember]
            internal bool AllowDynamicCALAssignment
            {
                get
                {
                    return this.AllowDynamicCALAssignmentField;
                }
                set
                {
                    if ((this.AllowDynamicCALAssignmentField.Equals(value) != true))
                    {
                        this.AllowDynamicCALAssignmentField = value;
                        this.RaisePropertyChanged("AllowDynamicCALAssignment");
                    }
                }
            }

            [DataMember]
            internal AssignedNamedCAL[] AssignedCALs
            {
                get
                {
                    return this.AssignedCALsField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.AssignedCALsField, value) != true))
                    {
                        this.AssignedCALsField = value;
                        this.RaisePropertyChanged("AssignedCALs");
                    }
                }
            }

            [DataMember]
            internal int CALsAllocated
            {
                get
                {
                    return this.CALsAllocatedField;
                }
                set
                {
                    if ((this.CALsAllocatedField.Equals(value) != true))
                    {
                        this.CALsAllocatedField = value;
                        this.RaisePropertyChanged("CALsAllocated");
                    }
                }
            }

            [DataMember]
            internal int CALsEmbedded
            {
                get
                {
                    return this.CALsEmbeddedField;
                }
                set
                {
                    if ((this.CALsEmbeddedField.Equals(value) != true))
                    {
                        this.CALsEmbeddedField = value;
                        this.RaisePropertyChanged("CALsEmbedded");
                    }
                }
            }

            [DataMember]
            internal AssignedNamedCAL[] RemovedAssignedCALs
            {
                get
                {
                    return this.RemovedAssignedCALsField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.RemovedAssignedCALsField, value) != true))
                    {
                        this.RemovedAssignedCALsField = value;
                        this.RaisePropertyChanged("RemovedAssignedCALs");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [Serializable]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentMetaData.DocumentMetaDataServer", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [DebuggerStepThrough]
        internal class DocumentMetaDataServer : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized]
            private ExtensionDataObject extensionDataField;
            [OptionalField]
            private DocumentMetaDataServerAccess AccessField;
            [OptionalField]
            private DocumentMetaDataServerDocumentLoad[] DocumentLoadField;
            [OptionalField]
            private bool EnableAuditLoggingField;
            [OptionalField]
            private ServerDocumentLoadMode ServerDocumentLoadModeField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return this.extensionDataField;
                }
                set
                {
                    this.extensionDataField = value;
                }
            }

            [DataMember]
            internal DocumentMetaDataServerAccess Access
            {
                get
                {
                    return this.AccessField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.AccessField, value) != true))
                    {
                        this.AccessField = value;
                        this.RaisePropertyChanged("Access");
                    }
                }
            }

            [DataMember]
            internal DocumentMetaDataServerDocumentLoad[] DocumentLoad
            {
                get
                {
                    return this.DocumentLoadField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DocumentLoadField, value) != true))
                    {
                        this.DocumentLoadField = value;
                        this.RaisePropertyChanged("DocumentLoad");
                    }
                }
            }

            [DataMember]
            internal bool EnableAuditLogging
            {
                get
                {
                    return this.EnableAuditLoggingField;
                }
                set
                {
                    if ((this.EnableAuditLoggingField.Equals(value) != true))
                    {
                        this.EnableAuditLoggingField = value;
                        this.RaisePropertyChanged("EnableAuditLogging");
                    }
                }
            }

            [DataMember]
            internal ServerDocumentLoadMode ServerDocumentLoadMode
            {
                get
                {
                    return this.ServerDocumentLoadModeField;
                }
                set
                {
                    if ((this.ServerDocumentLoadModeField.Equals(value) != true))
                    {
                        this.ServerDocumentLoadModeField = value;
                        this.RaisePropertyChanged("ServerDocumentLoadMode");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            [Serializable]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentMetaData.DocumentMetaDataServer.DocumentMetaDataServerAccess", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            [DebuggerStepThrough]
            internal class DocumentMetaDataServerAccess : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized]
                private ExtensionDataObject extensionDataField;
                [OptionalField]
                private int DocumentTimeoutField;
                [OptionalField]
                private DocumentDownloadAccess DownloadField;
                [OptionalField]
                private string[] DownloadUsersField;
                [OptionalField]
                private bool EnableSessionCollaborationField;
                [OptionalField]
                private DocumentDownloadAccess ExportField;
                [OptionalField]
                private string[] ExportUsersField;
                [OptionalField]
                private uint MaxConcurrentSessionsField;
                [OptionalField]
                private DocumentAccessMethods MethodsField;
                [OptionalField]
                private int SessionTimeoutField;
                [OptionalField]
                private string ZeroFootprintClientURLField;

                public ExtensionDataObject ExtensionData
                {
                    get
                    {
                        return this.extensionDataField;
                    }
                    set
                    {
                        this.extensionDataField = value;
                    }
                }

                [DataMember]
                internal int DocumentTimeout
                {
                    get
                    {
                        return this.DocumentTimeoutField;
                    }
                    set
                    {
                        if ((this.DocumentTimeoutField.Equals(value) != true))
                        {
                            this.DocumentTimeoutField = value;
                            this.RaisePropertyChanged("DocumentTimeout");
                        }
                    }
                }

                [DataMember]
                internal DocumentDownloadAccess Download
                {
                    get
                    {
                        return this.DownloadField;
                    }
                    set
                    {
                        if ((this.DownloadField.Equals(value) != true))
                        {
                            this.DownloadField = value;
                            this.RaisePropertyChanged("Download");
                        }
                    }
                }

                [DataMember]
                internal string[] DownloadUsers
                {
                    get
                    {
                        return this.DownloadUsersField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.DownloadUsersField, value) != true))
                        {
                            this.DownloadUsersField = value;
                            this.RaisePropertyChanged("DownloadUsers");
                        }
                    }
                }

                [DataMember]
                internal bool EnableSessionCollaboration
                {
                    get
                    {
                        return this.EnableSessionCollaborationField;
                    }
                    set
                    {
                        if ((this.EnableSessionCollaborationField.Equals(value) != true))
                        {
                            this.EnableSessionCollaborationField = value;
                            this.RaisePropertyChanged("EnableSessionCollaboration");
                        }
                    }
                }

                [DataMember]
                internal DocumentDownloadAccess Export
                {
                    get
                    {
                        return this.ExportField;
                    }
                    set
                    {
                        if ((this.ExportField.Equals(value) != true))
                        {
                            this.ExportField = value;
                            this.RaisePropertyChanged("Export");
                        }
                    }
                }

                [DataMember]
                internal string[] ExportUsers
                {
                    get
                    {
                        return this.ExportUsersField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.ExportUsersField, value) != true))
                        {
                            this.ExportUsersField = value;
                            this.RaisePropertyChanged("ExportUsers");
                        }
                    }
                }

                [DataMember]
                internal uint MaxConcurrentSessions
                {
                    get
                    {
                        return this.MaxConcurrentSessionsField;
                    }
                    set
                    {
                        if ((this.MaxConcurrentSessionsField.Equals(value) != true))
                        {
                            this.MaxConcurrentSessionsField = value;
                            this.RaisePropertyChanged("MaxConcurrentSessions");
                        }
                    }
                }

                [DataMember]
                internal DocumentAccessMethods Methods
                {
                    get
                    {
                        return this.MethodsField;
                    }
                    set
                    {
                        if ((this.MethodsField.Equals(value) != true))
                        {
                            this.MethodsField = value;
                            this.RaisePropertyChanged("Methods");
                        }
                    }
                }

                [DataMember]
                internal int SessionTimeout
                {
                    get
                    {
                        return this.SessionTimeoutField;
                    }
                    set
                    {
                        if ((this.SessionTimeoutField.Equals(value) != true))
                        {
                            this.SessionTimeoutField = value;
                            this.RaisePropertyChanged("SessionTimeout");
                        }
                    }
                }

                [DataMember]
                internal string ZeroFootprintClientURL
                {
                    get
                    {
                        return this.ZeroFootprintClientURLField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.ZeroFootprintClientURLField, value) != true))
                        {
                            this.ZeroFootprintClientURLField = value;
                            this.RaisePropertyChanged("ZeroFootprintClientURL");
                        }
                    }
                }

                public event PropertyChangedEventHandler PropertyChanged;

                protected void RaisePropertyChanged(string propertyName)
                {
                    PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                    if ((propertyChanged != null))
                    {
                        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
            }

            [Serializable]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentMetaData.DocumentMetaDataServer.DocumentMetaDataServerDocumentLoad", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            [DebuggerStepThrough]
            internal class DocumentMetaDataServerDocumentLoad : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized]
                private ExtensionDataObject extensionDataField;
                [OptionalField]
                private DocumentLoadMode ModeField;
                [OptionalField]
                private Guid IxroRaServerClusterNodeIdField;

                public ExtensionDataObject ExtensionData
                {
                    get
                    {
                        return this.extensionDataField;
                    }
                    set
                    {
                        this.extensionDataField = value;
                    }
                }

                [DataMember]
                internal DocumentLoadMode Mode
                {
                    get
                    {
                        return this.ModeField;
                    }
                    set
                    {
                        if ((this.ModeField.Equals(value) != true))
                        {
                            this.ModeField = value;
                            this.RaisePropertyChanged("Mode");
                        }
                    }
                }

                [DataMember]
                internal Guid IxroRaServerClusterNodeId
                {
                    get
                    {
                        return this.IxroRaServerClusterNodeIdField;
                    }
                    set
                    {
                        if ((this.IxroRaServerClusterNodeIdField.Equals(value) != true))
                        {
                            this.IxroRaServerClusterNodeIdField = value;
                            this.RaisePropertyChanged("IxroRaServerClusterNodeId");
                        }
                    }
                }

                public event PropertyChangedEventHandler PropertyChanged;

                protected void RaisePropertyChanged(string propertyName)
                {
                    PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                    if ((propertyChanged != null))
                    {
                        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
            }
        }
    }
}
