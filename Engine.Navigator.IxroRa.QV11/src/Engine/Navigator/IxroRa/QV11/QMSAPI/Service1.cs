namespace Engine.Navigator.IxroRa.QV11.QMSAPI {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
        "ers")]
    internal class RecurrenceTrigger : ScheduleTrigger {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RecurrenceTrigger.RecurrenceTriggerContinuous ContinuousField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RecurrenceTrigger.RecurrenceTriggerDaily DailyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ExpireAtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RecurrenceTrigger.RecurrenceTriggerHourly HourlyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MaxOccurrencesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RecurrenceTrigger.RecurrenceTriggerMonthly MonthlyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RecurrenceTrigger.RecurrenceTriggerWeekly WeeklyField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal RecurrenceTrigger.RecurrenceTriggerContinuous Continuous {
            get {
                return this.ContinuousField;
            }
            set {
                if ((object.ReferenceEquals(this.ContinuousField, value) != true)) {
                    this.ContinuousField = value;
                    this.RaisePropertyChanged("Continuous");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal RecurrenceTrigger.RecurrenceTriggerDaily Daily {
            get {
                return this.DailyField;
            }
            set {
                if ((object.ReferenceEquals(this.DailyField, value) != true)) {
                    this.DailyField = value;
                    this.RaisePropertyChanged("Daily");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.DateTime ExpireAt {
            get {
                return this.ExpireAtField;
            }
            set {
                if ((this.ExpireAtField.Equals(value) != true)) {
                    this.ExpireAtField = value;
                    this.RaisePropertyChanged("ExpireAt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal RecurrenceTrigger.RecurrenceTriggerHourly Hourly {
            get {
                return this.HourlyField;
            }
            set {
                if ((object.ReferenceEquals(this.HourlyField, value) != true)) {
                    this.HourlyField = value;
                    this.RaisePropertyChanged("Hourly");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int MaxOccurrences {
            get {
                return this.MaxOccurrencesField;
            }
            set {
                if ((this.MaxOccurrencesField.Equals(value) != true)) {
                    this.MaxOccurrencesField = value;
                    this.RaisePropertyChanged("MaxOccurrences");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal RecurrenceTrigger.RecurrenceTriggerMonthly Monthly {
            get {
                return this.MonthlyField;
            }
            set {
                if ((object.ReferenceEquals(this.MonthlyField, value) != true)) {
                    this.MonthlyField = value;
                    this.RaisePropertyChanged("Monthly");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal RecurrenceTrigger.RecurrenceTriggerWeekly Weekly {
            get {
                return this.WeeklyField;
            }
            set {
                if ((object.ReferenceEquals(this.WeeklyField, value) != true)) {
                    this.WeeklyField = value;
                    this.RaisePropertyChanged("Weekly");
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger.RecurrenceTriggerContinuous", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
            "ers")]
        internal class RecurrenceTriggerContinuous : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DayOfWeek[] DayOfWeekConstraintsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int RecurEveryField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime TimeConstraintFromField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime TimeConstraintToField;
            
            private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DayOfWeek[] DayOfWeekConstraints {
                get {
                    return this.DayOfWeekConstraintsField;
                }
                set {
                    if ((object.ReferenceEquals(this.DayOfWeekConstraintsField, value) != true)) {
                        this.DayOfWeekConstraintsField = value;
                        this.RaisePropertyChanged("DayOfWeekConstraints");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int RecurEvery {
                get {
                    return this.RecurEveryField;
                }
                set {
                    if ((this.RecurEveryField.Equals(value) != true)) {
                        this.RecurEveryField = value;
                        this.RaisePropertyChanged("RecurEvery");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime TimeConstraintFrom {
                get {
                    return this.TimeConstraintFromField;
                }
                set {
                    if ((this.TimeConstraintFromField.Equals(value) != true)) {
                        this.TimeConstraintFromField = value;
                        this.RaisePropertyChanged("TimeConstraintFrom");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime TimeConstraintTo {
                get {
                    return this.TimeConstraintToField;
                }
                set {
                    if ((this.TimeConstraintToField.Equals(value) != true)) {
                        this.TimeConstraintToField = value;
                        this.RaisePropertyChanged("TimeConstraintTo");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
            }
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger.RecurrenceTriggerDaily", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
            "ers")]
        internal class RecurrenceTriggerDaily : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int RecurEveryField;
            
            private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int RecurEvery {
                get {
                    return this.RecurEveryField;
                }
                set {
                    if ((this.RecurEveryField.Equals(value) != true)) {
                        this.RecurEveryField = value;
                        this.RaisePropertyChanged("RecurEvery");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
            }
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger.RecurrenceTriggerHourly", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
            "ers")]
        internal class RecurrenceTriggerHourly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DayOfWeek[] DayOfWeekConstraintsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int RecurEveryField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime TimeConstraintFromField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DateTime TimeConstraintToField;
            
            private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DayOfWeek[] DayOfWeekConstraints {
                get {
                    return this.DayOfWeekConstraintsField;
                }
                set {
                    if ((object.ReferenceEquals(this.DayOfWeekConstraintsField, value) != true)) {
                        this.DayOfWeekConstraintsField = value;
                        this.RaisePropertyChanged("DayOfWeekConstraints");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int RecurEvery {
                get {
                    return this.RecurEveryField;
                }
                set {
                    if ((this.RecurEveryField.Equals(value) != true)) {
                        this.RecurEveryField = value;
                        this.RaisePropertyChanged("RecurEvery");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime TimeConstraintFrom {
                get {
                    return this.TimeConstraintFromField;
                }
                set {
                    if ((this.TimeConstraintFromField.Equals(value) != true)) {
                        this.TimeConstraintFromField = value;
                        this.RaisePropertyChanged("TimeConstraintFrom");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DateTime TimeConstraintTo {
                get {
                    return this.TimeConstraintToField;
                }
                set {
                    if ((this.TimeConstraintToField.Equals(value) != true)) {
                        this.TimeConstraintToField = value;
                        this.RaisePropertyChanged("TimeConstraintTo");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
            }
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger.RecurrenceTriggerMonthly", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
            "ers")]
        internal class RecurrenceTriggerMonthly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int[] DayConstraintsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DayOfWeek[] DayOfWeekConstraintsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int[] MonthsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int[] OccurrencesField;
            
            private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int[] DayConstraints {
                get {
                    return this.DayConstraintsField;
                }
                set {
                    if ((object.ReferenceEquals(this.DayConstraintsField, value) != true)) {
                        this.DayConstraintsField = value;
                        this.RaisePropertyChanged("DayConstraints");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DayOfWeek[] DayOfWeekConstraints {
                get {
                    return this.DayOfWeekConstraintsField;
                }
                set {
                    if ((object.ReferenceEquals(this.DayOfWeekConstraintsField, value) != true)) {
                        this.DayOfWeekConstraintsField = value;
                        this.RaisePropertyChanged("DayOfWeekConstraints");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int[] Months {
                get {
                    return this.MonthsField;
                }
                set {
                    if ((object.ReferenceEquals(this.MonthsField, value) != true)) {
                        this.MonthsField = value;
                        this.RaisePropertyChanged("Months");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int[] Occurrences {
                get {
                    return this.OccurrencesField;
                }
                set {
                    if ((object.ReferenceEquals(this.OccurrencesField, value) != true)) {
                        this.OccurrencesField = value;
                        this.RaisePropertyChanged("Occurrences");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
            }
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.Serialization.DataContractAttribute(Name="RecurrenceTrigger.RecurrenceTriggerWeekly", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
            "ers")]
        internal class RecurrenceTriggerWeekly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private System.DayOfWeek[] DayOfWeekConstraintsField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private int RecurEveryField;
            
            private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal System.DayOfWeek[] DayOfWeekConstraints {
                get {
                    return this.DayOfWeekConstraintsField;
                }
                set {
                    if ((object.ReferenceEquals(this.DayOfWeekConstraintsField, value) != true)) {
                        this.DayOfWeekConstraintsField = value;
                        this.RaisePropertyChanged("DayOfWeekConstraints");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal int RecurEvery {
                get {
                    return this.RecurEveryField;
                }
                set {
                    if ((this.RecurEveryField.Equals(value) != true)) {
                        this.RecurEveryField = value;
                        this.RaisePropertyChanged("RecurEvery");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
                add {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
                remove {
                    System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                    System.ComponentModel.PropertyChangedEventHandler expected;
                    do {
                        expected = ps;
                        System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                        ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                    }
                    while ((object)ps != (object)expected);
                }
            }
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MultipleEventTrigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigge" +
        "rs")]
    internal class MultipleEventTrigger : Trigger {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Trigger[] SubTriggersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TimeConstraintField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Trigger[] SubTriggers {
            get {
                return this.SubTriggersField;
            }
            set {
                if ((object.ReferenceEquals(this.SubTriggersField, value) != true)) {
                    this.SubTriggersField = value;
                    this.RaisePropertyChanged("SubTriggers");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int TimeConstraint {
            get {
                return this.TimeConstraintField;
            }
            set {
                if ((this.TimeConstraintField.Equals(value) != true)) {
                    this.TimeConstraintField = value;
                    this.RaisePropertyChanged("TimeConstraint");
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskEventTrigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trigg" +
        "ers")]
    internal class TaskEventTrigger : Trigger {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid TaskIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid TaskID {
            get {
                return this.TaskIDField;
            }
            set {
                if ((this.TaskIDField.Equals(value) != true)) {
                    this.TaskIDField = value;
                    this.RaisePropertyChanged("TaskID");
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternalEventTrigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Trig" +
        "gers")]
    internal class ExternalEventTrigger : Trigger {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PasswordField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Password {
            get {
                return this.PasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.PasswordField, value) != true)) {
                    this.PasswordField = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExtensionUploadHandle", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects" +
        "")]
    internal class ExtensionUploadHandle : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long PositionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid QVSClusterIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid QVSClusterMemberIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int QVSHandleField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
        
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
        internal long Position {
            get {
                return this.PositionField;
            }
            set {
                if ((this.PositionField.Equals(value) != true)) {
                    this.PositionField = value;
                    this.RaisePropertyChanged("Position");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid QVSClusterID {
            get {
                return this.QVSClusterIDField;
            }
            set {
                if ((this.QVSClusterIDField.Equals(value) != true)) {
                    this.QVSClusterIDField = value;
                    this.RaisePropertyChanged("QVSClusterID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid QVSClusterMemberID {
            get {
                return this.QVSClusterMemberIDField;
            }
            set {
                if ((this.QVSClusterMemberIDField.Equals(value) != true)) {
                    this.QVSClusterMemberIDField = value;
                    this.RaisePropertyChanged("QVSClusterMemberID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int QVSHandle {
            get {
                return this.QVSHandleField;
            }
            set {
                if ((this.QVSHandleField.Equals(value) != true)) {
                    this.QVSHandleField = value;
                    this.RaisePropertyChanged("QVSHandle");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler expected;
                do {
                    expected = ps;
                    System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                    ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                }
                while ((object)ps != (object)expected);
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler ps = this.propertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler expected;
                do {
                    expected = ps;
                    System.ComponentModel.PropertyChangedEventHandler ds = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                    ps = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, ds, expected);
                }
                while ((object)ps != (object)expected);
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
