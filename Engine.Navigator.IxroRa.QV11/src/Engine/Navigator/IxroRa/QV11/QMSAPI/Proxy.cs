#pragma warning disable 1591

namespace Engine.Navigator.IxroRa.QV11.QMSAPI {
    
    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusFilter", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [global::System.SerializableAttribute()]
    internal class TaskStatusFilter : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Holds XML elements the serializer read but this contract does not declare, so they are
        /// written back when the same object is serialized again. NonSerialized keeps this field
        /// out of the runtime serialization that the Serializable attribute enables.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets runtime deserialization accept a stream that lacks this field,
        /// leaving it at its default, and the same holds for every field marked this way below. An
        /// unset array or string stays null.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] CategoriesField;

        /// <summary>
        /// Stored as its own type rather than a flag. Its setter compares with Equals rather than
        /// by reference.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private EnabledState EnabledStateField;

        /// <summary>
        /// Typed as the subclass rather than the base Interval, so this member carries the
        /// IncludeNever flag along with From and To.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusFilter.LastExecutionInterval LastExecutionField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Guid[] QDSIdsField;
        
        /// <summary>
        /// Typed as the ScheduleInterval subclass, so this member carries four include flags as
        /// well as the inherited date range.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusFilter.ScheduleInterval ScheduleField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Guid[] TaskIdsField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TaskNameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusValue[] TaskStatusesField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskType[] TaskTypesField;

