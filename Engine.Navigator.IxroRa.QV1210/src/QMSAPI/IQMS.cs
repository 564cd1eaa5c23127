namespace Engine.Navigator.IxroRa.QV1210.QMSAPI {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", ConfigurationName="QMSAPI.IQMS")]
    internal interface IQMS
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/AddSelections", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/AddSelectionsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/AddSelectionsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        FieldContent[] AddSelections(QDSDocumentSession session, FieldContent[] fieldContents, bool lockSelection, bool toggleSelect, bool returnSelectedList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/AddSelections", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/AddSelectionsResponse")]
        System.Threading.Tasks.Task<FieldContent[]> AddSelectionsAsync(QDSDocumentSession session, FieldContent[] fieldContents, bool lockSelection, bool toggleSelect, bool returnSelectedList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldContentList", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldContentListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldContentListExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        FieldContent[] GetFieldContentList(QDSDocumentSession session, string forFieldName, FieldContentType fieldContentType, int index, int length);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldContentList", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldContentListResponse")]
        System.Threading.Tasks.Task<FieldContent[]> GetFieldContentListAsync(QDSDocumentSession session, string forFieldName, FieldContentType fieldContentType, int index, int length);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldList", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldListExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        Field[] GetFieldList(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldList", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetFieldListResponse")]
        System.Threading.Tasks.Task<Field[]> GetFieldListAsync(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentBookmarkNames", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentBookmarkNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentBookmarkNamesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string[] GetDocumentBookmarkNames(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentBookmarkNames", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentBookmarkNamesResponse")]
        System.Threading.Tasks.Task<string[]> GetDocumentBookmarkNamesAsync(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearSelections", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearSelectionsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearSelectionsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ClearSelections(QDSDocumentSession session, string fieldName, DocumentClearOptions clearOptions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearSelections", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearSelectionsResponse")]
        System.Threading.Tasks.Task ClearSelectionsAsync(QDSDocumentSession session, string fieldName, DocumentClearOptions clearOptions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReports", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetReportsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReportsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        Report[] GetReports(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReports", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetReportsResponse")]
        System.Threading.Tasks.Task<Report[]> GetReportsAsync(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQVS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RestartQVSResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQVSExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void RestartQVS(System.Guid qvsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQVS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RestartQVSResponse")]
        System.Threading.Tasks.Task RestartQVSAsync(System.Guid qvsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/QVSNeedRestart", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/QVSNeedRestartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/QVSNeedRestartExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVSNeedRestartResponse QVSNeedRestart(QVSNeedRestartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/QVSNeedRestart", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/QVSNeedRestartResponse")]
        System.Threading.Tasks.Task<QVSNeedRestartResponse> QVSNeedRestartAsync(QVSNeedRestartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentMetaData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentMetaDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentMetaDataExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentMetaData GetDocumentMetaData(DocumentNode userDocument, DocumentMetaDataScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentMetaData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentMetaDataResponse")]
        System.Threading.Tasks.Task<DocumentMetaData> GetDocumentMetaDataAsync(DocumentNode userDocument, DocumentMetaDataScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentMetaData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentMetaDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentMetaDataExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SaveDocumentMetaData(DocumentMetaData documentMetaData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentMetaData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentMetaDataResponse")]
        System.Threading.Tasks.Task SaveDocumentMetaDataAsync(DocumentMetaData documentMetaData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALConfiguration", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCALConfigurationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALConfigurationExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        CALConfiguration GetCALConfiguration(System.Guid qvsID, CALConfigurationScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALConfiguration", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCALConfigurationResponse")]
        System.Threading.Tasks.Task<CALConfiguration> GetCALConfigurationAsync(System.Guid qvsID, CALConfigurationScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveCALConfiguration", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveCALConfigurationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveCALConfigurationExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SaveCALConfiguration(CALConfiguration calConfiguration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveCALConfiguration", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveCALConfigurationResponse")]
        System.Threading.Tasks.Task SaveCALConfigurationAsync(CALConfiguration calConfiguration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALInfoForUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCALInfoForUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALInfoForUserExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        UserCALs GetCALInfoForUser(System.Guid qvsID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCALInfoForUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCALInfoForUserResponse")]
        System.Threading.Tasks.Task<UserCALs> GetCALInfoForUserAsync(System.Guid qvsID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSPerformanceData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSPerformanceDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSPerformanceDataExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        System.Collections.Generic.Dictionary<string, string> GetQVSPerformanceData(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSPerformanceData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSPerformanceDataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetQVSPerformanceDataAsync(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSUtilizationData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSUtilizationDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSUtilizationDataExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        System.Collections.Generic.Dictionary<string, string> GetQVSUtilizationData(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSUtilizationData", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSUtilizationDataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetQVSUtilizationDataAsync(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsPerUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsPerUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsPerUserExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        System.Collections.Generic.Dictionary<string, int> GetQVSDocumentsPerUser(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsPerUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsPerUserResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, int>> GetQVSDocumentsPerUserAsync(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsAndUsers", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsAndUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsAndUsersExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        System.Collections.Generic.Dictionary<string, string[]> GetQVSDocumentsAndUsers(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsAndUsers", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSDocumentsAndUsersResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string[]>> GetQVSDocumentsAndUsersAsync(System.Guid qvsID, QueryTarget target);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectMetaDataForUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectMetaDataForUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectMetaDataForUserExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServerObjectMetaData[] GetServerObjectMetaDataForUser(System.Guid qvsID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectMetaDataForUser", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectMetaDataForUserResponse")]
        System.Threading.Tasks.Task<ServerObjectMetaData[]> GetServerObjectMetaDataForUserAsync(System.Guid qvsID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjects", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServerObject[] GetServerObjects(System.Guid qvsID, string documentName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjects", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServerObjectsResponse")]
        System.Threading.Tasks.Task<ServerObject[]> GetServerObjectsAsync(System.Guid qvsID, string documentName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteServerObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteServerObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteServerObjectExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void DeleteServerObject(System.Guid qvsID, string documentName, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteServerObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteServerObjectResponse")]
        System.Threading.Tasks.Task DeleteServerObjectAsync(System.Guid qvsID, string documentName, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/TakeServerObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/TakeServerObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/TakeServerObjectExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void TakeServerObject(System.Guid qvsID, string documentName, string id, string owner);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/TakeServerObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/TakeServerObjectResponse")]
        System.Threading.Tasks.Task TakeServerObjectAsync(System.Guid qvsID, string documentName, string id, string owner);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/LookupNames", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/LookupNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/LookupNamesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DirectoryServiceObject[] LookupNames(System.Guid dscID, string[] names);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/LookupNames", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/LookupNamesResponse")]
        System.Threading.Tasks.Task<DirectoryServiceObject[]> LookupNamesAsync(System.Guid dscID, string[] names);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSResources", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSResourcesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSResourcesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DSResource[] GetDSResources(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSResources", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSResourcesResponse")]
        System.Threading.Tasks.Task<DSResource[]> GetDSResourcesAsync(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ResolveUserGroups", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ResolveUserGroupsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ResolveUserGroupsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string[] ResolveUserGroups(System.Guid dscID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ResolveUserGroups", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ResolveUserGroupsResponse")]
        System.Threading.Tasks.Task<string[]> ResolveUserGroupsAsync(System.Guid dscID, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDSProviders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDSProvidersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDSProvidersExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DSProvider[] GetAvailableDSProviders(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDSProviders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDSProvidersResponse")]
        System.Threading.Tasks.Task<DSProvider[]> GetAvailableDSProvidersAsync(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDirectories", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDirectoriesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDirectoriesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string[] GetAvailableDirectories(System.Guid dscID, string type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDirectories", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAvailableDirectoriesResponse")]
        System.Threading.Tasks.Task<string[]> GetAvailableDirectoriesAsync(System.Guid dscID, string type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSSetting", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSSettingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSSettingExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVWSSettings GetQVWSSetting(System.Guid qvwsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSSetting", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSSettingResponse")]
        System.Threading.Tasks.Task<QVWSSettings> GetQVWSSettingAsync(System.Guid qvwsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSSetting", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSSettingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSSettingExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetQVWSSetting(System.Guid qvwsID, QVWSSettings qvwsSetting);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSSetting", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSSettingResponse")]
        System.Threading.Tasks.Task SetQVWSSettingAsync(System.Guid qvwsID, QVWSSettings qvwsSetting);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSAuthentication", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSAuthenticationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSAuthenticationExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetQVWSAuthentication(System.Guid qvwsID, QVWSAuthentication authenticationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSAuthentication", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVWSAuthenticationResponse")]
        System.Threading.Tasks.Task SetQVWSAuthenticationAsync(System.Guid qvwsID, QVWSAuthentication authenticationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSAuthentication", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSAuthenticationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSAuthenticationExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVWSAuthentication GetQVWSAuthentication(System.Guid qvwsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSAuthentication", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVWSAuthenticationResponse")]
        System.Threading.Tasks.Task<QVWSAuthentication> GetQVWSAuthenticationAsync(System.Guid qvwsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SelectServer", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SelectServerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SelectServerExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        System.Uri SelectServer(System.Guid qvwsID, string document);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SelectServer", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SelectServerResponse")]
        System.Threading.Tasks.Task<System.Uri> SelectServerAsync(System.Guid qvwsID, string document);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetServicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetServicesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServiceInfo[] RemoteGetServices(System.Guid remoteQmsId, ServiceTypes serviceTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetServicesResponse")]
        System.Threading.Tasks.Task<ServiceInfo[]> RemoteGetServicesAsync(System.Guid remoteQmsId, ServiceTypes serviceTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentFoldersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentFoldersExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentFolder[] RemoteGetSourceDocumentFolders(System.Guid remoteQmsId, System.Guid remoteQdsId, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentFoldersResponse")]
        System.Threading.Tasks.Task<DocumentFolder[]> RemoteGetSourceDocumentFoldersAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentNodesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentNodesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentNode[] RemoteGetSourceDocumentNodes(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid folderId, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetSourceDocumentNodesResponse")]
        System.Threading.Tasks.Task<DocumentNode[]> RemoteGetSourceDocumentNodesAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid folderId, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTaskListForDocID", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTaskListForDocIDResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTaskListForDocIDExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo[] RemoteGetTaskListForDocID(System.Guid remoteQmsId, System.Guid documentId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTaskListForDocID", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTaskListForDocIDResponse")]
        System.Threading.Tasks.Task<TaskInfo[]> RemoteGetTaskListForDocIDAsync(System.Guid remoteQmsId, System.Guid documentId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTasks", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTasksResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTasksExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo[] RemoteGetTasks(System.Guid remoteQmsId, System.Guid remoteQdsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTasks", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetTasksResponse")]
        System.Threading.Tasks.Task<TaskInfo[]> RemoteGetTasksAsync(System.Guid remoteQmsId, System.Guid remoteQdsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetDocumentTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetDocumentTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentTask RemoteGetDocumentTask(System.Guid remoteQmsId, System.Guid taskId, DocumentTaskScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RemoteGetDocumentTaskResponse")]
        System.Threading.Tasks.Task<DocumentTask> RemoteGetDocumentTaskAsync(System.Guid remoteQmsId, System.Guid taskId, DocumentTaskScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ImportDocumentTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportDocumentTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ImportDocumentTask(System.Guid remoteQmsId, System.Guid remoteDocumentTaskId, System.Guid destinationQdsId, DocumentNode destinationDocument);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ImportDocumentTaskResponse")]
        System.Threading.Tasks.Task ImportDocumentTaskAsync(System.Guid remoteQmsId, System.Guid remoteDocumentTaskId, System.Guid destinationQdsId, DocumentNode destinationDocument);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportAllDocumentTasksForQds", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ImportAllDocumentTasksForQdsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportAllDocumentTasksForQdsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ImportAllDocumentTasksForQds(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid destinationQdsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ImportAllDocumentTasksForQds", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ImportAllDocumentTasksForQdsResponse")]
        System.Threading.Tasks.Task ImportAllDocumentTasksForQdsAsync(System.Guid remoteQmsId, System.Guid remoteQdsId, System.Guid destinationQdsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/InitiateUploadExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/InitiateUploadExtensionObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/InitiateUploadExtensionObjectExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ExtensionUploadHandle InitiateUploadExtensionObject(System.Guid qvsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/InitiateUploadExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/InitiateUploadExtensionObjectResponse")]
        System.Threading.Tasks.Task<ExtensionUploadHandle> InitiateUploadExtensionObjectAsync(System.Guid qvsId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/WriteExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/WriteExtensionObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/WriteExtensionObjectExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ExtensionUploadHandle WriteExtensionObject(ExtensionUploadHandle handle, byte[] chunk);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/WriteExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/WriteExtensionObjectResponse")]
        System.Threading.Tasks.Task<ExtensionUploadHandle> WriteExtensionObjectAsync(ExtensionUploadHandle handle, byte[] chunk);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseAndInstallExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CloseAndInstallExtensionObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseAndInstallExtensionObjectExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVSMessage[] CloseAndInstallExtensionObject(ExtensionUploadHandle handle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseAndInstallExtensionObject", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CloseAndInstallExtensionObjectResponse")]
        System.Threading.Tasks.Task<QVSMessage[]> CloseAndInstallExtensionObjectAsync(ExtensionUploadHandle handle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string SaveLicense(License license, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveLicenseResponse")]
        System.Threading.Tasks.Task<string> SaveLicenseAsync(License license, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        License GetLicense(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetLicenseResponse")]
        System.Threading.Tasks.Task<License> GetLicenseAsync(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ClearLicense(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearLicenseResponse")]
        System.Threading.Tasks.Task ClearLicenseAsync(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/UpdateLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void UpdateLicense(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/UpdateLicenseResponse")]
        System.Threading.Tasks.Task UpdateLicenseAsync(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ValidateLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ValidateLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ValidateLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ValidateLicense(License license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ValidateLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ValidateLicenseResponse")]
        System.Threading.Tasks.Task ValidateLicenseAsync(License license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ServiceHasValidLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ServiceHasValidLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ServiceHasValidLicenseExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool ServiceHasValidLicense(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ServiceHasValidLicense", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ServiceHasValidLicenseResponse")]
        System.Threading.Tasks.Task<bool> ServiceHasValidLicenseAsync(LicenseType licenseType, System.Guid serviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVPRAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVPRAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVPRAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVPRAPISettings GetQVPRAPISettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVPRAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVPRAPISettingsResponse")]
        System.Threading.Tasks.Task<QVPRAPISettings> GetQVPRAPISettingsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVPRAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVPRAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVPRAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string SetQVPRAPISettings(QVPRAPISettings qvprSettings, bool doMigrate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetQVPRAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetQVPRAPISettingsResponse")]
        System.Threading.Tasks.Task<string> SetQVPRAPISettingsAsync(QVPRAPISettings qvprSettings, bool doMigrate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSSettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QVSSettings GetQVSSettings(System.Guid qvsID, QVSSettingsScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQVSSettingsResponse")]
        System.Threading.Tasks.Task<QVSSettings> GetQVSSettingsAsync(System.Guid qvsID, QVSSettingsScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQVSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveQVSSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQVSSettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SaveQVSSettings(QVSSettings qvsSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQVSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveQVSSettingsResponse")]
        System.Threading.Tasks.Task SaveQVSSettingsAsync(QVSSettings qvsSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServicesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServiceInfo[] GetServices(ServiceTypes serviceTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServicesResponse")]
        System.Threading.Tasks.Task<ServiceInfo[]> GetServicesAsync(ServiceTypes serviceTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReloadEngineServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetReloadEngineServicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReloadEngineServicesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServiceInfo[] GetReloadEngineServices();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetReloadEngineServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetReloadEngineServicesResponse")]
        System.Threading.Tasks.Task<ServiceInfo[]> GetReloadEngineServicesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearQVSCache", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearQVSCacheResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearQVSCacheExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void ClearQVSCache(QVSCacheObjects objects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/ClearQVSCache", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/ClearQVSCacheResponse")]
        System.Threading.Tasks.Task ClearQVSCacheAsync(QVSCacheObjects objects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQDSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQDSSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQDSSettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QDSSettings GetQDSSettings(System.Guid qdsID, QDSSettingsScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetQDSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetQDSSettingsResponse")]
        System.Threading.Tasks.Task<QDSSettings> GetQDSSettingsAsync(System.Guid qdsID, QDSSettingsScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQDSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveQDSSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQDSSettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string SaveQDSSettings(QDSSettings qdsSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveQDSSettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveQDSSettingsResponse")]
        System.Threading.Tasks.Task<string> SaveQDSSettingsAsync(QDSSettings qdsSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SendDistributionServiceWorkorder", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SendDistributionServiceWorkorderResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SendDistributionServiceWorkorderExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SendDistributionServiceWorkorder(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SendDistributionServiceWorkorder", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SendDistributionServiceWorkorderResponse")]
        System.Threading.Tasks.Task SendDistributionServiceWorkorderAsync(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/IsPublisherQDS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/IsPublisherQDSResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/IsPublisherQDSExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool IsPublisherQDS(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/IsPublisherQDS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/IsPublisherQDSResponse")]
        System.Threading.Tasks.Task<bool> IsPublisherQDSAsync(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSCAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSCAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSCAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DirectoryServiceConnectorAPISettings GetDSCAPISettings(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSCAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSCAPISettingsResponse")]
        System.Threading.Tasks.Task<DirectoryServiceConnectorAPISettings> GetDSCAPISettingsAsync(System.Guid dscID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSCAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetDSCAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSCAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetDSCAPISettings(DirectoryServiceConnectorAPISettings dscSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSCAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetDSCAPISettingsResponse")]
        System.Threading.Tasks.Task SetDSCAPISettingsAsync(DirectoryServiceConnectorAPISettings dscSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSPAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSPAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSPAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DSPSettings GetDSPAPISettings(System.Guid dscID, DSPType dspType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDSPAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDSPAPISettingsResponse")]
        System.Threading.Tasks.Task<DSPSettings> GetDSPAPISettingsAsync(System.Guid dscID, DSPType dspType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSPAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetDSPAPISettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSPAPISettingsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetDSPAPISettings(DSPSettings dspSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SetDSPAPISettings", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SetDSPAPISettingsResponse")]
        System.Threading.Tasks.Task SetDSPAPISettingsAsync(DSPSettings dspSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/UpdateServicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateServicesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServiceUpdateStatus UpdateServices(System.Collections.Generic.Dictionary<System.Guid, System.Uri> serviceURLs, ServiceTypes serviceType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/UpdateServices", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/UpdateServicesResponse")]
        System.Threading.Tasks.Task<ServiceUpdateStatus> UpdateServicesAsync(System.Collections.Generic.Dictionary<System.Guid, System.Uri> serviceURLs, ServiceTypes serviceType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentFolder", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentFolderResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentFolderExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentFolder GetDocumentFolder(System.Guid id, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentFolder", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentFolderResponse")]
        System.Threading.Tasks.Task<DocumentFolder> GetDocumentFolderAsync(System.Guid id, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentFoldersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentFoldersExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentFolder[] GetUserDocumentFolders(System.Guid qvsID, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentFoldersResponse")]
        System.Threading.Tasks.Task<DocumentFolder[]> GetUserDocumentFoldersAsync(System.Guid qvsID, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentFoldersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentFoldersExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentFolder[] GetSourceDocumentFolders(System.Guid qdsID, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentFolders", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentFoldersResponse")]
        System.Threading.Tasks.Task<DocumentFolder[]> GetSourceDocumentFoldersAsync(System.Guid qdsID, DocumentFolderScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocuments", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentNode[] GetSourceDocuments(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocuments", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentsResponse")]
        System.Threading.Tasks.Task<DocumentNode[]> GetSourceDocumentsAsync(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentNodesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentNodesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentNode[] GetSourceDocumentNodes(System.Guid qdsID, System.Guid folderID, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSourceDocumentNodesResponse")]
        System.Threading.Tasks.Task<DocumentNode[]> GetSourceDocumentNodesAsync(System.Guid qdsID, System.Guid folderID, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocuments", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentsExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentNode[] GetUserDocuments(System.Guid qvsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocuments", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentsResponse")]
        System.Threading.Tasks.Task<DocumentNode[]> GetUserDocumentsAsync(System.Guid qvsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentNodesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentNodesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentNode[] GetUserDocumentNodes(System.Guid qvsID, System.Guid folderID, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetUserDocumentNodesResponse")]
        System.Threading.Tasks.Task<DocumentNode[]> GetUserDocumentNodesAsync(System.Guid qvsID, System.Guid folderID, string relativePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SaveDocumentTask(DocumentTask documentTask);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveDocumentTaskResponse")]
        System.Threading.Tasks.Task SaveDocumentTaskAsync(DocumentTask documentTask);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasks", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo[] GetTasks(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasks", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksResponse")]
        System.Threading.Tasks.Task<TaskInfo[]> GetTasksAsync(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo GetTask(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskResponse")]
        System.Threading.Tasks.Task<TaskInfo> GetTaskAsync(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/FindTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/FindTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/FindTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo FindTask(System.Guid qdsId, TaskType taskType, string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/FindTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/FindTaskResponse")]
        System.Threading.Tasks.Task<TaskInfo> FindTaskAsync(System.Guid qdsId, TaskType taskType, string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/FindEDX", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/FindEDXResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/FindEDXExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo[] FindEDX(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/FindEDX", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/FindEDXResponse")]
        System.Threading.Tasks.Task<TaskInfo[]> FindEDXAsync(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksForDocument", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksForDocumentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksForDocumentExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskInfo[] GetTasksForDocument(System.Guid documentID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksForDocument", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTasksForDocumentResponse")]
        System.Threading.Tasks.Task<TaskInfo[]> GetTasksForDocumentAsync(System.Guid documentID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        DocumentTask GetDocumentTask(System.Guid documentTaskID, DocumentTaskScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetDocumentTaskResponse")]
        System.Threading.Tasks.Task<DocumentTask> GetDocumentTaskAsync(System.Guid documentTaskID, DocumentTaskScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool DeleteTask(System.Guid taskID, TaskType taskType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteTaskResponse")]
        System.Threading.Tasks.Task<bool> DeleteTaskAsync(System.Guid taskID, TaskType taskType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RunTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RunTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RunTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void RunTask(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RunTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RunTaskResponse")]
        System.Threading.Tasks.Task RunTaskAsync(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/AbortTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/AbortTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/AbortTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void AbortTask(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/AbortTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/AbortTaskResponse")]
        System.Threading.Tasks.Task AbortTaskAsync(System.Guid taskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCategories", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCategoriesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCategoriesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        Category[] GetCategories(CategoriesScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetCategories", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetCategoriesResponse")]
        System.Threading.Tasks.Task<Category[]> GetCategoriesAsync(CategoriesScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAlertText", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAlertTextResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAlertTextExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string GetAlertText();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetAlertText", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetAlertTextResponse")]
        System.Threading.Tasks.Task<string> GetAlertTextAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServiceStatuses", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServiceStatusesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServiceStatusesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        ServiceStatus[] GetServiceStatuses(System.Guid[] serviceIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetServiceStatuses", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetServiceStatusesResponse")]
        System.Threading.Tasks.Task<ServiceStatus[]> GetServiceStatusesAsync(System.Guid[] serviceIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/Ping", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/PingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/PingExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void Ping();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/Ping", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/PingResponse")]
        System.Threading.Tasks.Task PingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusNodesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusNodesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskStatusNode[] GetTaskStatusNodes(TaskStatusNodeRequest[] taskStatusNodeRequests, TaskStatusFilter filter, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusNodes", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusNodesResponse")]
        System.Threading.Tasks.Task<TaskStatusNode[]> GetTaskStatusNodesAsync(TaskStatusNodeRequest[] taskStatusNodeRequests, TaskStatusFilter filter, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatuses", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskStatus[] GetTaskStatuses(TaskStatusFilter filter, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatuses", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusesResponse")]
        System.Threading.Tasks.Task<TaskStatus[]> GetTaskStatusesAsync(TaskStatusFilter filter, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatus", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TaskStatus GetTaskStatus(System.Guid taskID, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatus", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTaskStatusResponse")]
        System.Threading.Tasks.Task<TaskStatus> GetTaskStatusAsync(System.Guid taskID, TaskStatusScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTimeLimitedServiceKey", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTimeLimitedServiceKeyResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTimeLimitedServiceKeyExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        string GetTimeLimitedServiceKey();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetTimeLimitedServiceKey", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetTimeLimitedServiceKeyResponse")]
        System.Threading.Tasks.Task<string> GetTimeLimitedServiceKeyAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTables", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTablesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTablesExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        SectionAccessTable[] GetSectionAccessTables(SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTables", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTablesResponse")]
        System.Threading.Tasks.Task<SectionAccessTable[]> GetSectionAccessTablesAsync(SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        SectionAccessTable GetSectionAccessTable(System.Guid tableId, SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableResponse")]
        System.Threading.Tasks.Task<SectionAccessTable> GetSectionAccessTableAsync(System.Guid tableId, SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableByName", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableByNameResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableByNameExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        SectionAccessTable GetSectionAccessTableByName(string tableName, SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableByName", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetSectionAccessTableByNameResponse")]
        System.Threading.Tasks.Task<SectionAccessTable> GetSectionAccessTableByNameAsync(string tableName, SectionAccessScope scope);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveSectionAccessTableResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveSectionAccessTableExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SaveSectionAccessTable(SectionAccessTable table);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/SaveSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/SaveSectionAccessTableResponse")]
        System.Threading.Tasks.Task SaveSectionAccessTableAsync(SectionAccessTable table);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteSectionAccessTableResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteSectionAccessTableExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void DeleteSectionAccessTable(System.Guid tableId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/DeleteSectionAccessTable", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/DeleteSectionAccessTableResponse")]
        System.Threading.Tasks.Task DeleteSectionAccessTableAsync(System.Guid tableId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/TriggerEDXTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/TriggerEDXTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/TriggerEDXTaskExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        TriggerEDXTaskResult TriggerEDXTask(System.Guid qdsID, string taskNameOrID, string password, string variableName, string[] variableValues);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/TriggerEDXTask", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/TriggerEDXTaskResponse")]
        System.Threading.Tasks.Task<TriggerEDXTaskResult> TriggerEDXTaskAsync(System.Guid qdsID, string taskNameOrID, string password, string variableName, string[] variableValues);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetEDXTaskStatus", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetEDXTaskStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/GetEDXTaskStatusExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        EDXStatus GetEDXTaskStatus(System.Guid qdsID, System.Guid executionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/GetEDXTaskStatus", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/GetEDXTaskStatusResponse")]
        System.Threading.Tasks.Task<EDXStatus> GetEDXTaskStatusAsync(System.Guid qdsID, System.Guid executionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQDS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RestartQDSResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQDSExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void RestartQDS(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/RestartQDS", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/RestartQDSResponse")]
        System.Threading.Tasks.Task RestartQDSAsync(System.Guid qdsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/QDSNeedRestart", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/QDSNeedRestartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/QDSNeedRestartExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QDSNeedRestartResponse QDSNeedRestart(QDSNeedRestartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/QDSNeedRestart", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/QDSNeedRestartResponse")]
        System.Threading.Tasks.Task<QDSNeedRestartResponse> QDSNeedRestartAsync(QDSNeedRestartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CreateSession", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CreateSessionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/CreateSessionExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        QDSDocumentSession CreateSession(QDSDocumentSessionConfiguration configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CreateSession", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CreateSessionResponse")]
        System.Threading.Tasks.Task<QDSDocumentSession> CreateSessionAsync(QDSDocumentSessionConfiguration configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseSession", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CloseSessionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseSessionExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void CloseSession(QDSDocumentSession session);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ws.lanrinix.com/QMS/11/IQMS/CloseSession", ReplyAction="http://ws.lanrinix.com/QMS/11/IQMS/CloseSessionResponse")]
        System.Threading.Tasks.Task CloseSessionAsync(QDSDocumentSession session);
    }
}
