namespace Engine.Navigator.IxroRa.QV11.QMSAPI {

    /// <summary>
    /// The contracts below carry only a name and namespace and declare no data members. Instances
    /// serialize as empty elements, and members in received data are dropped rather than kept.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskInfo", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskInfo {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SectionAccessTable", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class SectionAccessTable {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class LicenseType {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskStatus {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="License", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class License {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="AssignedNamedCAL", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class AssignedNamedCAL {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVWSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVWSSettings {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVWSAuthentication", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVWSAuthentication {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVPRAPISettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVPRAPISettings {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QDSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QDSSettings {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LeasedNamedCAL", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class LeasedNamedCAL {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentAttribute", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentAttribute {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DirectoryServiceConnectorAPISettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DirectoryServiceConnectorAPISettings {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DSPSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DSPSettings {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="AssignedUsageCAL", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class AssignedUsageCAL {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TriggerEDXTaskResult", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TriggerEDXTaskResult {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatusNodeRequest", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskStatusNodeRequest {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskReduction", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskReduction {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskDistributionOutputType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskDistributionOutputType {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskDistributionEntry", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskDistributionEntry {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TaskDistributionDestination", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class TaskDistributionDestination {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceUpdateStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class ServiceUpdateStatus {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class ServiceStatus {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServerObjectMetaData", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class ServerObjectMetaData {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServerObject", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class ServerObject {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Report", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class Report {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSMessage", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVSMessage {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QDSSectionAccessMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QDSSectionAccessMode {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QDSDocumentSessionConfiguration", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QDSDocumentSessionConfiguration {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="NamedCALIdentificationMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class NamedCALIdentificationMode {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetTimeLimitedRequestKeyResponse", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetTimeLimitedRequestKeyResponse {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetTimeLimitedRequestKeyRequest", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetTimeLimitedRequestKeyRequest {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetSystemInformationResponse", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetSystemInformationResponse {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetSystemInformationRequest", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetSystemInformationRequest {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetKeyResponse", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetKeyResponse {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetKeyRequest", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class GetKeyRequest {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Field", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class Field {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="EDXStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class EDXStatus {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentCAL", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentCAL {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentAccessEntry", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentAccessEntry {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DirectoryServiceObject", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DirectoryServiceObject {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DSResource", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DSResource {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DSProvider", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DSProvider {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Category", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class Category {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CategoriesScope", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class CategoriesScope {
    }

    /// <summary>
    /// Unlike the empty contracts, a Trigger keeps unknown received members in ExtensionData and
    /// writes them out again when it is serialized, so a round trip does not lose them.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Trigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Triggers")]
    internal class Trigger : System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no handlers attached, raising the event does nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Inherits the extension data and change notification of Trigger and adds no members of its
    /// own.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ScheduleTrigger", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Triggers")]
    internal class ScheduleTrigger : Trigger {
    }

    /// <summary>
    /// The wrapped message puts its body members inside one element named QVSNeedRestart in the
    /// given namespace.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="QVSNeedRestart", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal class QVSNeedRestartRequest {
        /// <summary>
        /// The field name is the element name on the wire, so renaming it changes the message.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=0)]
        public System.Guid qvsID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="QVSNeedRestartResponse", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal class QVSNeedRestartResponse {
        /// <summary>
        /// Order fixes the element order: the result comes first, then the reason. Swapping the
        /// Order values changes the wire format.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=0)]
        public bool QVSNeedRestartResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=1)]
        public string reason;
    }

    /// <summary>
    /// Same shape as the QVSNeedRestart request, with the id element named qdsID.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="QDSNeedRestart", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal class QDSNeedRestartRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=0)]
        public System.Guid qdsID;
    }

    /// <summary>
    /// The data members are internal properties, and DataMember still makes the serializer read and
    /// write them. With no Order given they are written alphabetically: Address, ID, Name, Type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceInfo", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class ServiceInfo {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid ID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Name { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Uri Address { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal ServiceTypes Type { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSClusterMember", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVSClusterMember {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid ID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Name { get; set; }
        /// <summary>
        /// Here the address travels as a plain string rather than a Uri.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Address { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="QVSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class QVSSettings {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal QVSSettings.QVSSettingsCluster Cluster { get; set; }

        /// <summary>
        /// The explicit name keeps the dotted form, and it must match the name the service uses for
        /// this type.
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute(Name="QVSSettings.QVSSettingsCluster", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class QVSSettingsCluster {
            /// <summary>
            /// A null array and an empty array serialize differently: a nil element versus an
            /// element with no children.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal QVSClusterMember[] Members { get; set; }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentFolder", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentFolder {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid ID { get; set; }
        /// <summary>
        /// The folder's general settings are a separate nested contract with its own dotted name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal DocumentFolder.DocumentFolderGeneral General { get; set; }

        [System.Runtime.Serialization.DataContractAttribute(Name="DocumentFolder.DocumentFolderGeneral", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
        internal class DocumentFolderGeneral {
            [System.Runtime.Serialization.DataMemberAttribute()]
            internal string Path { get; set; }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentNode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal class DocumentNode {
        /// <summary>
        /// Written alphabetically on the wire: FolderID, Name, RelativePath.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Guid FolderID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string RelativePath { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Name { get; set; }
    }

    /// <summary>
    /// Only members marked EnumMember can be serialized, and each member's name is the text sent,
    /// so renaming one changes the wire value. A received value outside Never, Allowed and Always
    /// fails deserialization.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentLoadMode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    internal enum DocumentLoadMode {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allowed,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Always,
    }
}
