// The data contracts, enums and message contracts of the management service that the IQMS and
// IQTService operations name. No operation of this client is called, so they carry no members.
namespace Engine.Navigator.IxroRa.QV1210.QMSAPI {
    using System.Runtime.Serialization;

    [DataContract(Name="CALConfiguration", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class CALConfiguration {
    }

    [DataContract(Name="Category", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class Category {
    }

    [DataContract(Name="DSPSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DSPSettings {
    }

    [DataContract(Name="DSProvider", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DSProvider {
    }

    [DataContract(Name="DSResource", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DSResource {
    }

    [DataContract(Name="DirectoryServiceConnectorAPISettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DirectoryServiceConnectorAPISettings {
    }

    [DataContract(Name="DirectoryServiceObject", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DirectoryServiceObject {
    }

    [DataContract(Name="DocumentFolder", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DocumentFolder {
    }

    [DataContract(Name="DocumentMetaData", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DocumentMetaData {
    }

    [DataContract(Name="DocumentNode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DocumentNode {
    }

    [DataContract(Name="DocumentTask", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class DocumentTask {
    }

    [DataContract(Name="EDXStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class EDXStatus {
    }

    [DataContract(Name="ExtensionUploadHandle", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ExtensionUploadHandle {
    }

    [DataContract(Name="Field", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class Field {
    }

    [DataContract(Name="FieldContent", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class FieldContent {
    }

    [DataContract(Name="License", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class License {
    }

    [DataContract(Name="QDSDocumentSession", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QDSDocumentSession {
    }

    [DataContract(Name="QDSDocumentSessionConfiguration", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QDSDocumentSessionConfiguration {
    }

    [DataContract(Name="QDSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QDSSettings {
    }

    [DataContract(Name="QVPRAPISettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QVPRAPISettings {
    }

    [DataContract(Name="QVSMessage", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QVSMessage {
    }

    [DataContract(Name="QVSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QVSSettings {
    }

    [DataContract(Name="QVWSAuthentication", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QVWSAuthentication {
    }

    [DataContract(Name="QVWSSettings", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class QVWSSettings {
    }

    [DataContract(Name="Report", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class Report {
    }

    [DataContract(Name="SectionAccessTable", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class SectionAccessTable {
    }

    [DataContract(Name="ServerObject", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ServerObject {
    }

    [DataContract(Name="ServerObjectMetaData", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ServerObjectMetaData {
    }

    [DataContract(Name="ServiceInfo", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ServiceInfo {
    }

    [DataContract(Name="ServiceStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ServiceStatus {
    }

    [DataContract(Name="ServiceUpdateStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class ServiceUpdateStatus {
    }

    [DataContract(Name="TaskInfo", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TaskInfo {
    }

    [DataContract(Name="TaskStatus", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TaskStatus {
    }

    [DataContract(Name="TaskStatusFilter", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TaskStatusFilter {
    }

    [DataContract(Name="TaskStatusNode", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TaskStatusNode {
    }

    [DataContract(Name="TaskStatusNodeRequest", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TaskStatusNodeRequest {
    }

    [DataContract(Name="TriggerEDXTaskResult", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class TriggerEDXTaskResult {
    }

    [DataContract(Name="UserCALs", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects")]
    internal partial class UserCALs {
    }

    /// <summary>
    /// FieldContentType is matched to the service's enum through the Name and Namespace pair in its
    /// DataContract attribute. Unlike the class contracts above, it sits in the ".Enums" namespace,
    /// so moving it to the other namespace would stop the two from matching. It has an int base and
    /// no members, so it names no value.
    /// </summary>
    [DataContract(Name="FieldContentType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    internal enum FieldContentType : int {
    }

    /// <summary>
    /// LicenseType follows the same pattern: the Name must stay "LicenseType" and the Namespace
    /// must keep the ".Enums" suffix. Because it has no members, a DataContract enum like this has
    /// nothing marked as an enum member that the DataContractSerializer could write or read.
    /// </summary>
    [DataContract(Name="LicenseType", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    internal enum LicenseType : int {
    }

    /// <summary>
    /// QueryTarget is the third of the enum contracts in the ".Enums" namespace. Like the other
    /// two, it has an int base and declares no named constants.
    /// </summary>
    [DataContract(Name="QueryTarget", Namespace="http://schemas.datacontract.org/2004/07/PIX.QMSAPI.DataObjects.Enums")]
    internal enum QueryTarget : int {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="QDSNeedRestart", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal partial class QDSNeedRestartRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="QVSNeedRestart", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal partial class QVSNeedRestartRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="QVSNeedRestartResponse", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal partial class QVSNeedRestartResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetKeyRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetKeyResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetSystemInformationRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetSystemInformationResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetTimeLimitedRequestKeyRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    internal partial class GetTimeLimitedRequestKeyResponse {
    }

    /// <summary>
    /// The fault the IQTService operations send (the service's System.Exception, read with the
    /// XmlSerializer).
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/System")]
    internal partial class Exception {
    }
}
