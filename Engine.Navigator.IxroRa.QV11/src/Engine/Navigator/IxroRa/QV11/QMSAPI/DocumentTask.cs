using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Engine.Navigator.IxroRa.QV11.QMSAPI
{
    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DocumentTask", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentTask : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized()]
        private ExtensionDataObject extensionDataField;

        [OptionalField()]
        private TaskDistribute DistributeField;

        [OptionalField()]
        private DocumentNode DocumentField;

        [OptionalField()]
        private TaskDocumentInfo DocumentInfoField;

        [OptionalField()]
        private TaskGeneral GeneralField;

        [OptionalField()]
        private Guid IDField;

        [OptionalField()]
        private Guid QDSIDField;

        [OptionalField()]
        private TaskReduce ReduceField;

        [OptionalField()]
        private TaskReload ReloadField;

        [OptionalField()]
        private DocumentTaskScope ScopeField;

        [OptionalField()]
        private TaskServer ServerField;

        [OptionalField()]
        private TaskTriggering TriggeringField;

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

        [DataMember()]
        internal TaskDistribute Distribute
        {
            get
            {
                return this.DistributeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DistributeField, value) != true))
                {
                    this.DistributeField = value;
                    this.RaisePropertyChanged("Distribute");
                }
            }
        }

        [DataMember()]
        internal DocumentNode Document
        {
            get
            {
                return this.DocumentField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DocumentField, value) != true))
                {
                    this.DocumentField = value;
                    this.RaisePropertyChanged("Document");
                }
            }
        }

        [DataMember()]
        internal TaskDocumentInfo DocumentInfo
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

        [DataMember()]
        internal TaskGeneral General
        {
            get
            {
                return this.GeneralField;
            }
            set
            {
                if ((object.ReferenceEquals(this.GeneralField, value) != true))
                {
                    this.GeneralField = value;
                    this.RaisePropertyChanged("General");
                }
            }
        }

        [DataMember()]
        internal Guid ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                if ((this.IDField.Equals(value) != true))
                {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }

        [DataMember()]
        internal Guid QDSID
        {
            get
            {
                return this.QDSIDField;
            }
            set
            {
                if ((this.QDSIDField.Equals(value) != true))
                {
                    this.QDSIDField = value;
                    this.RaisePropertyChanged("QDSID");
                }
            }
        }

        [DataMember()]
        internal TaskReduce Reduce
        {
            get
            {
                return this.ReduceField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ReduceField, value) != true))
                {
                    this.ReduceField = value;
                    this.RaisePropertyChanged("Reduce");
                }
            }
        }

        [DataMember()]
        internal TaskReload Reload
        {
            get
            {
                return this.ReloadField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ReloadField, value) != true))
                {
                    this.ReloadField = value;
                    this.RaisePropertyChanged("Reload");
                }
            }
        }

        [DataMember()]
        internal DocumentTaskScope Scope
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

        [DataMember()]
        internal TaskServer Server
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

        [DataMember()]
        internal TaskTriggering Triggering
        {
            get
            {
                return this.TriggeringField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TriggeringField, value) != true))
                {
                    this.TriggeringField = value;
                    this.RaisePropertyChanged("Triggering");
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

        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskDistribute", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskDistribute : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private TaskDistributeDynamic DynamicField;
        
            [OptionalField()]
            private TaskDistributeNotification NotificationField;
        
            [OptionalField()]
            private TaskDistributeOutput OutputField;
        
            [OptionalField()]
            private TaskDistributeStatic StaticField;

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

            [DataMember()]
            internal TaskDistributeDynamic Dynamic
            {
                get
                {
                    return this.DynamicField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DynamicField, value) != true))
                    {
                        this.DynamicField = value;
                        this.RaisePropertyChanged("Dynamic");
                    }
                }
            }

            [DataMember()]
            internal TaskDistributeNotification Notification
            {
                get
                {
                    return this.NotificationField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.NotificationField, value) != true))
                    {
                        this.NotificationField = value;
                        this.RaisePropertyChanged("Notification");
                    }
                }
            }

            [DataMember()]
            internal TaskDistributeOutput Output
            {
                get
                {
                    return this.OutputField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.OutputField, value) != true))
                    {
                        this.OutputField = value;
                        this.RaisePropertyChanged("Output");
                    }
                }
            }

            [DataMember()]
            internal TaskDistributeStatic Static
            {
                get
                {
                    return this.StaticField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.StaticField, value) != true))
                    {
                        this.StaticField = value;
                        this.RaisePropertyChanged("Static");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskDistribute.TaskDistributeDynamic", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskDistributeDynamic : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private TaskDistributionDestination[] DestinationsField;
        
                [OptionalField()]
                private string FieldNameField;
        
                [OptionalField()]
                private UserIdentityValueType IdentityTypeField;
        
                [OptionalField()]
                private bool ValidateEmailsField;
        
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
        
                [DataMember()]
                internal TaskDistributionDestination[] Destinations
                {
                    get
                    {
                        return this.DestinationsField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.DestinationsField, value) != true))
                        {
                            this.DestinationsField = value;
                            this.RaisePropertyChanged("Destinations");
                        }
                    }
                }
        
                [DataMember()]
                internal string FieldName
                {
                    get
                    {
                        return this.FieldNameField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.FieldNameField, value) != true))
                        {
                            this.FieldNameField = value;
                            this.RaisePropertyChanged("FieldName");
                        }
                    }
                }
        
                [DataMember()]
                internal UserIdentityValueType IdentityType
                {
                    get
                    {
                        return this.IdentityTypeField;
                    }
                    set
                    {
                        if ((this.IdentityTypeField.Equals(value) != true))
                        {
                            this.IdentityTypeField = value;
                            this.RaisePropertyChanged("IdentityType");
                        }
                    }
                }
        
                [DataMember()]
                internal bool ValidateEmails
                {
                    get
                    {
                        return this.ValidateEmailsField;
                    }
                    set
                    {
                        if ((this.ValidateEmailsField.Equals(value) != true))
                        {
                            this.ValidateEmailsField = value;
                            this.RaisePropertyChanged("ValidateEmails");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskDistribute.TaskDistributeNotification", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskDistributeNotification : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private bool SendNotificationEmailField;
        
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
        
                [DataMember()]
                internal bool SendNotificationEmail
                {
                    get
                    {
                        return this.SendNotificationEmailField;
                    }
                    set
                    {
                        if ((this.SendNotificationEmailField.Equals(value) != true))
                        {
                            this.SendNotificationEmailField = value;
                            this.RaisePropertyChanged("SendNotificationEmail");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskDistribute.TaskDistributeOutput", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskDistributeOutput : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private TaskDistributeOutputPDF PDFField;
        
                [OptionalField()]
                private TaskDistributionOutputType TypeField;
        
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
        
                [DataMember()]
                internal TaskDistributeOutputPDF PDF
                {
                    get
                    {
                        return this.PDFField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.PDFField, value) != true))
                        {
                            this.PDFField = value;
                            this.RaisePropertyChanged("PDF");
                        }
                    }
                }
        
                [DataMember()]
                internal TaskDistributionOutputType Type
                {
                    get
                    {
                        return this.TypeField;
                    }
                    set
                    {
                        if ((this.TypeField.Equals(value) != true))
                        {
                            this.TypeField = value;
                            this.RaisePropertyChanged("Type");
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

                [Serializable()]
                [DebuggerStepThrough()]
                [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
                [DataContract(Name = "DocumentTask.TaskDistribute.TaskDistributeOutput.TaskDistributeOutputPDF", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
                internal class TaskDistributeOutputPDF : IExtensibleDataObject, INotifyPropertyChanged
                {
                    [NonSerialized()]
                    private ExtensionDataObject extensionDataField;
            
                    [OptionalField()]
                    private string ReportIDField;
            
                    [OptionalField()]
                    private string ReportNameField;
            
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
            
                    [DataMember()]
                    internal string ReportID
                    {
                        get
                        {
                            return this.ReportIDField;
                        }
                        set
                        {
                            if ((object.ReferenceEquals(this.ReportIDField, value) != true))
                            {
                                this.ReportIDField = value;
                                this.RaisePropertyChanged("ReportID");
                            }
                        }
                    }
            
                    [DataMember()]
                    internal string ReportName
                    {
                        get
                        {
                            return this.ReportNameField;
                        }
                        set
                        {
                            if ((object.ReferenceEquals(this.ReportNameField, value) != true))
                            {
                                this.ReportNameField = value;
                                this.RaisePropertyChanged("ReportName");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskDistribute.TaskDistributeStatic", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskDistributeStatic : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private TaskDistributionEntry[] DistributionEntriesField;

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
            
                [DataMember()]
                internal TaskDistributionEntry[] DistributionEntries
                {
                    get
                    {
                        return this.DistributionEntriesField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.DistributionEntriesField, value) != true))
                        {
                            this.DistributionEntriesField = value;
                            this.RaisePropertyChanged("DistributionEntries");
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

        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskDocumentInfo", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskDocumentInfo : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private DocumentAttribute[] AttributesField;
        
            [OptionalField()]
            private string CategoryField;
        
            [OptionalField()]
            private string DescriptionField;
        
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
        
            [DataMember()]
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
        
            [DataMember()]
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
        
            [DataMember()]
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

        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskGeneral", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskGeneral : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private bool EnabledField;
        
            [OptionalField()]
            private string TaskDescriptionField;
        
            [OptionalField()]
            private string TaskNameField;
        
            [OptionalField()]
            private TaskWizardTrack TaskWizardTrackField;
        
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
        
            [DataMember()]
            internal bool Enabled
            {
                get
                {
                    return this.EnabledField;
                }
                set
                {
                    if ((this.EnabledField.Equals(value) != true))
                    {
                        this.EnabledField = value;
                        this.RaisePropertyChanged("Enabled");
                    }
                }
            }
        
            [DataMember()]
            internal string TaskDescription
            {
                get
                {
                    return this.TaskDescriptionField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.TaskDescriptionField, value) != true))
                    {
                        this.TaskDescriptionField = value;
                        this.RaisePropertyChanged("TaskDescription");
                    }
                }
            }
        
            [DataMember()]
            internal string TaskName
            {
                get
                {
                    return this.TaskNameField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.TaskNameField, value) != true))
                    {
                        this.TaskNameField = value;
                        this.RaisePropertyChanged("TaskName");
                    }
                }
            }
        
            [DataMember()]
            internal TaskWizardTrack TaskWizardTrack
            {
                get
                {
                    return this.TaskWizardTrackField;
                }
                set
                {
                    if ((this.TaskWizardTrackField.Equals(value) != true))
                    {
                        this.TaskWizardTrackField = value;
                        this.RaisePropertyChanged("TaskWizardTrack");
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
        
        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskReduce", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskReduce : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private string DocumentNameTemplateField;
        
            [OptionalField()]
            private TaskReduceDynamic DynamicField;
        
            [OptionalField()]
            private TaskReduceStatic StaticField;
        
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
        
            [DataMember()]
            internal string DocumentNameTemplate
            {
                get
                {
                    return this.DocumentNameTemplateField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DocumentNameTemplateField, value) != true))
                    {
                        this.DocumentNameTemplateField = value;
                        this.RaisePropertyChanged("DocumentNameTemplate");
                    }
                }
            }
        
            [DataMember()]
            internal TaskReduceDynamic Dynamic
            {
                get
                {
                    return this.DynamicField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DynamicField, value) != true))
                    {
                        this.DynamicField = value;
                        this.RaisePropertyChanged("Dynamic");
                    }
                }
            }
        
            [DataMember()]
            internal TaskReduceStatic Static
            {
                get
                {
                    return this.StaticField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.StaticField, value) != true))
                    {
                        this.StaticField = value;
                        this.RaisePropertyChanged("Static");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskReduce.TaskReduceDynamic", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskReduceDynamic : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private string FieldNameField;
        
                [OptionalField()]
                private TaskReductionType TypeField;
        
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

                [DataMember()]
                internal string FieldName
                {
                    get
                    {
                        return this.FieldNameField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.FieldNameField, value) != true))
                        {
                            this.FieldNameField = value;
                            this.RaisePropertyChanged("FieldName");
                        }
                    }
                }
        
                [DataMember()]
                internal TaskReductionType Type
                {
                    get
                    {
                        return this.TypeField;
                    }
                    set
                    {
                        if ((this.TypeField.Equals(value) != true))
                        {
                            this.TypeField = value;
                            this.RaisePropertyChanged("Type");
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskReduce.TaskReduceStatic", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskReduceStatic : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;

                [OptionalField()]
                private TaskReduction[] ReductionsField;
            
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
            
                [DataMember()]
                internal TaskReduction[] Reductions
                {
                    get
                    {
                        return this.ReductionsField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.ReductionsField, value) != true))
                        {
                            this.ReductionsField = value;
                            this.RaisePropertyChanged("Reductions");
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
    
        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskReload", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskReload : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private TaskReloadMode ModeField;
        
            [OptionalField()]
            private string ScriptParameterNameField;
        
            [OptionalField()]
            private string ScriptParameterValueField;
        
            [OptionalField()]
            private string ScriptParameterValueField1Field;
        
            [OptionalField()]
            private QDSSectionAccessMode SectionAccessModeField;
        
            [OptionalField()]
            private string SectionAccessPasswordField;
        
            [OptionalField()]
            private string SectionAccessUserNameField;
        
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
        
            [DataMember()]
            internal TaskReloadMode Mode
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
        
            [DataMember()]
            internal string ScriptParameterName
            {
                get
                {
                    return this.ScriptParameterNameField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.ScriptParameterNameField, value) != true))
                    {
                        this.ScriptParameterNameField = value;
                        this.RaisePropertyChanged("ScriptParameterName");
                    }
                }
            }
        
            [DataMember()]
            internal string ScriptParameterValue
            {
                get
                {
                    return this.ScriptParameterValueField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.ScriptParameterValueField, value) != true))
                    {
                        this.ScriptParameterValueField = value;
                        this.RaisePropertyChanged("ScriptParameterValue");
                    }
                }
            }
        
            [DataMember(Name = "ScriptParameterValueField")]
            internal string ScriptParameterValueField1
            {
                get
                {
                    return this.ScriptParameterValueField1Field;
                }
                set
                {
                    if ((object.ReferenceEquals(this.ScriptParameterValueField1Field, value) != true))
                    {
                        this.ScriptParameterValueField1Field = value;
                        this.RaisePropertyChanged("ScriptParameterValueField1");
                    }
                }
            }
        
            [DataMember()]
            internal QDSSectionAccessMode SectionAccessMode
            {
                get
                {
                    return this.SectionAccessModeField;
                }
                set
                {
                    if ((this.SectionAccessModeField.Equals(value) != true))
                    {
                        this.SectionAccessModeField = value;
                        this.RaisePropertyChanged("SectionAccessMode");
                    }
                }
            }
        
            [DataMember()]
            internal string SectionAccessPassword
            {
                get
                {
                    return this.SectionAccessPasswordField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.SectionAccessPasswordField, value) != true))
                    {
                        this.SectionAccessPasswordField = value;
                        this.RaisePropertyChanged("SectionAccessPassword");
                    }
                }
            }
        
            [DataMember()]
            internal string SectionAccessUserName
            {
                get
                {
                    return this.SectionAccessUserNameField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.SectionAccessUserNameField, value) != true))
                    {
                        this.SectionAccessUserNameField = value;
                        this.RaisePropertyChanged("SectionAccessUserName");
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

        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskServer", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskServer : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private TaskServerAccess AccessField;
        
            [OptionalField()]
            private TaskServerCollaboration CollaborationField;
        
            [OptionalField()]
            private TaskServerDocumentLoading DocumentLoadingField;
        
            [OptionalField()]
            private bool EnableAuditLoggingField;
        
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
        
            [DataMember()]
            internal TaskServerAccess Access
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
        
            [DataMember()]
            internal TaskServerCollaboration Collaboration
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
        
            [DataMember()]
            internal TaskServerDocumentLoading DocumentLoading
            {
                get
                {
                    return this.DocumentLoadingField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.DocumentLoadingField, value) != true))
                    {
                        this.DocumentLoadingField = value;
                        this.RaisePropertyChanged("DocumentLoading");
                    }
                }
            }
        
            [DataMember()]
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

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskServer.TaskServerAccess", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskServerAccess : IExtensibleDataObject, INotifyPropertyChanged
            {

                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
            
                [OptionalField()]
                private int DocumentTimeoutField;
            
                [OptionalField()]
                private DocumentDownloadAccess DownloadField;
            
                [OptionalField()]
                private string[] DownloadUsersField;
            
                [OptionalField()]
                private bool EnableSessionCollaborationField;
            
                [OptionalField()]
                private DocumentDownloadAccess ExportField;
            
                [OptionalField()]
                private string[] ExportUsersField;
            
                [OptionalField()]
                private uint MaxConcurrentSessionsField;
            
                [OptionalField()]
                private DocumentAccessMethods MethodsField;
            
                [OptionalField()]
                private int SessionTimeoutField;
            
                [OptionalField()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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
            
                [DataMember()]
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

            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskServer.TaskServerCollaboration", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskServerCollaboration : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private DocumentCollaborationCreationMode CreationModeField;
        
                [OptionalField()]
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
        
                [DataMember()]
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
        
                [DataMember()]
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
        
            [Serializable()]
            [DebuggerStepThrough()]
            [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
            [DataContract(Name = "DocumentTask.TaskServer.TaskServerDocumentLoading", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
            internal class TaskServerDocumentLoading : IExtensibleDataObject, INotifyPropertyChanged
            {
                [NonSerialized()]
                private ExtensionDataObject extensionDataField;
        
                [OptionalField()]
                private TaskServerDocumentLoadServerSetting[] ServerSettingsField;
        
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
        
                [DataMember()]
                internal TaskServerDocumentLoadServerSetting[] ServerSettings
                {
                    get
                    {
                        return this.ServerSettingsField;
                    }
                    set
                    {
                        if ((object.ReferenceEquals(this.ServerSettingsField, value) != true))
                        {
                            this.ServerSettingsField = value;
                            this.RaisePropertyChanged("ServerSettings");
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

                [Serializable()]
                [DebuggerStepThrough()]
                [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
                [DataContract(Name = "DocumentTask.TaskServer.TaskServerDocumentLoading.TaskServerDocumentLoadServerSetting", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
                internal class TaskServerDocumentLoadServerSetting : IExtensibleDataObject, INotifyPropertyChanged
                {
                    [NonSerialized()]
                    private ExtensionDataObject extensionDataField;

                    [OptionalField()]
                    private TaskDocumentLoadClusterSetting[] ClusterSettingsField;
            
                    [OptionalField()]
                    private ServerDocumentLoadMode ModeField;
            
                    [OptionalField()]
                    private Guid IxroRaServerIdField;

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

                    [DataMember()]
                    internal TaskDocumentLoadClusterSetting[] ClusterSettings
                    {
                        get
                        {
                            return this.ClusterSettingsField;
                        }
                        set
                        {
                            if ((object.ReferenceEquals(this.ClusterSettingsField, value) != true))
                            {
                                this.ClusterSettingsField = value;
                                this.RaisePropertyChanged("ClusterSettings");
                            }
                        }
                    }

                    [DataMember()]
                    internal ServerDocumentLoadMode Mode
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

                    [DataMember()]
                    internal Guid IxroRaServerId
                    {
                        get
                        {
                            return this.IxroRaServerIdField;
                        }
                        set
                        {
                            if ((this.IxroRaServerIdField.Equals(value) != true))
                            {
                                this.IxroRaServerIdField = value;
                                this.RaisePropertyChanged("IxroRaServerId");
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

                    [Serializable()]
                    [DebuggerStepThrough()]
                    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
                    [DataContract(Name = "DocumentTask.TaskServer.TaskServerDocumentLoading.TaskServerDocumentLoadServerSetting.TaskDocumentLoadClusterSetting", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
                    internal class TaskDocumentLoadClusterSetting : IExtensibleDataObject, INotifyPropertyChanged
                    {
                        [NonSerialized()]
                        private ExtensionDataObject extensionDataField;

                        [OptionalField()]
                        private DocumentLoadMode ModeField;
            
                        [OptionalField()]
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
            
                        [DataMember()]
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
            
                        [DataMember()]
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
    
        [Serializable()]
        [DebuggerStepThrough()]
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DataContract(Name = "DocumentTask.TaskTriggering", Namespace = "http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class TaskTriggering : IExtensibleDataObject, INotifyPropertyChanged
        {
            [NonSerialized()]
            private ExtensionDataObject extensionDataField;
        
            [OptionalField()]
            private uint ExecutionAttemptsField;
        
            [OptionalField()]
            private uint ExecutionTimeoutField;
        
            [OptionalField()]
            private TaskInfo[] TaskDependenciesField;
        
            [OptionalField()]
            private Trigger[] TriggersField;
        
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
        
            [DataMember()]
            internal uint ExecutionAttempts
            {
                get
                {
                    return this.ExecutionAttemptsField;
                }
                set
                {
                    if ((this.ExecutionAttemptsField.Equals(value) != true))
                    {
                        this.ExecutionAttemptsField = value;
                        this.RaisePropertyChanged("ExecutionAttempts");
                    }
                }
            }
        
            [DataMember()]
            internal uint ExecutionTimeout
            {
                get
                {
                    return this.ExecutionTimeoutField;
                }
                set
                {
                    if ((this.ExecutionTimeoutField.Equals(value) != true))
                    {
                        this.ExecutionTimeoutField = value;
                        this.RaisePropertyChanged("ExecutionTimeout");
                    }
                }
            }
        
            [DataMember()]
            internal TaskInfo[] TaskDependencies
            {
                get
                {
                    return this.TaskDependenciesField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.TaskDependenciesField, value) != true))
                    {
                        this.TaskDependenciesField = value;
                        this.RaisePropertyChanged("TaskDependencies");
                    }
                }
            }
        
            [DataMember()]
            internal Trigger[] Triggers
            {
                get
                {
                    return this.TriggersField;
                }
                set
                {
                    if ((object.ReferenceEquals(this.TriggersField, value) != true))
                    {
                        this.TriggersField = value;
                        this.RaisePropertyChanged("Triggers");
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
#pragma warning restore 1591
