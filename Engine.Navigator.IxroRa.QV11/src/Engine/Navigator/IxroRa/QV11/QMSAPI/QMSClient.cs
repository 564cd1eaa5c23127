namespace Engine.Navigator.IxroRa.QV11.QMSAPI {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class QMSClient : System.ServiceModel.ClientBase<IQMS>, IQMS {
        
        public QMSClient() {
        }
        
        public QMSClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public QMSClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public QMSClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public QMSClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public FieldContent[] AddSelections(QDSDocumentSession session, FieldContent[] fieldContents, bool lockSelection, bool toggleSelect, bool returnSelectedList) {
            return base.Channel.AddSelections(session, fieldContents, lockSelection, toggleSelect, returnSelectedList);
        }
        
        public System.Threading.Tasks.Task<FieldContent[]> AddSelectionsAsync(QDSDocumentSession session, FieldContent[] fieldContents, bool lockSelection, bool toggleSelect, bool returnSelectedList) {
            return base.Channel.AddSelectionsAsync(session, fieldContents, lockSelection, toggleSelect, returnSelectedList);
        }
        
        public FieldContent[] GetFieldContentList(QDSDocumentSession session, string forFieldName, FieldContentType fieldContentType, int index, int length) {
            return base.Channel.GetFieldContentList(session, forFieldName, fieldContentType, index, length);
        }
        
        public System.Threading.Tasks.Task<FieldContent[]> GetFieldContentListAsync(QDSDocumentSession session, string forFieldName, FieldContentType fieldContentType, int index, int length) {
            return base.Channel.GetFieldContentListAsync(session, forFieldName, fieldContentType, index, length);
        }
        
        public Field[] GetFieldList(QDSDocumentSession session) {
            return base.Channel.GetFieldList(session);
        }
        
        public System.Threading.Tasks.Task<Field[]> GetFieldListAsync(QDSDocumentSession session) {
            return base.Channel.GetFieldListAsync(session);
        }
        
        public string[] GetDocumentBookmarkNames(QDSDocumentSession session) {
            return base.Channel.GetDocumentBookmarkNames(session);
        }
        
        public System.Threading.Tasks.Task<string[]> GetDocumentBookmarkNamesAsync(QDSDocumentSession session) {
            return base.Channel.GetDocumentBookmarkNamesAsync(session);
        }
        
        public void ClearSelections(QDSDocumentSession session, string fieldName, DocumentClearOptions clearOptions) {
            base.Channel.ClearSelections(session, fieldName, clearOptions);
        }
        
        public System.Threading.Tasks.Task ClearSelectionsAsync(QDSDocumentSession session, string fieldName, DocumentClearOptions clearOptions) {
            return base.Channel.ClearSelectionsAsync(session, fieldName, clearOptions);
        }
        
        public Report[] GetReports(QDSDocumentSession session) {
            return base.Channel.GetReports(session);
        }
        
        public System.Threading.Tasks.Task<Report[]> GetReportsAsync(QDSDocumentSession session) {
            return base.Channel.GetReportsAsync(session);
        }
        
        public void RestartQVS(System.Guid qvsID) {
            base.Channel.RestartQVS(qvsID);
        }
        
        public System.Threading.Tasks.Task RestartQVSAsync(System.Guid qvsID) {
            return base.Channel.RestartQVSAsync(qvsID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        QVSNeedRestartResponse IQMS.QVSNeedRestart(QVSNeedRestartRequest request) {
            return base.Channel.QVSNeedRestart(request);
        }
        
        public bool QVSNeedRestart(System.Guid qvsID, out string reason) {
            QVSNeedRestartRequest inValue = new QVSNeedRestartRequest();
            inValue.qvsID = qvsID;
            QVSNeedRestartResponse retVal = ((IQMS)(this)).QVSNeedRestart(inValue);
            reason = retVal.reason;
            return retVal.QVSNeedRestartResult;
        }
        
        public System.Threading.Tasks.Task<QVSNeedRestartResponse> QVSNeedRestartAsync(QVSNeedRestartRequest request) {
            return base.Channel.QVSNeedRestartAsync(request);
        }
        
        public DocumentMetaData GetDocumentMetaData(DocumentNode userDocument, DocumentMetaDataScope scope) {
            return base.Channel.GetDocumentMetaData(userDocument, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentMetaData> GetDocumentMetaDataAsync(DocumentNode userDocument, DocumentMetaDataScope scope) {
            return base.Channel.GetDocumentMetaDataAsync(userDocument, scope);
        }
        
        public void SaveDocumentMetaData(DocumentMetaData documentMetaData) {
            base.Channel.SaveDocumentMetaData(documentMetaData);
        }
        
        public System.Threading.Tasks.Task SaveDocumentMetaDataAsync(DocumentMetaData documentMetaData) {
            return base.Channel.SaveDocumentMetaDataAsync(documentMetaData);
        }
        
        public CALConfiguration GetCALConfiguration(System.Guid qvsID, CALConfigurationScope scope) {
            return base.Channel.GetCALConfiguration(qvsID, scope);
        }
        
        public System.Threading.Tasks.Task<CALConfiguration> GetCALConfigurationAsync(System.Guid qvsID, CALConfigurationScope scope) {
            return base.Channel.GetCALConfigurationAsync(qvsID, scope);
        }
        
        public void SaveCALConfiguration(CALConfiguration calConfiguration) {
            base.Channel.SaveCALConfiguration(calConfiguration);
        }
        
        public System.Threading.Tasks.Task SaveCALConfigurationAsync(CALConfiguration calConfiguration) {
            return base.Channel.SaveCALConfigurationAsync(calConfiguration);
        }
        
        public UserCALs GetCALInfoForUser(System.Guid qvsID, string user) {
            return base.Channel.GetCALInfoForUser(qvsID, user);
        }
        
        public System.Threading.Tasks.Task<UserCALs> GetCALInfoForUserAsync(System.Guid qvsID, string user) {
            return base.Channel.GetCALInfoForUserAsync(qvsID, user);
        }
        
        public System.Collections.Generic.Dictionary<string, string> GetQVSPerformanceData(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSPerformanceData(qvsID, target);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetQVSPerformanceDataAsync(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSPerformanceDataAsync(qvsID, target);
        }
        
        public System.Collections.Generic.Dictionary<string, string> GetQVSUtilizationData(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSUtilizationData(qvsID, target);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetQVSUtilizationDataAsync(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSUtilizationDataAsync(qvsID, target);
        }
        
        public System.Collections.Generic.Dictionary<string, int> GetQVSDocumentsPerUser(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSDocumentsPerUser(qvsID, target);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, int>> GetQVSDocumentsPerUserAsync(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSDocumentsPerUserAsync(qvsID, target);
        }
        
        public System.Collections.Generic.Dictionary<string, string[]> GetQVSDocumentsAndUsers(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSDocumentsAndUsers(qvsID, target);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string[]>> GetQVSDocumentsAndUsersAsync(System.Guid qvsID, QueryTarget target) {
            return base.Channel.GetQVSDocumentsAndUsersAsync(qvsID, target);
        }
        
        public ServerObjectMetaData[] GetServerObjectMetaDataForUser(System.Guid qvsID, string user) {
            return base.Channel.GetServerObjectMetaDataForUser(qvsID, user);
        }
        
        public System.Threading.Tasks.Task<ServerObjectMetaData[]> GetServerObjectMetaDataForUserAsync(System.Guid qvsID, string user) {
            return base.Channel.GetServerObjectMetaDataForUserAsync(qvsID, user);
        }
        
        public ServerObject[] GetServerObjects(System.Guid qvsID, string documentName) {
            return base.Channel.GetServerObjects(qvsID, documentName);
        }
        
        public System.Threading.Tasks.Task<ServerObject[]> GetServerObjectsAsync(System.Guid qvsID, string documentName) {
            return base.Channel.GetServerObjectsAsync(qvsID, documentName);
        }
        
        public void DeleteServerObject(System.Guid qvsID, string documentName, string id) {
            base.Channel.DeleteServerObject(qvsID, documentName, id);
        }
        
        public System.Threading.Tasks.Task DeleteServerObjectAsync(System.Guid qvsID, string documentName, string id) {
            return base.Channel.DeleteServerObjectAsync(qvsID, documentName, id);
        }
        
        public void TakeServerObject(System.Guid qvsID, string documentName, string id, string owner) {
            base.Channel.TakeServerObject(qvsID, documentName, id, owner);
        }
        
        public System.Threading.Tasks.Task TakeServerObjectAsync(System.Guid qvsID, string documentName, string id, string owner) {
            return base.Channel.TakeServerObjectAsync(qvsID, documentName, id, owner);
        }
        
        public DirectoryServiceObject[] LookupNames(System.Guid dscID, string[] names) {
            return base.Channel.LookupNames(dscID, names);
        }
        
        public System.Threading.Tasks.Task<DirectoryServiceObject[]> LookupNamesAsync(System.Guid dscID, string[] names) {
            return base.Channel.LookupNamesAsync(dscID, names);
        }
        
        public DSResource[] GetDSResources(System.Guid dscID) {
            return base.Channel.GetDSResources(dscID);
        }
        
        public System.Threading.Tasks.Task<DSResource[]> GetDSResourcesAsync(System.Guid dscID) {
            return base.Channel.GetDSResourcesAsync(dscID);
        }
        
        public string[] ResolveUserGroups(System.Guid dscID, string user) {
            return base.Channel.ResolveUserGroups(dscID, user);
        }
        
        public System.Threading.Tasks.Task<string[]> ResolveUserGroupsAsync(System.Guid dscID, string user) {
            return base.Channel.ResolveUserGroupsAsync(dscID, user);
        }
        
        public DSProvider[] GetAvailableDSProviders(System.Guid dscID) {
            return base.Channel.GetAvailableDSProviders(dscID);
        }
        
        public System.Threading.Tasks.Task<DSProvider[]> GetAvailableDSProvidersAsync(System.Guid dscID) {
            return base.Channel.GetAvailableDSProvidersAsync(dscID);
        }
        
        public string[] GetAvailableDirectories(System.Guid dscID, string type) {
            return base.Channel.GetAvailableDirectories(dscID, type);
        }
        
        public System.Threading.Tasks.Task<string[]> GetAvailableDirectoriesAsync(System.Guid dscID, string type) {
            return base.Channel.GetAvailableDirectoriesAsync(dscID, type);
        }
        
        public QVWSSettings GetQVWSSetting(System.Guid qvwsID) {
            return base.Channel.GetQVWSSetting(qvwsID);
        }
        
        public System.Threading.Tasks.Task<QVWSSettings> GetQVWSSettingAsync(System.Guid qvwsID) {
            return base.Channel.GetQVWSSettingAsync(qvwsID);
        }
        
        public void SetQVWSSetting(System.Guid qvwsID, QVWSSettings qvwsSetting) {
            base.Channel.SetQVWSSetting(qvwsID, qvwsSetting);
        }
        
        public System.Threading.Tasks.Task SetQVWSSettingAsync(System.Guid qvwsID, QVWSSettings qvwsSetting) {
            return base.Channel.SetQVWSSettingAsync(qvwsID, qvwsSetting);
        }
        
        public void SetQVWSAuthentication(System.Guid qvwsID, QVWSAuthentication authenticationType) {
            base.Channel.SetQVWSAuthentication(qvwsID, authenticationType);
        }
        
        public System.Threading.Tasks.Task SetQVWSAuthenticationAsync(System.Guid qvwsID, QVWSAuthentication authenticationType) {
            return base.Channel.SetQVWSAuthenticationAsync(qvwsID, authenticationType);
        }
        
        public QVWSAuthentication GetQVWSAuthentication(System.Guid qvwsID) {
            return base.Channel.GetQVWSAuthentication(qvwsID);
        }
        
        public System.Threading.Tasks.Task<QVWSAuthentication> GetQVWSAuthenticationAsync(System.Guid qvwsID) {
            return base.Channel.GetQVWSAuthenticationAsync(qvwsID);
        }
        
        public System.Uri SelectServer(System.Guid qvwsID, string document) {
            return base.Channel.SelectServer(qvwsID, document);
        }
        
        public System.Threading.Tasks.Task<System.Uri> SelectServerAsync(System.Guid qvwsID, string document) {
            return base.Channel.SelectServerAsync(qvwsID, document);
        }
        
        public ServiceInfo[] RemoteGetServices(System.Guid remoteQmsId, ServiceTypes serviceTypes) {
            return base.Channel.RemoteGetServices(remoteQmsId, serviceTypes);
        }
        
        public System.Threading.Tasks.Task<ServiceInfo[]> RemoteGetServicesAsync(System.Guid remoteQmsId, ServiceTypes serviceTypes) {
            return base.Channel.RemoteGetServicesAsync(remoteQmsId, serviceTypes);
        }
        
        public DocumentFolder[] RemoteGetSourceDocumentFolders(System.Guid remoteQmsId, System.Guid remoteQdsId, DocumentFolderScope scope) {
            return base.Channel.RemoteGetSourceDocumentFolders(remoteQmsId, remoteQdsId, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentFolder[]> RemoteGetSourceDocumentFoldersAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, DocumentFolderScope scope) {
            return base.Channel.RemoteGetSourceDocumentFoldersAsync(remoteQmsId, remoteQdsId, scope);
        }
        
        public DocumentNode[] RemoteGetSourceDocumentNodes(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid folderId, string relativePath) {
            return base.Channel.RemoteGetSourceDocumentNodes(remoteQmsId, remoteQdsId, folderId, relativePath);
        }
        
        public System.Threading.Tasks.Task<DocumentNode[]> RemoteGetSourceDocumentNodesAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid folderId, string relativePath) {
            return base.Channel.RemoteGetSourceDocumentNodesAsync(remoteQmsId, remoteQdsId, folderId, relativePath);
        }
        
        public TaskInfo[] RemoteGetTaskListForDocID(System.Guid remoteQmsId, System.Guid documentId) {
            return base.Channel.RemoteGetTaskListForDocID(remoteQmsId, documentId);
        }
        
        public System.Threading.Tasks.Task<TaskInfo[]> RemoteGetTaskListForDocIDAsync(System.Guid remoteQmsId, System.Guid documentId) {
            return base.Channel.RemoteGetTaskListForDocIDAsync(remoteQmsId, documentId);
        }
        
        public TaskInfo[] RemoteGetTasks(System.Guid remoteQmsId, System.Guid remoteQdsId) {
            return base.Channel.RemoteGetTasks(remoteQmsId, remoteQdsId);
        }
        
        public System.Threading.Tasks.Task<TaskInfo[]> RemoteGetTasksAsync(System.Guid remoteQmsId, System.Guid remoteQdsId) {
            return base.Channel.RemoteGetTasksAsync(remoteQmsId, remoteQdsId);
        }
        
        public DocumentTask RemoteGetDocumentTask(System.Guid remoteQmsId, System.Guid taskId, DocumentTaskScope scope) {
            return base.Channel.RemoteGetDocumentTask(remoteQmsId, taskId, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentTask> RemoteGetDocumentTaskAsync(System.Guid remoteQmsId, System.Guid taskId, DocumentTaskScope scope) {
            return base.Channel.RemoteGetDocumentTaskAsync(remoteQmsId, taskId, scope);
        }
        
        public void ImportDocumentTask(System.Guid remoteQmsId, System.Guid remoteDocumentTaskId, System.Guid destinationQdsId, DocumentNode destinationDocument) {
            base.Channel.ImportDocumentTask(remoteQmsId, remoteDocumentTaskId, destinationQdsId, destinationDocument);
        }
        
        public System.Threading.Tasks.Task ImportDocumentTaskAsync(System.Guid remoteQmsId, System.Guid remoteDocumentTaskId, System.Guid destinationQdsId, DocumentNode destinationDocument) {
            return base.Channel.ImportDocumentTaskAsync(remoteQmsId, remoteDocumentTaskId, destinationQdsId, destinationDocument);
        }
        
        public void ImportAllDocumentTasksForQds(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid destinationQdsId) {
            base.Channel.ImportAllDocumentTasksForQds(remoteQmsId, remoteQdsId, destinationQdsId);
        }
        
        public System.Threading.Tasks.Task ImportAllDocumentTasksForQdsAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid destinationQdsId) {
            return base.Channel.ImportAllDocumentTasksForQdsAsync(remoteQmsId, remoteQdsId, destinationQdsId);
        }
        
        public ExtensionUploadHandle InitiateUploadExtensionObject(System.Guid qvsId) {
            return base.Channel.InitiateUploadExtensionObject(qvsId);
        }
        
        public System.Threading.Tasks.Task<ExtensionUploadHandle> InitiateUploadExtensionObjectAsync(System.Guid qvsId) {
            return base.Channel.InitiateUploadExtensionObjectAsync(qvsId);
        }
        
        public ExtensionUploadHandle WriteExtensionObject(ExtensionUploadHandle handle, byte[] chunk) {
            return base.Channel.WriteExtensionObject(handle, chunk);
        }
        
        public System.Threading.Tasks.Task<ExtensionUploadHandle> WriteExtensionObjectAsync(ExtensionUploadHandle handle, byte[] chunk) {
            return base.Channel.WriteExtensionObjectAsync(handle, chunk);
        }
        
        public QVSMessage[] CloseAndInstallExtensionObject(ExtensionUploadHandle handle) {
            return base.Channel.CloseAndInstallExtensionObject(handle);
        }
        
        public System.Threading.Tasks.Task<QVSMessage[]> CloseAndInstallExtensionObjectAsync(ExtensionUploadHandle handle) {
            return base.Channel.CloseAndInstallExtensionObjectAsync(handle);
        }
        
        public string SaveLicense(License license, System.Guid serviceID) {
            return base.Channel.SaveLicense(license, serviceID);
        }
        
        public System.Threading.Tasks.Task<string> SaveLicenseAsync(License license, System.Guid serviceID) {
            return base.Channel.SaveLicenseAsync(license, serviceID);
        }
        
        public License GetLicense(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.GetLicense(licenseType, serviceID);
        }
        
        public System.Threading.Tasks.Task<License> GetLicenseAsync(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.GetLicenseAsync(licenseType, serviceID);
        }
        
        public void ClearLicense(LicenseType licenseType, System.Guid serviceID) {
            base.Channel.ClearLicense(licenseType, serviceID);
        }
        
        public System.Threading.Tasks.Task ClearLicenseAsync(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.ClearLicenseAsync(licenseType, serviceID);
        }
        
        public void UpdateLicense(LicenseType licenseType, System.Guid serviceID) {
            base.Channel.UpdateLicense(licenseType, serviceID);
        }
        
        public System.Threading.Tasks.Task UpdateLicenseAsync(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.UpdateLicenseAsync(licenseType, serviceID);
        }
        
        public void ValidateLicense(License license) {
            base.Channel.ValidateLicense(license);
        }
        
        public System.Threading.Tasks.Task ValidateLicenseAsync(License license) {
            return base.Channel.ValidateLicenseAsync(license);
        }
        
        public bool ServiceHasValidLicense(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.ServiceHasValidLicense(licenseType, serviceID);
        }
        
        public System.Threading.Tasks.Task<bool> ServiceHasValidLicenseAsync(LicenseType licenseType, System.Guid serviceID) {
            return base.Channel.ServiceHasValidLicenseAsync(licenseType, serviceID);
        }
        
        public QVPRAPISettings GetQVPRAPISettings() {
            return base.Channel.GetQVPRAPISettings();
        }
        
        public System.Threading.Tasks.Task<QVPRAPISettings> GetQVPRAPISettingsAsync() {
            return base.Channel.GetQVPRAPISettingsAsync();
        }
        
        public string SetQVPRAPISettings(QVPRAPISettings qvprSettings, bool doMigrate) {
            return base.Channel.SetQVPRAPISettings(qvprSettings, doMigrate);
        }
        
        public System.Threading.Tasks.Task<string> SetQVPRAPISettingsAsync(QVPRAPISettings qvprSettings, bool doMigrate) {
            return base.Channel.SetQVPRAPISettingsAsync(qvprSettings, doMigrate);
        }
        
        public QVSSettings GetQVSSettings(System.Guid qvsID, QVSSettingsScope scope) {
            return base.Channel.GetQVSSettings(qvsID, scope);
        }
        
        public System.Threading.Tasks.Task<QVSSettings> GetQVSSettingsAsync(System.Guid qvsID, QVSSettingsScope scope) {
            return base.Channel.GetQVSSettingsAsync(qvsID, scope);
        }
        
        public void SaveQVSSettings(QVSSettings qvsSettings) {
            base.Channel.SaveQVSSettings(qvsSettings);
        }
        
        public System.Threading.Tasks.Task SaveQVSSettingsAsync(QVSSettings qvsSettings) {
            return base.Channel.SaveQVSSettingsAsync(qvsSettings);
        }
        
        public ServiceInfo[] GetServices(ServiceTypes serviceTypes) {
            return base.Channel.GetServices(serviceTypes);
        }
        
        public System.Threading.Tasks.Task<ServiceInfo[]> GetServicesAsync(ServiceTypes serviceTypes) {
            return base.Channel.GetServicesAsync(serviceTypes);
        }
        
        public ServiceInfo[] GetReloadEngineServices() {
            return base.Channel.GetReloadEngineServices();
        }
        
        public System.Threading.Tasks.Task<ServiceInfo[]> GetReloadEngineServicesAsync() {
            return base.Channel.GetReloadEngineServicesAsync();
        }
        
        public void ClearQVSCache(QVSCacheObjects objects) {
            base.Channel.ClearQVSCache(objects);
        }
        
        public System.Threading.Tasks.Task ClearQVSCacheAsync(QVSCacheObjects objects) {
            return base.Channel.ClearQVSCacheAsync(objects);
        }
        
        public QDSSettings GetQDSSettings(System.Guid qdsID, QDSSettingsScope scope) {
            return base.Channel.GetQDSSettings(qdsID, scope);
        }
        
        public System.Threading.Tasks.Task<QDSSettings> GetQDSSettingsAsync(System.Guid qdsID, QDSSettingsScope scope) {
            return base.Channel.GetQDSSettingsAsync(qdsID, scope);
        }
        
        public string SaveQDSSettings(QDSSettings qdsSettings) {
            return base.Channel.SaveQDSSettings(qdsSettings);
        }
        
        public System.Threading.Tasks.Task<string> SaveQDSSettingsAsync(QDSSettings qdsSettings) {
            return base.Channel.SaveQDSSettingsAsync(qdsSettings);
        }
        
        public void SendDistributionServiceWorkorder(System.Guid qdsID) {
            base.Channel.SendDistributionServiceWorkorder(qdsID);
        }
        
        public System.Threading.Tasks.Task SendDistributionServiceWorkorderAsync(System.Guid qdsID) {
            return base.Channel.SendDistributionServiceWorkorderAsync(qdsID);
        }
        
        public bool IsPublisherQDS(System.Guid qdsID) {
            return base.Channel.IsPublisherQDS(qdsID);
        }
        
        public System.Threading.Tasks.Task<bool> IsPublisherQDSAsync(System.Guid qdsID) {
            return base.Channel.IsPublisherQDSAsync(qdsID);
        }
        
        public DirectoryServiceConnectorAPISettings GetDSCAPISettings(System.Guid dscID) {
            return base.Channel.GetDSCAPISettings(dscID);
        }
        
        public System.Threading.Tasks.Task<DirectoryServiceConnectorAPISettings> GetDSCAPISettingsAsync(System.Guid dscID) {
            return base.Channel.GetDSCAPISettingsAsync(dscID);
        }
        
        public void SetDSCAPISettings(DirectoryServiceConnectorAPISettings dscSettings) {
            base.Channel.SetDSCAPISettings(dscSettings);
        }
        
        public System.Threading.Tasks.Task SetDSCAPISettingsAsync(DirectoryServiceConnectorAPISettings dscSettings) {
            return base.Channel.SetDSCAPISettingsAsync(dscSettings);
        }
        
        public DSPSettings GetDSPAPISettings(System.Guid dscID, DSPType dspType) {
            return base.Channel.GetDSPAPISettings(dscID, dspType);
        }
        
        public System.Threading.Tasks.Task<DSPSettings> GetDSPAPISettingsAsync(System.Guid dscID, DSPType dspType) {
            return base.Channel.GetDSPAPISettingsAsync(dscID, dspType);
        }
        
        public void SetDSPAPISettings(DSPSettings dspSettings) {
            base.Channel.SetDSPAPISettings(dspSettings);
        }
        
        public System.Threading.Tasks.Task SetDSPAPISettingsAsync(DSPSettings dspSettings) {
            return base.Channel.SetDSPAPISettingsAsync(dspSettings);
        }
        
        public ServiceUpdateStatus UpdateServices(System.Collections.Generic.Dictionary<System.Guid, System.Uri> serviceURLs, ServiceTypes serviceType) {
            return base.Channel.UpdateServices(serviceURLs, serviceType);
        }
        
        public System.Threading.Tasks.Task<ServiceUpdateStatus> UpdateServicesAsync(System.Collections.Generic.Dictionary<System.Guid, System.Uri> serviceURLs, ServiceTypes serviceType) {
            return base.Channel.UpdateServicesAsync(serviceURLs, serviceType);
        }
        
        public DocumentFolder GetDocumentFolder(System.Guid id, DocumentFolderScope scope) {
            return base.Channel.GetDocumentFolder(id, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentFolder> GetDocumentFolderAsync(System.Guid id, DocumentFolderScope scope) {
            return base.Channel.GetDocumentFolderAsync(id, scope);
        }
        
        public DocumentFolder[] GetUserDocumentFolders(System.Guid qvsID, DocumentFolderScope scope) {
            return base.Channel.GetUserDocumentFolders(qvsID, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentFolder[]> GetUserDocumentFoldersAsync(System.Guid qvsID, DocumentFolderScope scope) {
            return base.Channel.GetUserDocumentFoldersAsync(qvsID, scope);
        }
        
        public DocumentFolder[] GetSourceDocumentFolders(System.Guid qdsID, DocumentFolderScope scope) {
            return base.Channel.GetSourceDocumentFolders(qdsID, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentFolder[]> GetSourceDocumentFoldersAsync(System.Guid qdsID, DocumentFolderScope scope) {
            return base.Channel.GetSourceDocumentFoldersAsync(qdsID, scope);
        }
        
        public DocumentNode[] GetSourceDocuments(System.Guid qdsID) {
            return base.Channel.GetSourceDocuments(qdsID);
        }
        
        public System.Threading.Tasks.Task<DocumentNode[]> GetSourceDocumentsAsync(System.Guid qdsID) {
            return base.Channel.GetSourceDocumentsAsync(qdsID);
        }
        
        public DocumentNode[] GetSourceDocumentNodes(System.Guid qdsID, System.Guid folderID, string relativePath) {
            return base.Channel.GetSourceDocumentNodes(qdsID, folderID, relativePath);
        }
        
        public System.Threading.Tasks.Task<DocumentNode[]> GetSourceDocumentNodesAsync(System.Guid qdsID, System.Guid folderID, string relativePath) {
            return base.Channel.GetSourceDocumentNodesAsync(qdsID, folderID, relativePath);
        }
        
        public DocumentNode[] GetUserDocuments(System.Guid qvsID) {
            return base.Channel.GetUserDocuments(qvsID);
        }
        
        public System.Threading.Tasks.Task<DocumentNode[]> GetUserDocumentsAsync(System.Guid qvsID) {
            return base.Channel.GetUserDocumentsAsync(qvsID);
        }

        public DocumentNode[] GetUserDocumentNodes(System.Guid qvsID, System.Guid folderID, string relativePath) {
            return base.Channel.GetUserDocumentNodes(qvsID, folderID, relativePath);
        }

        public System.Threading.Tasks.Task<DocumentNode[]> GetUserDocumentNodesAsync(System.Guid qvsID, System.Guid folderID, string relativePath) {
            return base.Channel.GetUserDocumentNodesAsync(qvsID, folderID, relativePath);
        }

        public void SaveDocumentTask(DocumentTask documentTask) {
            base.Channel.SaveDocumentTask(documentTask);
        }
        
        public System.Threading.Tasks.Task SaveDocumentTaskAsync(DocumentTask documentTask) {
            return base.Channel.SaveDocumentTaskAsync(documentTask);
        }
        
        public TaskInfo[] GetTasks(System.Guid qdsID) {
            return base.Channel.GetTasks(qdsID);
        }
        
        public System.Threading.Tasks.Task<TaskInfo[]> GetTasksAsync(System.Guid qdsID) {
            return base.Channel.GetTasksAsync(qdsID);
        }
        
        public TaskInfo GetTask(System.Guid taskID) {
            return base.Channel.GetTask(taskID);
        }
        
        public System.Threading.Tasks.Task<TaskInfo> GetTaskAsync(System.Guid taskID) {
            return base.Channel.GetTaskAsync(taskID);
        }
        
        public TaskInfo FindTask(System.Guid qdsId, TaskType taskType, string name) {
            return base.Channel.FindTask(qdsId, taskType, name);
        }
        
        public System.Threading.Tasks.Task<TaskInfo> FindTaskAsync(System.Guid qdsId, TaskType taskType, string name) {
            return base.Channel.FindTaskAsync(qdsId, taskType, name);
        }
        
        public TaskInfo[] FindEDX(string name) {
            return base.Channel.FindEDX(name);
        }
        
        public System.Threading.Tasks.Task<TaskInfo[]> FindEDXAsync(string name) {
            return base.Channel.FindEDXAsync(name);
        }
        
        public TaskInfo[] GetTasksForDocument(System.Guid documentID) {
            return base.Channel.GetTasksForDocument(documentID);
        }
        
        public System.Threading.Tasks.Task<TaskInfo[]> GetTasksForDocumentAsync(System.Guid documentID) {
            return base.Channel.GetTasksForDocumentAsync(documentID);
        }
        
        public DocumentTask GetDocumentTask(System.Guid documentTaskID, DocumentTaskScope scope) {
            return base.Channel.GetDocumentTask(documentTaskID, scope);
        }
        
        public System.Threading.Tasks.Task<DocumentTask> GetDocumentTaskAsync(System.Guid documentTaskID, DocumentTaskScope scope) {
            return base.Channel.GetDocumentTaskAsync(documentTaskID, scope);
        }
        
        public bool DeleteTask(System.Guid taskID, TaskType taskType) {
            return base.Channel.DeleteTask(taskID, taskType);
        }
        
        public System.Threading.Tasks.Task<bool> DeleteTaskAsync(System.Guid taskID, TaskType taskType) {
            return base.Channel.DeleteTaskAsync(taskID, taskType);
        }
        
        public void RunTask(System.Guid taskID) {
            base.Channel.RunTask(taskID);
        }
        
        public System.Threading.Tasks.Task RunTaskAsync(System.Guid taskID) {
            return base.Channel.RunTaskAsync(taskID);
        }
        
        public void AbortTask(System.Guid taskID) {
            base.Channel.AbortTask(taskID);
        }
        
        public System.Threading.Tasks.Task AbortTaskAsync(System.Guid taskID) {
            return base.Channel.AbortTaskAsync(taskID);
        }
        
        public Category[] GetCategories(CategoriesScope scope) {
            return base.Channel.GetCategories(scope);
        }
        
        public System.Threading.Tasks.Task<Category[]> GetCategoriesAsync(CategoriesScope scope) {
            return base.Channel.GetCategoriesAsync(scope);
        }
        
        public string GetAlertText() {
            return base.Channel.GetAlertText();
        }
        
        public System.Threading.Tasks.Task<string> GetAlertTextAsync() {
            return base.Channel.GetAlertTextAsync();
        }
        
        public ServiceStatus[] GetServiceStatuses(System.Guid[] serviceIDs) {
            return base.Channel.GetServiceStatuses(serviceIDs);
        }
        
        public System.Threading.Tasks.Task<ServiceStatus[]> GetServiceStatusesAsync(System.Guid[] serviceIDs) {
            return base.Channel.GetServiceStatusesAsync(serviceIDs);
        }
        
        public void Ping() {
            base.Channel.Ping();
        }
        
        public System.Threading.Tasks.Task PingAsync() {
            return base.Channel.PingAsync();
        }
        
        public TaskStatusNode[] GetTaskStatusNodes(TaskStatusNodeRequest[] taskStatusNodeRequests, TaskStatusFilter filter, TaskStatusScope scope) {
            return base.Channel.GetTaskStatusNodes(taskStatusNodeRequests, filter, scope);
        }
        
        public System.Threading.Tasks.Task<TaskStatusNode[]> GetTaskStatusNodesAsync(TaskStatusNodeRequest[] taskStatusNodeRequests, TaskStatusFilter filter, TaskStatusScope scope) {
            return base.Channel.GetTaskStatusNodesAsync(taskStatusNodeRequests, filter, scope);
        }
        
        public TaskStatus[] GetTaskStatuses(TaskStatusFilter filter, TaskStatusScope scope) {
            return base.Channel.GetTaskStatuses(filter, scope);
        }
        
        public System.Threading.Tasks.Task<TaskStatus[]> GetTaskStatusesAsync(TaskStatusFilter filter, TaskStatusScope scope) {
            return base.Channel.GetTaskStatusesAsync(filter, scope);
        }
        
        public TaskStatus GetTaskStatus(System.Guid taskID, TaskStatusScope scope) {
            return base.Channel.GetTaskStatus(taskID, scope);
        }
        
        public System.Threading.Tasks.Task<TaskStatus> GetTaskStatusAsync(System.Guid taskID, TaskStatusScope scope) {
            return base.Channel.GetTaskStatusAsync(taskID, scope);
        }
        
        public string GetTimeLimitedServiceKey() {
            return base.Channel.GetTimeLimitedServiceKey();
        }
        
        public System.Threading.Tasks.Task<string> GetTimeLimitedServiceKeyAsync() {
            return base.Channel.GetTimeLimitedServiceKeyAsync();
        }
        
        public SectionAccessTable[] GetSectionAccessTables(SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTables(scope);
        }
        
        public System.Threading.Tasks.Task<SectionAccessTable[]> GetSectionAccessTablesAsync(SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTablesAsync(scope);
        }
        
        public SectionAccessTable GetSectionAccessTable(System.Guid tableId, SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTable(tableId, scope);
        }
        
        public System.Threading.Tasks.Task<SectionAccessTable> GetSectionAccessTableAsync(System.Guid tableId, SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTableAsync(tableId, scope);
        }
        
        public SectionAccessTable GetSectionAccessTableByName(string tableName, SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTableByName(tableName, scope);
        }
        
        public System.Threading.Tasks.Task<SectionAccessTable> GetSectionAccessTableByNameAsync(string tableName, SectionAccessScope scope) {
            return base.Channel.GetSectionAccessTableByNameAsync(tableName, scope);
        }
        
        public void SaveSectionAccessTable(SectionAccessTable table) {
            base.Channel.SaveSectionAccessTable(table);
        }
        
        public System.Threading.Tasks.Task SaveSectionAccessTableAsync(SectionAccessTable table) {
            return base.Channel.SaveSectionAccessTableAsync(table);
        }
        
        public void DeleteSectionAccessTable(System.Guid tableId) {
            base.Channel.DeleteSectionAccessTable(tableId);
        }
        
        public System.Threading.Tasks.Task DeleteSectionAccessTableAsync(System.Guid tableId) {
            return base.Channel.DeleteSectionAccessTableAsync(tableId);
        }
        
        public TriggerEDXTaskResult TriggerEDXTask(System.Guid qdsID, string taskNameOrID, string password, string variableName, string[] variableValues) {
            return base.Channel.TriggerEDXTask(qdsID, taskNameOrID, password, variableName, variableValues);
        }
        
        public System.Threading.Tasks.Task<TriggerEDXTaskResult> TriggerEDXTaskAsync(System.Guid qdsID, string taskNameOrID, string password, string variableName, string[] variableValues) {
            return base.Channel.TriggerEDXTaskAsync(qdsID, taskNameOrID, password, variableName, variableValues);
        }
        
        public EDXStatus GetEDXTaskStatus(System.Guid qdsID, System.Guid executionID) {
            return base.Channel.GetEDXTaskStatus(qdsID, executionID);
        }
        
        public System.Threading.Tasks.Task<EDXStatus> GetEDXTaskStatusAsync(System.Guid qdsID, System.Guid executionID) {
            return base.Channel.GetEDXTaskStatusAsync(qdsID, executionID);
        }
        
        public void RestartQDS(System.Guid qdsID) {
            base.Channel.RestartQDS(qdsID);
        }
        
        public System.Threading.Tasks.Task RestartQDSAsync(System.Guid qdsID) {
            return base.Channel.RestartQDSAsync(qdsID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        QDSNeedRestartResponse IQMS.QDSNeedRestart(QDSNeedRestartRequest request) {
            return base.Channel.QDSNeedRestart(request);
        }
        
        public bool QDSNeedRestart(System.Guid qdsID, out string reason) {
            QDSNeedRestartRequest inValue = new QDSNeedRestartRequest();
            inValue.qdsID = qdsID;
            QDSNeedRestartResponse retVal = ((IQMS)(this)).QDSNeedRestart(inValue);
            reason = retVal.reason;
            return retVal.QDSNeedRestartResult;
        }
        
        public System.Threading.Tasks.Task<QDSNeedRestartResponse> QDSNeedRestartAsync(QDSNeedRestartRequest request) {
            return base.Channel.QDSNeedRestartAsync(request);
        }
        
        public QDSDocumentSession CreateSession(QDSDocumentSessionConfiguration configuration) {
            return base.Channel.CreateSession(configuration);
        }
        
        public System.Threading.Tasks.Task<QDSDocumentSession> CreateSessionAsync(QDSDocumentSessionConfiguration configuration) {
            return base.Channel.CreateSessionAsync(configuration);
        }
        
        public void CloseSession(QDSDocumentSession session) {
            base.Channel.CloseSession(session);
        }
        
        public System.Threading.Tasks.Task CloseSessionAsync(QDSDocumentSession session) {
            return base.Channel.CloseSessionAsync(session);
        }
    }
}