        /// <summary>
        /// Read and written by the DataContractSerializer through IExtensibleDataObject. It is
        /// hidden from property browsers, and it has no change check, so assigning it never raises
        /// PropertyChanged.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal string[] Categories {
            get {
                return this.CategoriesField;
            }
            set {
                // The comparison is by reference. Assigning a new array with the same contents
                // still raises the event, while changing elements inside the stored array raises
                // nothing. The array itself is kept, not copied, so later edits by the caller show
                // through this property.
                if ((object.ReferenceEquals(this.CategoriesField, value) != true)) {
                    this.CategoriesField = value;
                    this.RaisePropertyChanged("Categories");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal EnabledState EnabledState {
            get {
                return this.EnabledStateField;
            }
            set {
                // Compared with Equals instead of by reference. Assigning the value already held
                // raises no event.
                if ((this.EnabledStateField.Equals(value) != true)) {
                    this.EnabledStateField = value;
                    this.RaisePropertyChanged("EnabledState");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusFilter.LastExecutionInterval LastExecution {
            get {
                return this.LastExecutionField;
            }
            set {
                // Replacing the interval object raises LastExecution here. Changing From, To or
                // IncludeNever on the object already held raises only that object's own
                // PropertyChanged, never this filter's.
                if ((object.ReferenceEquals(this.LastExecutionField, value) != true)) {
                    this.LastExecutionField = value;
                    this.RaisePropertyChanged("LastExecution");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal global::System.Guid[] QDSIds {
            get {
                return this.QDSIdsField;
            }
            set {
                // Same reference rule as Categories. Assigning null when the field is already null
                // counts as no change, because two nulls are reference-equal.
                if ((object.ReferenceEquals(this.QDSIdsField, value) != true)) {
                    this.QDSIdsField = value;
                    this.RaisePropertyChanged("QDSIds");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusFilter.ScheduleInterval Schedule {
            get {
                return this.ScheduleField;
            }
            set {
                // Like LastExecution, only a new ScheduleInterval instance is reported here. Edits
                // to the held instance's flags are not forwarded to listeners on the filter.
                if ((object.ReferenceEquals(this.ScheduleField, value) != true)) {
                    this.ScheduleField = value;
                    this.RaisePropertyChanged("Schedule");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal global::System.Guid[] TaskIds {
            get {
                return this.TaskIdsField;
            }
            set {
                if ((object.ReferenceEquals(this.TaskIdsField, value) != true)) {
                    this.TaskIdsField = value;
                    this.RaisePropertyChanged("TaskIds");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal string TaskName {
            get {
                return this.TaskNameField;
            }
            set {
                // Strings are compared by reference too. An equal string held in a different
                // instance counts as a change and raises the event, while two nulls count as
                // equal.
                if ((object.ReferenceEquals(this.TaskNameField, value) != true)) {
                    this.TaskNameField = value;
                    this.RaisePropertyChanged("TaskName");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusValue[] TaskStatuses {
            get {
                return this.TaskStatusesField;
            }
            set {
                if ((object.ReferenceEquals(this.TaskStatusesField, value) != true)) {
                    this.TaskStatusesField = value;
                    this.RaisePropertyChanged("TaskStatuses");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskType[] TaskTypes {
            get {
                return this.TaskTypesField;
            }
            set {
                // Same reference rule as the other array members. Reassigning the very array
                // already stored raises nothing, even after its elements were changed.
                if ((object.ReferenceEquals(this.TaskTypesField, value) != true)) {
                    this.TaskTypesField = value;
                    this.RaisePropertyChanged("TaskTypes");
                }
            }
        }
        
        /// <summary>
        /// Listeners registered here hear the property name string each setter passes in. Renaming
        /// a property without changing its literal would send listeners the old name.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // The delegate is copied into a local before the null check. A subscriber removed on
            // another thread between the check and the call therefore cannot leave a null delegate
            // to invoke.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                // Handlers run synchronously inside the setter after the field has been updated,
                // so a handler that reads the property sees the new value. An exception thrown by
                // a handler propagates out of the setter, and the new value stays assigned.
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <remarks/>
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(TaskStatusFilter.ScheduleInterval))]
        [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(TaskStatusFilter.LastExecutionInterval))]
        [global::System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusFilter.Interval", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [global::System.SerializableAttribute()]
        internal class Interval : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
            
            /// <summary>
            /// Base date range for both filter intervals. The KnownType attributes let the
            /// serializer accept either subclass wherever this base type appears. The subclasses
            /// report their own flag changes through this class's protected RaisePropertyChanged
            /// and its PropertyChanged event.
            /// </summary>
            [global::System.NonSerializedAttribute()]
            private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            /// <summary>
            /// From and To are independent values, and either may be set without the other. A
            /// DateTime never assigned keeps DateTime.MinValue.
            /// </summary>
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime FromField;
            
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime ToField;
            
            /// <remarks/>
            public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime From {
                get {
                    return this.FromField;
                }
                set {
                    // DateTime.Equals compares ticks only. Setting a value with the same ticks but
                    // a different Kind counts as no change, raises nothing and keeps the old Kind.
                    if ((this.FromField.Equals(value) != true)) {
                        this.FromField = value;
                        this.RaisePropertyChanged("From");
                    }
                }
            }
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime To {
                get {
                    return this.ToField;
                }
                set {
                    // Same tick comparison as From. For example, assigning To twice with the same
                    // local time raises the event once, on the first assignment.
                    if ((this.ToField.Equals(value) != true)) {
                        this.ToField = value;
                        this.RaisePropertyChanged("To");
                    }
                }
            }
            
            public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            
            /// <summary>
            /// Same local-copy pattern as the outer filter's method. Because the subclasses call
            /// this inherited method, listeners on an interval also receive the IncludeNever and
            /// IncludeOn names.
            /// </summary>
            protected void RaisePropertyChanged(string propertyName) {
                global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <remarks/>
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [global::System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusFilter.LastExecutionInterval", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [global::System.SerializableAttribute()]
        internal class LastExecutionInterval : TaskStatusFilter.Interval {
            
            /// <summary>
            /// Adds one flag to the inherited range. A subscription to PropertyChanged on this
            /// object reports From, To and IncludeNever alike, since they all share the base event.
            /// </summary>
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IncludeNeverField;

            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal bool IncludeNever {
                get {
                    return this.IncludeNeverField;
                }
                set {
                    // A bool setter only raises on an actual flip. Setting false, true, true,
                    // false in sequence raises two events, because the repeated true is skipped.
                    if ((this.IncludeNeverField.Equals(value) != true)) {
                        this.IncludeNeverField = value;
                        this.RaisePropertyChanged("IncludeNever");
                    }
                }
            }
        }

        /// <remarks/>
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [global::System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusFilter.ScheduleInterval", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        [global::System.SerializableAttribute()]
        internal class ScheduleInterval : TaskStatusFilter.Interval {
            
            /// <summary>
            /// Adds four independent flags to the inherited range. Each flag starts false, is
            /// serialized as its own member and does not affect the other flags or From and To.
            /// </summary>
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IncludeNotScheduledField;
            
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IncludeOnEventField;
            
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IncludeOnExternalEventField;
            
            [global::System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IncludeOnMultipleEventsField;
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal bool IncludeNotScheduled {
                get {
                    return this.IncludeNotScheduledField;
                }
                set {
                    // Same flip-only rule as IncludeNever. Each of the four flags below raises
                    // under its own property name through the inherited method.
                    if ((this.IncludeNotScheduledField.Equals(value) != true)) {
                        this.IncludeNotScheduledField = value;
                        this.RaisePropertyChanged("IncludeNotScheduled");
                    }
                }
            }
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal bool IncludeOnEvent {
                get {
                    return this.IncludeOnEventField;
                }
                set {
                    if ((this.IncludeOnEventField.Equals(value) != true)) {
                        this.IncludeOnEventField = value;
                        this.RaisePropertyChanged("IncludeOnEvent");
                    }
                }
            }
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal bool IncludeOnExternalEvent {
                get {
                    return this.IncludeOnExternalEventField;
                }
                set {
                    if ((this.IncludeOnExternalEventField.Equals(value) != true)) {
                        this.IncludeOnExternalEventField = value;
                        this.RaisePropertyChanged("IncludeOnExternalEvent");
                    }
                }
            }
            
            /// <remarks/>
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            internal bool IncludeOnMultipleEvents {
                get {
                    return this.IncludeOnMultipleEventsField;
                }
                set {
                    if ((this.IncludeOnMultipleEventsField.Equals(value) != true)) {
                        this.IncludeOnMultipleEventsField = value;
                        this.RaisePropertyChanged("IncludeOnMultipleEvents");
                    }
                }
            }
        }
    }

    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusNode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    [global::System.SerializableAttribute()]
    internal class TaskStatusNode : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Same extension-data role as the filter's field. Nodes refer to one another only through
        /// the Guid values in ID and ParentID and hold no object references, so a caller rebuilds
        /// any hierarchy by matching those values.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// The counts are plain ints, and their setters accept any value, including negatives. An
        /// unset count stays zero.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int FailCountField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool HasChildrenField;
        
        /// <summary>
        /// Guid fields are value types, so a node never holds a null ID. An unset one keeps the
        /// type's default.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Guid IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Guid ParentIDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Guid RequestIDField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusNodeType RootTypeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int RunCountField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusValue StatusField;
        
        /// <summary>
        /// This field is compared by reference in its setter, unlike the value-typed node fields,
        /// which use Equals.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatus TaskStatusField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private TaskStatusNodeType TypeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int WarningCountField;

        /// <summary>
        /// Hidden from property browsers like the filter's ExtensionData. The serializer sets it
        /// while reading a node.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal int FailCount {
            get {
                return this.FailCountField;
            }
            set {
                if ((this.FailCountField.Equals(value) != true)) {
                    this.FailCountField = value;
                    this.RaisePropertyChanged("FailCount");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal bool HasChildren {
            get {
                return this.HasChildrenField;
            }
            set {
                if ((this.HasChildrenField.Equals(value) != true)) {
                    this.HasChildrenField = value;
                    this.RaisePropertyChanged("HasChildren");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal global::System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                // Guid.Equals compares the values, not identity. Assigning a freshly parsed copy
                // of the same identifier therefore raises nothing.
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal string Name {
            get {
                return this.NameField;
            }
            set {
                // Reference comparison again. An equal name held in a different string instance is
                // reported as a change.
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal global::System.Guid ParentID {
            get {
                return this.ParentIDField;
            }
            set {
                if ((this.ParentIDField.Equals(value) != true)) {
                    this.ParentIDField = value;
                    this.RaisePropertyChanged("ParentID");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal global::System.Guid RequestID {
            get {
                return this.RequestIDField;
            }
            set {
                if ((this.RequestIDField.Equals(value) != true)) {
                    this.RequestIDField = value;
                    this.RaisePropertyChanged("RequestID");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusNodeType RootType {
            get {
                return this.RootTypeField;
            }
            set {
                if ((this.RootTypeField.Equals(value) != true)) {
                    this.RootTypeField = value;
                    this.RaisePropertyChanged("RootType");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal int RunCount {
            get {
                return this.RunCountField;
            }
            set {
                if ((this.RunCountField.Equals(value) != true)) {
                    this.RunCountField = value;
                    this.RaisePropertyChanged("RunCount");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusValue Status {
            get {
                return this.StatusField;
            }
            set {
                // Compared with Equals. Setting the status a node already has raises no event, so
                // listeners see only real transitions.
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatus TaskStatus {
            get {
                return this.TaskStatusField;
            }
            set {
                // Compared by reference identity. Reassigning the same object raises nothing, and
                // edits made inside the held object are not reported through this node's event.
                if ((object.ReferenceEquals(this.TaskStatusField, value) != true)) {
                    this.TaskStatusField = value;
                    this.RaisePropertyChanged("TaskStatus");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal TaskStatusNodeType Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        internal int WarningCount {
            get {
                return this.WarningCountField;
            }
            set {
                if ((this.WarningCountField.Equals(value) != true)) {
                    this.WarningCountField = value;
                    this.RaisePropertyChanged("WarningCount");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // Same pattern as the filter's method. The handler is copied first, then invoked
            // synchronously on the setter's thread after the field is already assigned, so an
            // exception from a handler leaves the new value in place.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
