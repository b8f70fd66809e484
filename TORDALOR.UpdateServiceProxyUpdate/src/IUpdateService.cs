namespace TORDALOR.UpdateServiceProxy.UpdateServiceReference {
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "UpdateServiceReference.IUpdateService")]
    public interface IUpdateService {

    [OperationContract(Action = "http://tempuri.org/IUpdateService/ConvertForm4FssFromXmlToXls", ReplyAction = "http://tempuri.org/IUpdateService/ConvertForm4FssFromXmlToXlsResponse")]
    System.IO.Stream ConvertForm4FssFromXmlToXls(System.IO.Stream xmlStream);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/ConvertForm4FssFromXmlToXls", ReplyAction = "http://tempuri.org/IUpdateService/ConvertForm4FssFromXmlToXlsResponse")]
    System.IAsyncResult BeginConvertForm4FssFromXmlToXls(System.IO.Stream xmlStream, System.AsyncCallback callback, object asyncState);

    System.IO.Stream EndConvertForm4FssFromXmlToXls(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/Ping", ReplyAction = "http://tempuri.org/IUpdateService/PingResponse")]
    void Ping();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/Ping", ReplyAction = "http://tempuri.org/IUpdateService/PingResponse")]
    System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState);

    void EndPing(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateInfoResponse")]
    [ServiceKnownType(typeof(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx))]
    UpdateInfo GetUpdateInfo(string productID);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateInfoResponse")]
    System.IAsyncResult BeginGetUpdateInfo(string productID, System.AsyncCallback callback, object asyncState);

    UpdateInfo EndGetUpdateInfo(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetFssElnServiceCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetFssElnServiceCertThumbprintResponse")]
    string GetFssElnServiceCertThumbprint();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetFssElnServiceCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetFssElnServiceCertThumbprintResponse")]
    System.IAsyncResult BeginGetFssElnServiceCertThumbprint(System.AsyncCallback callback, object asyncState);

    string EndGetFssElnServiceCertThumbprint(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetFssElnServiceCert", ReplyAction = "http://tempuri.org/IUpdateService/GetFssElnServiceCertResponse")]
    byte[] GetFssElnServiceCert();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetFssElnServiceCert", ReplyAction = "http://tempuri.org/IUpdateService/GetFssElnServiceCertResponse")]
    System.IAsyncResult BeginGetFssElnServiceCert(System.AsyncCallback callback, object asyncState);

    byte[] EndGetFssElnServiceCert(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/PushCertRequest", ReplyAction = "http://tempuri.org/IUpdateService/PushCertRequestResponse")]
    void PushCertRequest(System.IO.Stream req);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/PushCertRequest", ReplyAction = "http://tempuri.org/IUpdateService/PushCertRequestResponse")]
    System.IAsyncResult BeginPushCertRequest(System.IO.Stream req, System.AsyncCallback callback, object asyncState);

    void EndPushCertRequest(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/ConvertFormWordToPdf", ReplyAction = "http://tempuri.org/IUpdateService/ConvertFormWordToPdfResponse")]
    byte[] ConvertFormWordToPdf(byte[] wordData);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/ConvertFormWordToPdf", ReplyAction = "http://tempuri.org/IUpdateService/ConvertFormWordToPdfResponse")]
    System.IAsyncResult BeginConvertFormWordToPdf(byte[] wordData, System.AsyncCallback callback, object asyncState);

    byte[] EndConvertFormWordToPdf(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetProductInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetProductInfoResponse")]
    byte[] GetProductInfo();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetProductInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetProductInfoResponse")]
    System.IAsyncResult BeginGetProductInfo(System.AsyncCallback callback, object asyncState);

    byte[] EndGetProductInfo(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetSyncServerInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetSyncServerInfoResponse")]
    SyncServerInfo GetSyncServerInfo();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetSyncServerInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetSyncServerInfoResponse")]
    System.IAsyncResult BeginGetSyncServerInfo(System.AsyncCallback callback, object asyncState);

    SyncServerInfo EndGetSyncServerInfo(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateStream", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateStreamResponse")]
    [ServiceKnownType(typeof(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx))]
    System.IO.Stream GetUpdateStream(string productID, UpdateInfo updateInfo, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateStream", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateStreamResponse")]
    System.IAsyncResult BeginGetUpdateStream(string productID, UpdateInfo updateInfo, long offset, System.AsyncCallback callback, object asyncState);

    System.IO.Stream EndGetUpdateStream(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetCompanyInfoFromStatement", ReplyAction = "http://tempuri.org/IUpdateService/GetCompanyInfoFromStatementResponse")]
    CompanyData GetCompanyInfoFromStatement(string inn);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetCompanyInfoFromStatement", ReplyAction = "http://tempuri.org/IUpdateService/GetCompanyInfoFromStatementResponse")]
    System.IAsyncResult BeginGetCompanyInfoFromStatement(string inn, System.AsyncCallback callback, object asyncState);

    CompanyData EndGetCompanyInfoFromStatement(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetFsrarCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetFsrarCertThumbprintResponse")]
    string GetFsrarCertThumbprint();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetFsrarCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetFsrarCertThumbprintResponse")]
    System.IAsyncResult BeginGetFsrarCertThumbprint(System.AsyncCallback callback, object asyncState);

    string EndGetFsrarCertThumbprint(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertThumbprintResponse")]
    string GetExecutiveAuthorityCertThumbprint();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertThumbprint", ReplyAction = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertThumbprintResponse")]
    System.IAsyncResult BeginGetExecutiveAuthorityCertThumbprint(System.AsyncCallback callback, object asyncState);

    string EndGetExecutiveAuthorityCertThumbprint(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetFsrarCert", ReplyAction = "http://tempuri.org/IUpdateService/GetFsrarCertResponse")]
    byte[] GetFsrarCert();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetFsrarCert", ReplyAction = "http://tempuri.org/IUpdateService/GetFsrarCertResponse")]
    System.IAsyncResult BeginGetFsrarCert(System.AsyncCallback callback, object asyncState);

    byte[] EndGetFsrarCert(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCert", ReplyAction = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertResponse")]
    byte[] GetExecutiveAuthorityCert();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCert", ReplyAction = "http://tempuri.org/IUpdateService/GetExecutiveAuthorityCertResponse")]
    System.IAsyncResult BeginGetExecutiveAuthorityCert(System.AsyncCallback callback, object asyncState);

    byte[] EndGetExecutiveAuthorityCert(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetOKATODictionaryHash", ReplyAction = "http://tempuri.org/IUpdateService/GetOKATODictionaryHashResponse")]
    string GetOKATODictionaryHash();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetOKATODictionaryHash", ReplyAction = "http://tempuri.org/IUpdateService/GetOKATODictionaryHashResponse")]
    System.IAsyncResult BeginGetOKATODictionaryHash(System.AsyncCallback callback, object asyncState);

    string EndGetOKATODictionaryHash(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetOKATODictionaryContent", ReplyAction = "http://tempuri.org/IUpdateService/GetOKATODictionaryContentResponse")]
    byte[] GetOKATODictionaryContent();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetOKATODictionaryContent", ReplyAction = "http://tempuri.org/IUpdateService/GetOKATODictionaryContentResponse")]
    System.IAsyncResult BeginGetOKATODictionaryContent(System.AsyncCallback callback, object asyncState);

    byte[] EndGetOKATODictionaryContent(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetOKTMODictionaryHash", ReplyAction = "http://tempuri.org/IUpdateService/GetOKTMODictionaryHashResponse")]
    string GetOKTMODictionaryHash();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetOKTMODictionaryHash", ReplyAction = "http://tempuri.org/IUpdateService/GetOKTMODictionaryHashResponse")]
    System.IAsyncResult BeginGetOKTMODictionaryHash(System.AsyncCallback callback, object asyncState);

    string EndGetOKTMODictionaryHash(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetOKTMODictionaryContent", ReplyAction = "http://tempuri.org/IUpdateService/GetOKTMODictionaryContentResponse")]
    byte[] GetOKTMODictionaryContent();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetOKTMODictionaryContent", ReplyAction = "http://tempuri.org/IUpdateService/GetOKTMODictionaryContentResponse")]
    System.IAsyncResult BeginGetOKTMODictionaryContent(System.AsyncCallback callback, object asyncState);

    byte[] EndGetOKTMODictionaryContent(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetFlcUpdates", ReplyAction = "http://tempuri.org/IUpdateService/GetFlcUpdatesResponse")]
    FlcUpdateDTO GetFlcUpdates();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetFlcUpdates", ReplyAction = "http://tempuri.org/IUpdateService/GetFlcUpdatesResponse")]
    System.IAsyncResult BeginGetFlcUpdates(System.AsyncCallback callback, object asyncState);

    FlcUpdateDTO EndGetFlcUpdates(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateInfoRTM", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateInfoRTMResponse")]
    [ServiceKnownType(typeof(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx))]
    UpdateInfo GetUpdateInfoRTM(string ProductID, System.Version RTMVersion);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateInfoRTM", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateInfoRTMResponse")]
    System.IAsyncResult BeginGetUpdateInfoRTM(string ProductID, System.Version RTMVersion, System.AsyncCallback callback, object asyncState);

    UpdateInfo EndGetUpdateInfoRTM(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/RemakeCPLicense", ReplyAction = "http://tempuri.org/IUpdateService/RemakeCPLicenseResponse")]
    string RemakeCPLicense(string oldLic);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/RemakeCPLicense", ReplyAction = "http://tempuri.org/IUpdateService/RemakeCPLicenseResponse")]
    System.IAsyncResult BeginRemakeCPLicense(string oldLic, System.AsyncCallback callback, object asyncState);

    string EndRemakeCPLicense(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/PushCertRequest2", ReplyAction = "http://tempuri.org/IUpdateService/PushCertRequest2Response")]
    void PushCertRequest2(System.IO.Stream req);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/PushCertRequest2", ReplyAction = "http://tempuri.org/IUpdateService/PushCertRequest2Response")]
    System.IAsyncResult BeginPushCertRequest2(System.IO.Stream req, System.AsyncCallback callback, object asyncState);

    void EndPushCertRequest2(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/WhatNewByDate", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByDateResponse")]
    NewsItem[] WhatNewByDate(string category, System.DateTime actualDate);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/WhatNewByDate", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByDateResponse")]
    System.IAsyncResult BeginWhatNewByDate(string category, System.DateTime actualDate, System.AsyncCallback callback, object asyncState);

    NewsItem[] EndWhatNewByDate(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/WhatNewByVersion", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByVersionResponse")]
    NewsItem[] WhatNewByVersion(string category, System.Version fromVersion, System.Version toVersion);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/WhatNewByVersion", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByVersionResponse")]
    System.IAsyncResult BeginWhatNewByVersion(string category, System.Version fromVersion, System.Version toVersion, System.AsyncCallback callback, object asyncState);

    NewsItem[] EndWhatNewByVersion(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/WhatNewByVersionEx", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByVersionExResponse")]
    NewsItemEx[] WhatNewByVersionEx(string category, System.Version fromVersion, System.Version toVersion);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/WhatNewByVersionEx", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByVersionExResponse")]
    System.IAsyncResult BeginWhatNewByVersionEx(string category, System.Version fromVersion, System.Version toVersion, System.AsyncCallback callback, object asyncState);

    NewsItemEx[] EndWhatNewByVersionEx(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/WhatNewByDatePaged", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByDatePagedResponse")]
    NewsInfo WhatNewByDatePaged(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/WhatNewByDatePaged", ReplyAction = "http://tempuri.org/IUpdateService/WhatNewByDatePagedResponse")]
    System.IAsyncResult BeginWhatNewByDatePaged(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate, System.AsyncCallback callback, object asyncState);

    NewsInfo EndWhatNewByDatePaged(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetTaxDepartmentPostServerConfig", ReplyAction = "http://tempuri.org/IUpdateService/GetTaxDepartmentPostServerConfigResponse")]
    TaxDepartmentPostServerInfo GetTaxDepartmentPostServerConfig(string taxCode);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetTaxDepartmentPostServerConfig", ReplyAction = "http://tempuri.org/IUpdateService/GetTaxDepartmentPostServerConfigResponse")]
    System.IAsyncResult BeginGetTaxDepartmentPostServerConfig(string taxCode, System.AsyncCallback callback, object asyncState);

    TaxDepartmentPostServerInfo EndGetTaxDepartmentPostServerConfig(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig", ReplyAction = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfigResponse")]
    TaxDepartmentUpdateInfo UpdateTaxDepartmentPostServerConfig(TaxDepartmentUpdateInfo info);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig", ReplyAction = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfigResponse")]
    System.IAsyncResult BeginUpdateTaxDepartmentPostServerConfig(TaxDepartmentUpdateInfo info, System.AsyncCallback callback, object asyncState);

    TaxDepartmentUpdateInfo EndUpdateTaxDepartmentPostServerConfig(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig2", ReplyAction = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig2Response")]
    TaxDepartmentUpdateInfo UpdateTaxDepartmentPostServerConfig2(TaxDepartmentUpdateInfo info);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig2", ReplyAction = "http://tempuri.org/IUpdateService/UpdateTaxDepartmentPostServerConfig2Response")]
    System.IAsyncResult BeginUpdateTaxDepartmentPostServerConfig2(TaxDepartmentUpdateInfo info, System.AsyncCallback callback, object asyncState);

    TaxDepartmentUpdateInfo EndUpdateTaxDepartmentPostServerConfig2(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetSONODictionary", ReplyAction = "http://tempuri.org/IUpdateService/GetSONODictionaryResponse")]
    SonoDictionaryElement[] GetSONODictionary();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetSONODictionary", ReplyAction = "http://tempuri.org/IUpdateService/GetSONODictionaryResponse")]
    System.IAsyncResult BeginGetSONODictionary(System.AsyncCallback callback, object asyncState);

    SonoDictionaryElement[] EndGetSONODictionary(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetHashSONODictionary", ReplyAction = "http://tempuri.org/IUpdateService/GetHashSONODictionaryResponse")]
    int GetHashSONODictionary();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetHashSONODictionary", ReplyAction = "http://tempuri.org/IUpdateService/GetHashSONODictionaryResponse")]
    System.IAsyncResult BeginGetHashSONODictionary(System.AsyncCallback callback, object asyncState);

    int EndGetHashSONODictionary(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetAllTaxDepartmentCodes", ReplyAction = "http://tempuri.org/IUpdateService/GetAllTaxDepartmentCodesResponse")]
    string[] GetAllTaxDepartmentCodes();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetAllTaxDepartmentCodes", ReplyAction = "http://tempuri.org/IUpdateService/GetAllTaxDepartmentCodesResponse")]
    System.IAsyncResult BeginGetAllTaxDepartmentCodes(System.AsyncCallback callback, object asyncState);

    string[] EndGetAllTaxDepartmentCodes(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetHashAllTaxDepartmentCodes", ReplyAction = "http://tempuri.org/IUpdateService/GetHashAllTaxDepartmentCodesResponse")]
    int GetHashAllTaxDepartmentCodes();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetHashAllTaxDepartmentCodes", ReplyAction = "http://tempuri.org/IUpdateService/GetHashAllTaxDepartmentCodesResponse")]
    System.IAsyncResult BeginGetHashAllTaxDepartmentCodes(System.AsyncCallback callback, object asyncState);

    int EndGetHashAllTaxDepartmentCodes(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetCriticalVersion", ReplyAction = "http://tempuri.org/IUpdateService/GetCriticalVersionResponse")]
    string GetCriticalVersion(string category);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetCriticalVersion", ReplyAction = "http://tempuri.org/IUpdateService/GetCriticalVersionResponse")]
    System.IAsyncResult BeginGetCriticalVersion(string category, System.AsyncCallback callback, object asyncState);

    string EndGetCriticalVersion(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateExtensions", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtensionsResponse")]
    UpdateExtensionInfo[] GetUpdateExtensions(UpdateExtensionId id);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateExtensions", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtensionsResponse")]
    System.IAsyncResult BeginGetUpdateExtensions(UpdateExtensionId id, System.AsyncCallback callback, object asyncState);

    UpdateExtensionInfo[] EndGetUpdateExtensions(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsion", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionResponse")]
    System.IO.Stream GetUpdateExtentsion(UpdateExtensionId id, UpdateExtensionInfo info, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsion", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionResponse")]
    System.IAsyncResult BeginGetUpdateExtentsion(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState);

    System.IO.Stream EndGetUpdateExtentsion(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZip", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipResponse")]
    System.IO.Stream GetUpdateExtentsionZip(UpdateExtensionId id, UpdateExtensionInfo info, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZip", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipResponse")]
    System.IAsyncResult BeginGetUpdateExtentsionZip(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState);

    System.IO.Stream EndGetUpdateExtentsionZip(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateContentResponse")]
    [ServiceKnownType(typeof(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx))]
    ContentDTO GetUpdateContent(string productID, UpdateInfo updateInfo, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateContentResponse")]
    System.IAsyncResult BeginGetUpdateContent(string productID, UpdateInfo updateInfo, long offset, System.AsyncCallback callback, object asyncState);

    ContentDTO EndGetUpdateContent(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionContentResponse")]
    ContentDTO GetUpdateExtentsionContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionContentResponse")]
    System.IAsyncResult BeginGetUpdateExtentsionContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState);

    ContentDTO EndGetUpdateExtentsionContent(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipContentResponse")]
    ContentDTO GetUpdateExtentsionZipContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipContent", ReplyAction = "http://tempuri.org/IUpdateService/GetUpdateExtentsionZipContentResponse")]
    System.IAsyncResult BeginGetUpdateExtentsionZipContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState);

    ContentDTO EndGetUpdateExtentsionZipContent(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetCertificates", ReplyAction = "http://tempuri.org/IUpdateService/GetCertificatesResponse")]
    CertificateList GetCertificates(CertificateList xml);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetCertificates", ReplyAction = "http://tempuri.org/IUpdateService/GetCertificatesResponse")]
    System.IAsyncResult BeginGetCertificates(CertificateList xml, System.AsyncCallback callback, object asyncState);

    CertificateList EndGetCertificates(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetOkudInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetOkudInfoResponse")]
    TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx GetOkudInfo();

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetOkudInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetOkudInfoResponse")]
    System.IAsyncResult BeginGetOkudInfo(System.AsyncCallback callback, object asyncState);

    TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx EndGetOkudInfo(System.IAsyncResult result);

    [OperationContract(Action = "http://tempuri.org/IUpdateService/GetCheckXmlInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetCheckXmlInfoResponse")]
    TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx GetCheckXmlInfo(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml);

    [OperationContract(AsyncPattern = true, Action = "http://tempuri.org/IUpdateService/GetCheckXmlInfo", ReplyAction = "http://tempuri.org/IUpdateService/GetCheckXmlInfoResponse")]
    System.IAsyncResult BeginGetCheckXmlInfo(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml, System.AsyncCallback callback, object asyncState);

    TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx EndGetCheckXmlInfo(System.IAsyncResult result);
}
}
