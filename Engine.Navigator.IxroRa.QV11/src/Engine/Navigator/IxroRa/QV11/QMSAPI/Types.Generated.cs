namespace Engine.Navigator.IxroRa.QV11.QMSAPI {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CALConfiguration", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]

internal class CALConfiguration : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationDocumentCALs DocumentCALsField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationNamedCALs NamedCALsField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid QVSIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfigurationScope ScopeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationSessionCALs SessionCALsField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool UncappedField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationUsageCALs UsageCALsField;

        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationDocumentCALs DocumentCALs {
            get {
                return this.DocumentCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.DocumentCALsField, value) != true)) {
                    this.DocumentCALsField = value;
                    this.RaisePropertyChanged("DocumentCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationNamedCALs NamedCALs {
            get {
                return this.NamedCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.NamedCALsField, value) != true)) {
                    this.NamedCALsField = value;
                    this.RaisePropertyChanged("NamedCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid QVSID {
            get {
                return this.QVSIDField;
            }
            set {
                if ((this.QVSIDField.Equals(value) != true)) {
                    this.QVSIDField = value;
                    this.RaisePropertyChanged("QVSID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfigurationScope Scope {
            get {
                return this.ScopeField;
            }
            set {
                if ((this.ScopeField.Equals(value) != true)) {
                    this.ScopeField = value;
                    this.RaisePropertyChanged("Scope");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationSessionCALs SessionCALs {
            get {
                return this.SessionCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.SessionCALsField, value) != true)) {
                    this.SessionCALsField = value;
                    this.RaisePropertyChanged("SessionCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal bool Uncapped {
            get {
                return this.UncappedField;
            }
            set {
                if ((this.UncappedField.Equals(value) != true)) {
                    this.UncappedField = value;
                    this.RaisePropertyChanged("Uncapped");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.CALConfiguration.CALConfigurationUsageCALs UsageCALs {
            get {
                return this.UsageCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.UsageCALsField, value) != true)) {
                    this.UsageCALsField = value;
                    this.RaisePropertyChanged("UsageCALs");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);

            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);

            }
        }

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="CALConfiguration.CALConfigurationDocumentCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]

        internal class CALConfigurationDocumentCALs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

            [System.NonSerialized()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int AssignedField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int InLicenseField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int LimitField;

            private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Assigned {
                get {
                    return this.AssignedField;
                }
                set {
                    if ((this.AssignedField.Equals(value) != true)) {
                        this.AssignedField = value;
                        this.RaisePropertyChanged("Assigned");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int InLicense {
                get {
                    return this.InLicenseField;
                }
                set {
                    if ((this.InLicenseField.Equals(value) != true)) {
                        this.InLicenseField = value;
                        this.RaisePropertyChanged("InLicense");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Limit {
                get {
                    return this.LimitField;
                }
                set {
                    if ((this.LimitField.Equals(value) != true)) {
                        this.LimitField = value;
                        this.RaisePropertyChanged("Limit");
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
            }

            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="CALConfiguration.CALConfigurationNamedCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]

        internal class CALConfigurationNamedCALs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

            [System.NonSerialized()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool AllowDynamicAssignmentField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool AllowLicenseLeaseField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int AssignedField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL[] AssignedCALsField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.NamedCALIdentificationMode IdentificationModeField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int InLicenseField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.LeasedNamedCAL[] LeasedCALsField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int LimitField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL[] RemovedAssignedCALsField;

            private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal bool AllowDynamicAssignment {
                get {
                    return this.AllowDynamicAssignmentField;
                }
                set {
                    if ((this.AllowDynamicAssignmentField.Equals(value) != true)) {
                        this.AllowDynamicAssignmentField = value;
                        this.RaisePropertyChanged("AllowDynamicAssignment");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal bool AllowLicenseLease {
                get {
                    return this.AllowLicenseLeaseField;
                }
                set {
                    if ((this.AllowLicenseLeaseField.Equals(value) != true)) {
                        this.AllowLicenseLeaseField = value;
                        this.RaisePropertyChanged("AllowLicenseLease");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Assigned {
                get {
                    return this.AssignedField;
                }
                set {
                    if ((this.AssignedField.Equals(value) != true)) {
                        this.AssignedField = value;
                        this.RaisePropertyChanged("Assigned");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL[] AssignedCALs {
                get {
                    return this.AssignedCALsField;
                }
                set {
                    if ((object.ReferenceEquals(this.AssignedCALsField, value) != true)) {
                        this.AssignedCALsField = value;
                        this.RaisePropertyChanged("AssignedCALs");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.NamedCALIdentificationMode IdentificationMode {
                get {
                    return this.IdentificationModeField;
                }
                set {
                    if ((this.IdentificationModeField.Equals(value) != true)) {
                        this.IdentificationModeField = value;
                        this.RaisePropertyChanged("IdentificationMode");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int InLicense {
                get {
                    return this.InLicenseField;
                }
                set {
                    if ((this.InLicenseField.Equals(value) != true)) {
                        this.InLicenseField = value;
                        this.RaisePropertyChanged("InLicense");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.LeasedNamedCAL[] LeasedCALs {
                get {
                    return this.LeasedCALsField;
                }
                set {
                    if ((object.ReferenceEquals(this.LeasedCALsField, value) != true)) {
                        this.LeasedCALsField = value;
                        this.RaisePropertyChanged("LeasedCALs");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Limit {
                get {
                    return this.LimitField;
                }
                set {
                    if ((this.LimitField.Equals(value) != true)) {
                        this.LimitField = value;
                        this.RaisePropertyChanged("Limit");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL[] RemovedAssignedCALs {
                get {
                    return this.RemovedAssignedCALsField;
                }
                set {
                    if ((object.ReferenceEquals(this.RemovedAssignedCALsField, value) != true)) {
                        this.RemovedAssignedCALsField = value;
                        this.RaisePropertyChanged("RemovedAssignedCALs");
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
            }

            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="CALConfiguration.CALConfigurationSessionCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]

        internal class CALConfigurationSessionCALs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

            [System.NonSerialized()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedSessionCAL[] AssignedCALsField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int AvailableField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int InLicenseField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int LimitField;

            private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedSessionCAL[] AssignedCALs {
                get {
                    return this.AssignedCALsField;
                }
                set {
                    if ((object.ReferenceEquals(this.AssignedCALsField, value) != true)) {
                        this.AssignedCALsField = value;
                        this.RaisePropertyChanged("AssignedCALs");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Available {
                get {
                    return this.AvailableField;
                }
                set {
                    if ((this.AvailableField.Equals(value) != true)) {
                        this.AvailableField = value;
                        this.RaisePropertyChanged("Available");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int InLicense {
                get {
                    return this.InLicenseField;
                }
                set {
                    if ((this.InLicenseField.Equals(value) != true)) {
                        this.InLicenseField = value;
                        this.RaisePropertyChanged("InLicense");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Limit {
                get {
                    return this.LimitField;
                }
                set {
                    if ((this.LimitField.Equals(value) != true)) {
                        this.LimitField = value;
                        this.RaisePropertyChanged("Limit");
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
            }

            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="CALConfiguration.CALConfigurationUsageCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]

        internal class CALConfigurationUsageCALs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

            [System.NonSerialized()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedUsageCAL[] AssignedCALsField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int AvailableField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int InLicenseField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int LimitField;

            private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedUsageCAL[] AssignedCALs {
                get {
                    return this.AssignedCALsField;
                }
                set {
                    if ((object.ReferenceEquals(this.AssignedCALsField, value) != true)) {
                        this.AssignedCALsField = value;
                        this.RaisePropertyChanged("AssignedCALs");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Available {
                get {
                    return this.AvailableField;
                }
                set {
                    if ((this.AvailableField.Equals(value) != true)) {
                        this.AvailableField = value;
                        this.RaisePropertyChanged("Available");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int InLicense {
                get {
                    return this.InLicenseField;
                }
                set {
                    if ((this.InLicenseField.Equals(value) != true)) {
                        this.InLicenseField = value;
                        this.RaisePropertyChanged("InLicense");
                    }
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int Limit {
                get {
                    return this.LimitField;
                }
                set {
                    if ((this.LimitField.Equals(value) != true)) {
                        this.LimitField = value;
                        this.RaisePropertyChanged("Limit");
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                    do {
                        propertyChanged2 = propertyChanged;
                        System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                        propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                    }
                    while ((object)propertyChanged != (object)propertyChanged2);

                }
            }

            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AssignedSessionCAL", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]
    internal class AssignedSessionCAL : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LastUsedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MachineIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserNameField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.DateTime LastUsed {
            get {
                return this.LastUsedField;
            }
            set {
                if ((this.LastUsedField.Equals(value) != true)) {
                    this.LastUsedField = value;
                    this.RaisePropertyChanged("LastUsed");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string MachineID {
            get {
                return this.MachineIDField;
            }
            set {
                if ((object.ReferenceEquals(this.MachineIDField, value) != true)) {
                    this.MachineIDField = value;
                    this.RaisePropertyChanged("MachineID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string UserName {
            get {
                return this.UserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.UserNameField, value) != true)) {
                    this.UserNameField = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.CALs")]
    internal class UserCALs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedSessionCAL[] AssignedSessionCALsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedUsageCAL[] AssignedUsageCALsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.DocumentCAL[] DocumentCALsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.LeasedNamedCAL[] LeasedNamedCALsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL NamedCALField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedSessionCAL[] AssignedSessionCALs {
            get {
                return this.AssignedSessionCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.AssignedSessionCALsField, value) != true)) {
                    this.AssignedSessionCALsField = value;
                    this.RaisePropertyChanged("AssignedSessionCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedUsageCAL[] AssignedUsageCALs {
            get {
                return this.AssignedUsageCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.AssignedUsageCALsField, value) != true)) {
                    this.AssignedUsageCALsField = value;
                    this.RaisePropertyChanged("AssignedUsageCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.DocumentCAL[] DocumentCALs {
            get {
                return this.DocumentCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.DocumentCALsField, value) != true)) {
                    this.DocumentCALsField = value;
                    this.RaisePropertyChanged("DocumentCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.LeasedNamedCAL[] LeasedNamedCALs {
            get {
                return this.LeasedNamedCALsField;
            }
            set {
                if ((object.ReferenceEquals(this.LeasedNamedCALsField, value) != true)) {
                    this.LeasedNamedCALsField = value;
                    this.RaisePropertyChanged("LeasedNamedCALs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Engine.Navigator.IxroRa.QV11.QMSAPI.AssignedNamedCAL NamedCAL {
            get {
                return this.NamedCALField;
            }
            set {
                if ((object.ReferenceEquals(this.NamedCALField, value) != true)) {
                    this.NamedCALField = value;
                    this.RaisePropertyChanged("NamedCAL");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, propertyChanged3, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
