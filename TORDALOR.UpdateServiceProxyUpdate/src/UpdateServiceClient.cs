#pragma warning disable 1591

namespace TORDALOR.UpdateServiceProxy.UpdateServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateServiceClient : System.ServiceModel.ClientBase<IUpdateService>, IUpdateService {
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginConvertForm4FssFromXmlToXlsDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndConvertForm4FssFromXmlToXlsDelegate;
        
        private System.Threading.SendOrPostCallback onConvertForm4FssFromXmlToXlsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetFssElnServiceCertThumbprintDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetFssElnServiceCertThumbprintDelegate;
        
        private System.Threading.SendOrPostCallback onGetFssElnServiceCertThumbprintCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetFssElnServiceCertDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetFssElnServiceCertDelegate;
        
        private System.Threading.SendOrPostCallback onGetFssElnServiceCertCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginConvertFormWordToPdfDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndConvertFormWordToPdfDelegate;
        
        private System.Threading.SendOrPostCallback onConvertFormWordToPdfCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetProductInfoDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetProductInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetProductInfoCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetSyncServerInfoDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetSyncServerInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetSyncServerInfoCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetCompanyInfoFromStatementDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetCompanyInfoFromStatementDelegate;
        
        private System.Threading.SendOrPostCallback onGetCompanyInfoFromStatementCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetFsrarCertThumbprintDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetFsrarCertThumbprintDelegate;
        
        private System.Threading.SendOrPostCallback onGetFsrarCertThumbprintCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetExecutiveAuthorityCertThumbprintDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetExecutiveAuthorityCertThumbprintDelegate;
        
        private System.Threading.SendOrPostCallback onGetExecutiveAuthorityCertThumbprintCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetFsrarCertDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetFsrarCertDelegate;
        
        private System.Threading.SendOrPostCallback onGetFsrarCertCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetExecutiveAuthorityCertDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetExecutiveAuthorityCertDelegate;
        
        private System.Threading.SendOrPostCallback onGetExecutiveAuthorityCertCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetOKATODictionaryHashDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetOKATODictionaryHashDelegate;
        
        private System.Threading.SendOrPostCallback onGetOKATODictionaryHashCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetOKATODictionaryContentDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetOKATODictionaryContentDelegate;
        
        private System.Threading.SendOrPostCallback onGetOKATODictionaryContentCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetOKTMODictionaryHashDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetOKTMODictionaryHashDelegate;
        
        private System.Threading.SendOrPostCallback onGetOKTMODictionaryHashCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetOKTMODictionaryContentDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetOKTMODictionaryContentDelegate;
        
        private System.Threading.SendOrPostCallback onGetOKTMODictionaryContentCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetFlcUpdatesDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetFlcUpdatesDelegate;
        
        private System.Threading.SendOrPostCallback onGetFlcUpdatesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginPingDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndPingDelegate;
        
        private System.Threading.SendOrPostCallback onPingCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateInfoDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateInfoCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateInfoRTMDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateInfoRTMDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateInfoRTMCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateStreamDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateStreamDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateStreamCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateContentDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateContentDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateContentCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateExtensionsDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateExtensionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateExtensionsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateExtentsionDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateExtentsionDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateExtentsionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateExtentsionContentDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateExtentsionContentDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateExtentsionContentCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateExtentsionZipDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateExtentsionZipDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateExtentsionZipCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetUpdateExtentsionZipContentDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetUpdateExtentsionZipContentDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdateExtentsionZipContentCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginRemakeCPLicenseDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndRemakeCPLicenseDelegate;
        
        private System.Threading.SendOrPostCallback onRemakeCPLicenseCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginPushCertRequestDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndPushCertRequestDelegate;
        
        private System.Threading.SendOrPostCallback onPushCertRequestCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginPushCertRequest2Delegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndPushCertRequest2Delegate;
        
        private System.Threading.SendOrPostCallback onPushCertRequest2CompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginWhatNewByDateDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndWhatNewByDateDelegate;
        
        private System.Threading.SendOrPostCallback onWhatNewByDateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginWhatNewByVersionDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndWhatNewByVersionDelegate;
        
        private System.Threading.SendOrPostCallback onWhatNewByVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginWhatNewByVersionExDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndWhatNewByVersionExDelegate;
        
        private System.Threading.SendOrPostCallback onWhatNewByVersionExCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginWhatNewByDatePagedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndWhatNewByDatePagedDelegate;
        
        private System.Threading.SendOrPostCallback onWhatNewByDatePagedCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetTaxDepartmentPostServerConfigDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetTaxDepartmentPostServerConfigDelegate;
        
        private System.Threading.SendOrPostCallback onGetTaxDepartmentPostServerConfigCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginUpdateTaxDepartmentPostServerConfigDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndUpdateTaxDepartmentPostServerConfigDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateTaxDepartmentPostServerConfigCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginUpdateTaxDepartmentPostServerConfig2Delegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndUpdateTaxDepartmentPostServerConfig2Delegate;
        
        private System.Threading.SendOrPostCallback onUpdateTaxDepartmentPostServerConfig2CompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetSONODictionaryDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetSONODictionaryDelegate;
        
        private System.Threading.SendOrPostCallback onGetSONODictionaryCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetHashSONODictionaryDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetHashSONODictionaryDelegate;
        
        private System.Threading.SendOrPostCallback onGetHashSONODictionaryCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetAllTaxDepartmentCodesDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetAllTaxDepartmentCodesDelegate;
        
        private System.Threading.SendOrPostCallback onGetAllTaxDepartmentCodesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetHashAllTaxDepartmentCodesDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetHashAllTaxDepartmentCodesDelegate;
        
        private System.Threading.SendOrPostCallback onGetHashAllTaxDepartmentCodesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetCriticalVersionDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetCriticalVersionDelegate;
        
        private System.Threading.SendOrPostCallback onGetCriticalVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetCertificatesDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetCertificatesDelegate;
        
        private System.Threading.SendOrPostCallback onGetCertificatesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetOkudInfoDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetOkudInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetOkudInfoCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate onBeginGetCheckXmlInfoDelegate;
        
        private System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate onEndGetCheckXmlInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetCheckXmlInfoCompletedDelegate;
        
        public UpdateServiceClient() {
        }
        
        public UpdateServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UpdateServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<ConvertForm4FssFromXmlToXlsCompletedEventArgs> ConvertForm4FssFromXmlToXlsCompleted;
        
        public event System.EventHandler<GetFssElnServiceCertThumbprintCompletedEventArgs> GetFssElnServiceCertThumbprintCompleted;
        
        public event System.EventHandler<GetFssElnServiceCertCompletedEventArgs> GetFssElnServiceCertCompleted;
        
        public event System.EventHandler<ConvertFormWordToPdfCompletedEventArgs> ConvertFormWordToPdfCompleted;
        
        public event System.EventHandler<GetProductInfoCompletedEventArgs> GetProductInfoCompleted;
        
        public event System.EventHandler<GetSyncServerInfoCompletedEventArgs> GetSyncServerInfoCompleted;
        
        public event System.EventHandler<GetCompanyInfoFromStatementCompletedEventArgs> GetCompanyInfoFromStatementCompleted;
        
        public event System.EventHandler<GetFsrarCertThumbprintCompletedEventArgs> GetFsrarCertThumbprintCompleted;
        
        public event System.EventHandler<GetExecutiveAuthorityCertThumbprintCompletedEventArgs> GetExecutiveAuthorityCertThumbprintCompleted;
        
        public event System.EventHandler<GetFsrarCertCompletedEventArgs> GetFsrarCertCompleted;
        
        public event System.EventHandler<GetExecutiveAuthorityCertCompletedEventArgs> GetExecutiveAuthorityCertCompleted;
        
        public event System.EventHandler<GetOKATODictionaryHashCompletedEventArgs> GetOKATODictionaryHashCompleted;
        
        public event System.EventHandler<GetOKATODictionaryContentCompletedEventArgs> GetOKATODictionaryContentCompleted;
        
        public event System.EventHandler<GetOKTMODictionaryHashCompletedEventArgs> GetOKTMODictionaryHashCompleted;
        
        public event System.EventHandler<GetOKTMODictionaryContentCompletedEventArgs> GetOKTMODictionaryContentCompleted;
        
        public event System.EventHandler<GetFlcUpdatesCompletedEventArgs> GetFlcUpdatesCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> PingCompleted;
        
        public event System.EventHandler<GetUpdateInfoCompletedEventArgs> GetUpdateInfoCompleted;
        
        public event System.EventHandler<GetUpdateInfoRTMCompletedEventArgs> GetUpdateInfoRTMCompleted;
        
        public event System.EventHandler<GetUpdateStreamCompletedEventArgs> GetUpdateStreamCompleted;
        
        public event System.EventHandler<GetUpdateContentCompletedEventArgs> GetUpdateContentCompleted;
        
        public event System.EventHandler<GetUpdateExtensionsCompletedEventArgs> GetUpdateExtensionsCompleted;
        
        public event System.EventHandler<GetUpdateExtentsionCompletedEventArgs> GetUpdateExtentsionCompleted;
        
        public event System.EventHandler<GetUpdateExtentsionContentCompletedEventArgs> GetUpdateExtentsionContentCompleted;
        
        public event System.EventHandler<GetUpdateExtentsionZipCompletedEventArgs> GetUpdateExtentsionZipCompleted;
        
        public event System.EventHandler<GetUpdateExtentsionZipContentCompletedEventArgs> GetUpdateExtentsionZipContentCompleted;
        
        public event System.EventHandler<RemakeCPLicenseCompletedEventArgs> RemakeCPLicenseCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> PushCertRequestCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> PushCertRequest2Completed;
        
        public event System.EventHandler<WhatNewByDateCompletedEventArgs> WhatNewByDateCompleted;
        
        public event System.EventHandler<WhatNewByVersionCompletedEventArgs> WhatNewByVersionCompleted;
        
        public event System.EventHandler<WhatNewByVersionExCompletedEventArgs> WhatNewByVersionExCompleted;
        
        public event System.EventHandler<WhatNewByDatePagedCompletedEventArgs> WhatNewByDatePagedCompleted;
        
        public event System.EventHandler<GetTaxDepartmentPostServerConfigCompletedEventArgs> GetTaxDepartmentPostServerConfigCompleted;
        
        public event System.EventHandler<UpdateTaxDepartmentPostServerConfigCompletedEventArgs> UpdateTaxDepartmentPostServerConfigCompleted;
        
        public event System.EventHandler<UpdateTaxDepartmentPostServerConfig2CompletedEventArgs> UpdateTaxDepartmentPostServerConfig2Completed;
        
        public event System.EventHandler<GetSONODictionaryCompletedEventArgs> GetSONODictionaryCompleted;
        
        public event System.EventHandler<GetHashSONODictionaryCompletedEventArgs> GetHashSONODictionaryCompleted;
        
        public event System.EventHandler<GetAllTaxDepartmentCodesCompletedEventArgs> GetAllTaxDepartmentCodesCompleted;
        
        public event System.EventHandler<GetHashAllTaxDepartmentCodesCompletedEventArgs> GetHashAllTaxDepartmentCodesCompleted;
        
        public event System.EventHandler<GetCriticalVersionCompletedEventArgs> GetCriticalVersionCompleted;
        
        public event System.EventHandler<GetCertificatesCompletedEventArgs> GetCertificatesCompleted;
        
        public event System.EventHandler<GetOkudInfoCompletedEventArgs> GetOkudInfoCompleted;
        
        public event System.EventHandler<GetCheckXmlInfoCompletedEventArgs> GetCheckXmlInfoCompleted;
        
        public System.IO.Stream ConvertForm4FssFromXmlToXls(System.IO.Stream xmlStream) {
            return base.Channel.ConvertForm4FssFromXmlToXls(xmlStream);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginConvertForm4FssFromXmlToXls(System.IO.Stream xmlStream, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginConvertForm4FssFromXmlToXls(xmlStream, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IO.Stream EndConvertForm4FssFromXmlToXls(System.IAsyncResult result) {
            return base.Channel.EndConvertForm4FssFromXmlToXls(result);
        }
        
        private System.IAsyncResult OnBeginConvertForm4FssFromXmlToXls(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.IO.Stream xmlStream = ((System.IO.Stream)(inValues[0]));
            return this.BeginConvertForm4FssFromXmlToXls(xmlStream, callback, asyncState);
        }
        
        private object[] OnEndConvertForm4FssFromXmlToXls(System.IAsyncResult result) {
            System.IO.Stream retVal = this.EndConvertForm4FssFromXmlToXls(result);
            return new object[] {
                    retVal};
        }
        
        private void OnConvertForm4FssFromXmlToXlsCompleted(object state) {
            if ((this.ConvertForm4FssFromXmlToXlsCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.ConvertForm4FssFromXmlToXlsCompleted(this, new ConvertForm4FssFromXmlToXlsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ConvertForm4FssFromXmlToXlsAsync(System.IO.Stream xmlStream) {
            this.ConvertForm4FssFromXmlToXlsAsync(xmlStream, null);
        }
        
        public void ConvertForm4FssFromXmlToXlsAsync(System.IO.Stream xmlStream, object userState) {
            if ((this.onBeginConvertForm4FssFromXmlToXlsDelegate == null)) {
                this.onBeginConvertForm4FssFromXmlToXlsDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginConvertForm4FssFromXmlToXls);
            }
            if ((this.onEndConvertForm4FssFromXmlToXlsDelegate == null)) {
                this.onEndConvertForm4FssFromXmlToXlsDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndConvertForm4FssFromXmlToXls);
            }
            if ((this.onConvertForm4FssFromXmlToXlsCompletedDelegate == null)) {
                this.onConvertForm4FssFromXmlToXlsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnConvertForm4FssFromXmlToXlsCompleted);
            }
            base.InvokeAsync(this.onBeginConvertForm4FssFromXmlToXlsDelegate, new object[] {
                        xmlStream}, this.onEndConvertForm4FssFromXmlToXlsDelegate, this.onConvertForm4FssFromXmlToXlsCompletedDelegate, userState);
        }
        
        public string GetFssElnServiceCertThumbprint() {
            return base.Channel.GetFssElnServiceCertThumbprint();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFssElnServiceCertThumbprint(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFssElnServiceCertThumbprint(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetFssElnServiceCertThumbprint(System.IAsyncResult result) {
            return base.Channel.EndGetFssElnServiceCertThumbprint(result);
        }
        
        private System.IAsyncResult OnBeginGetFssElnServiceCertThumbprint(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFssElnServiceCertThumbprint(callback, asyncState);
        }
        
        private object[] OnEndGetFssElnServiceCertThumbprint(System.IAsyncResult result) {
            string retVal = this.EndGetFssElnServiceCertThumbprint(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFssElnServiceCertThumbprintCompleted(object state) {
            if ((this.GetFssElnServiceCertThumbprintCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFssElnServiceCertThumbprintCompleted(this, new GetFssElnServiceCertThumbprintCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFssElnServiceCertThumbprintAsync() {
            this.GetFssElnServiceCertThumbprintAsync(null);
        }
        
        public void GetFssElnServiceCertThumbprintAsync(object userState) {
            if ((this.onBeginGetFssElnServiceCertThumbprintDelegate == null)) {
                this.onBeginGetFssElnServiceCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetFssElnServiceCertThumbprint);
            }
            if ((this.onEndGetFssElnServiceCertThumbprintDelegate == null)) {
                this.onEndGetFssElnServiceCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetFssElnServiceCertThumbprint);
            }
            if ((this.onGetFssElnServiceCertThumbprintCompletedDelegate == null)) {
                this.onGetFssElnServiceCertThumbprintCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFssElnServiceCertThumbprintCompleted);
            }
            base.InvokeAsync(this.onBeginGetFssElnServiceCertThumbprintDelegate, null, this.onEndGetFssElnServiceCertThumbprintDelegate, this.onGetFssElnServiceCertThumbprintCompletedDelegate, userState);
        }
        
        public byte[] GetFssElnServiceCert() {
            return base.Channel.GetFssElnServiceCert();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFssElnServiceCert(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFssElnServiceCert(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetFssElnServiceCert(System.IAsyncResult result) {
            return base.Channel.EndGetFssElnServiceCert(result);
        }
        
        private System.IAsyncResult OnBeginGetFssElnServiceCert(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFssElnServiceCert(callback, asyncState);
        }
        
        private object[] OnEndGetFssElnServiceCert(System.IAsyncResult result) {
            byte[] retVal = this.EndGetFssElnServiceCert(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFssElnServiceCertCompleted(object state) {
            if ((this.GetFssElnServiceCertCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFssElnServiceCertCompleted(this, new GetFssElnServiceCertCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFssElnServiceCertAsync() {
            this.GetFssElnServiceCertAsync(null);
        }
        
        public void GetFssElnServiceCertAsync(object userState) {
            if ((this.onBeginGetFssElnServiceCertDelegate == null)) {
                this.onBeginGetFssElnServiceCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetFssElnServiceCert);
            }
            if ((this.onEndGetFssElnServiceCertDelegate == null)) {
                this.onEndGetFssElnServiceCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetFssElnServiceCert);
            }
            if ((this.onGetFssElnServiceCertCompletedDelegate == null)) {
                this.onGetFssElnServiceCertCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFssElnServiceCertCompleted);
            }
            base.InvokeAsync(this.onBeginGetFssElnServiceCertDelegate, null, this.onEndGetFssElnServiceCertDelegate, this.onGetFssElnServiceCertCompletedDelegate, userState);
        }
        
        public byte[] ConvertFormWordToPdf(byte[] wordData) {
            return base.Channel.ConvertFormWordToPdf(wordData);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginConvertFormWordToPdf(byte[] wordData, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginConvertFormWordToPdf(wordData, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndConvertFormWordToPdf(System.IAsyncResult result) {
            return base.Channel.EndConvertFormWordToPdf(result);
        }
        
        private System.IAsyncResult OnBeginConvertFormWordToPdf(object[] inValues, System.AsyncCallback callback, object asyncState) {
            byte[] wordData = ((byte[])(inValues[0]));
            return this.BeginConvertFormWordToPdf(wordData, callback, asyncState);
        }
        
        private object[] OnEndConvertFormWordToPdf(System.IAsyncResult result) {
            byte[] retVal = this.EndConvertFormWordToPdf(result);
            return new object[] {
                    retVal};
        }
        
        private void OnConvertFormWordToPdfCompleted(object state) {
            if ((this.ConvertFormWordToPdfCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.ConvertFormWordToPdfCompleted(this, new ConvertFormWordToPdfCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ConvertFormWordToPdfAsync(byte[] wordData) {
            this.ConvertFormWordToPdfAsync(wordData, null);
        }
        
        public void ConvertFormWordToPdfAsync(byte[] wordData, object userState) {
            if ((this.onBeginConvertFormWordToPdfDelegate == null)) {
                this.onBeginConvertFormWordToPdfDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginConvertFormWordToPdf);
            }
            if ((this.onEndConvertFormWordToPdfDelegate == null)) {
                this.onEndConvertFormWordToPdfDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndConvertFormWordToPdf);
            }
            if ((this.onConvertFormWordToPdfCompletedDelegate == null)) {
                this.onConvertFormWordToPdfCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnConvertFormWordToPdfCompleted);
            }
            base.InvokeAsync(this.onBeginConvertFormWordToPdfDelegate, new object[] {
                        wordData}, this.onEndConvertFormWordToPdfDelegate, this.onConvertFormWordToPdfCompletedDelegate, userState);
        }
        
        public byte[] GetProductInfo() {
            return base.Channel.GetProductInfo();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetProductInfo(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProductInfo(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetProductInfo(System.IAsyncResult result) {
            return base.Channel.EndGetProductInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetProductInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetProductInfo(callback, asyncState);
        }
        
        private object[] OnEndGetProductInfo(System.IAsyncResult result) {
            byte[] retVal = this.EndGetProductInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetProductInfoCompleted(object state) {
            if ((this.GetProductInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProductInfoCompleted(this, new GetProductInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetProductInfoAsync() {
            this.GetProductInfoAsync(null);
        }
        
        public void GetProductInfoAsync(object userState) {
            if ((this.onBeginGetProductInfoDelegate == null)) {
                this.onBeginGetProductInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetProductInfo);
            }
            if ((this.onEndGetProductInfoDelegate == null)) {
                this.onEndGetProductInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetProductInfo);
            }
            if ((this.onGetProductInfoCompletedDelegate == null)) {
                this.onGetProductInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProductInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetProductInfoDelegate, null, this.onEndGetProductInfoDelegate, this.onGetProductInfoCompletedDelegate, userState);
        }
        
        public SyncServerInfo GetSyncServerInfo() {
            return base.Channel.GetSyncServerInfo();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetSyncServerInfo(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSyncServerInfo(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SyncServerInfo EndGetSyncServerInfo(System.IAsyncResult result) {
            return base.Channel.EndGetSyncServerInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetSyncServerInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetSyncServerInfo(callback, asyncState);
        }
        
        private object[] OnEndGetSyncServerInfo(System.IAsyncResult result) {
            SyncServerInfo retVal = this.EndGetSyncServerInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSyncServerInfoCompleted(object state) {
            if ((this.GetSyncServerInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetSyncServerInfoCompleted(this, new GetSyncServerInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSyncServerInfoAsync() {
            this.GetSyncServerInfoAsync(null);
        }
        
        public void GetSyncServerInfoAsync(object userState) {
            if ((this.onBeginGetSyncServerInfoDelegate == null)) {
                this.onBeginGetSyncServerInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetSyncServerInfo);
            }
            if ((this.onEndGetSyncServerInfoDelegate == null)) {
                this.onEndGetSyncServerInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetSyncServerInfo);
            }
            if ((this.onGetSyncServerInfoCompletedDelegate == null)) {
                this.onGetSyncServerInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSyncServerInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetSyncServerInfoDelegate, null, this.onEndGetSyncServerInfoDelegate, this.onGetSyncServerInfoCompletedDelegate, userState);
        }
        
        public CompanyData GetCompanyInfoFromStatement(string inn) {
            return base.Channel.GetCompanyInfoFromStatement(inn);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCompanyInfoFromStatement(string inn, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCompanyInfoFromStatement(inn, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CompanyData EndGetCompanyInfoFromStatement(System.IAsyncResult result) {
            return base.Channel.EndGetCompanyInfoFromStatement(result);
        }
        
        private System.IAsyncResult OnBeginGetCompanyInfoFromStatement(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string inn = ((string)(inValues[0]));
            return this.BeginGetCompanyInfoFromStatement(inn, callback, asyncState);
        }
        
        private object[] OnEndGetCompanyInfoFromStatement(System.IAsyncResult result) {
            CompanyData retVal = this.EndGetCompanyInfoFromStatement(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCompanyInfoFromStatementCompleted(object state) {
            if ((this.GetCompanyInfoFromStatementCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCompanyInfoFromStatementCompleted(this, new GetCompanyInfoFromStatementCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCompanyInfoFromStatementAsync(string inn) {
            this.GetCompanyInfoFromStatementAsync(inn, null);
        }
        
        public void GetCompanyInfoFromStatementAsync(string inn, object userState) {
            if ((this.onBeginGetCompanyInfoFromStatementDelegate == null)) {
                this.onBeginGetCompanyInfoFromStatementDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetCompanyInfoFromStatement);
            }
            if ((this.onEndGetCompanyInfoFromStatementDelegate == null)) {
                this.onEndGetCompanyInfoFromStatementDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetCompanyInfoFromStatement);
            }
            if ((this.onGetCompanyInfoFromStatementCompletedDelegate == null)) {
                this.onGetCompanyInfoFromStatementCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCompanyInfoFromStatementCompleted);
            }
            base.InvokeAsync(this.onBeginGetCompanyInfoFromStatementDelegate, new object[] {
                        inn}, this.onEndGetCompanyInfoFromStatementDelegate, this.onGetCompanyInfoFromStatementCompletedDelegate, userState);
        }
        
        public string GetFsrarCertThumbprint() {
            return base.Channel.GetFsrarCertThumbprint();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFsrarCertThumbprint(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFsrarCertThumbprint(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetFsrarCertThumbprint(System.IAsyncResult result) {
            return base.Channel.EndGetFsrarCertThumbprint(result);
        }
        
        private System.IAsyncResult OnBeginGetFsrarCertThumbprint(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFsrarCertThumbprint(callback, asyncState);
        }
        
        private object[] OnEndGetFsrarCertThumbprint(System.IAsyncResult result) {
            string retVal = this.EndGetFsrarCertThumbprint(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFsrarCertThumbprintCompleted(object state) {
            if ((this.GetFsrarCertThumbprintCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFsrarCertThumbprintCompleted(this, new GetFsrarCertThumbprintCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFsrarCertThumbprintAsync() {
            this.GetFsrarCertThumbprintAsync(null);
        }
        
        public void GetFsrarCertThumbprintAsync(object userState) {
            if ((this.onBeginGetFsrarCertThumbprintDelegate == null)) {
                this.onBeginGetFsrarCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetFsrarCertThumbprint);
            }
            if ((this.onEndGetFsrarCertThumbprintDelegate == null)) {
                this.onEndGetFsrarCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetFsrarCertThumbprint);
            }
            if ((this.onGetFsrarCertThumbprintCompletedDelegate == null)) {
                this.onGetFsrarCertThumbprintCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFsrarCertThumbprintCompleted);
            }
            base.InvokeAsync(this.onBeginGetFsrarCertThumbprintDelegate, null, this.onEndGetFsrarCertThumbprintDelegate, this.onGetFsrarCertThumbprintCompletedDelegate, userState);
        }
        
        public string GetExecutiveAuthorityCertThumbprint() {
            return base.Channel.GetExecutiveAuthorityCertThumbprint();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetExecutiveAuthorityCertThumbprint(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExecutiveAuthorityCertThumbprint(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetExecutiveAuthorityCertThumbprint(System.IAsyncResult result) {
            return base.Channel.EndGetExecutiveAuthorityCertThumbprint(result);
        }
        
        private System.IAsyncResult OnBeginGetExecutiveAuthorityCertThumbprint(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetExecutiveAuthorityCertThumbprint(callback, asyncState);
        }
        
        private object[] OnEndGetExecutiveAuthorityCertThumbprint(System.IAsyncResult result) {
            string retVal = this.EndGetExecutiveAuthorityCertThumbprint(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetExecutiveAuthorityCertThumbprintCompleted(object state) {
            if ((this.GetExecutiveAuthorityCertThumbprintCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetExecutiveAuthorityCertThumbprintCompleted(this, new GetExecutiveAuthorityCertThumbprintCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetExecutiveAuthorityCertThumbprintAsync() {
            this.GetExecutiveAuthorityCertThumbprintAsync(null);
        }
        
        public void GetExecutiveAuthorityCertThumbprintAsync(object userState) {
            if ((this.onBeginGetExecutiveAuthorityCertThumbprintDelegate == null)) {
                this.onBeginGetExecutiveAuthorityCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetExecutiveAuthorityCertThumbprint);
            }
            if ((this.onEndGetExecutiveAuthorityCertThumbprintDelegate == null)) {
                this.onEndGetExecutiveAuthorityCertThumbprintDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetExecutiveAuthorityCertThumbprint);
            }
            if ((this.onGetExecutiveAuthorityCertThumbprintCompletedDelegate == null)) {
                this.onGetExecutiveAuthorityCertThumbprintCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetExecutiveAuthorityCertThumbprintCompleted);
            }
            base.InvokeAsync(this.onBeginGetExecutiveAuthorityCertThumbprintDelegate, null, this.onEndGetExecutiveAuthorityCertThumbprintDelegate, this.onGetExecutiveAuthorityCertThumbprintCompletedDelegate, userState);
        }
        
        public byte[] GetFsrarCert() {
            return base.Channel.GetFsrarCert();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFsrarCert(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFsrarCert(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetFsrarCert(System.IAsyncResult result) {
            return base.Channel.EndGetFsrarCert(result);
        }
        
        private System.IAsyncResult OnBeginGetFsrarCert(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFsrarCert(callback, asyncState);
        }
        
        private object[] OnEndGetFsrarCert(System.IAsyncResult result) {
            byte[] retVal = this.EndGetFsrarCert(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFsrarCertCompleted(object state) {
            if ((this.GetFsrarCertCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFsrarCertCompleted(this, new GetFsrarCertCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFsrarCertAsync() {
            this.GetFsrarCertAsync(null);
        }
        
        public void GetFsrarCertAsync(object userState) {
            if ((this.onBeginGetFsrarCertDelegate == null)) {
                this.onBeginGetFsrarCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetFsrarCert);
            }
            if ((this.onEndGetFsrarCertDelegate == null)) {
                this.onEndGetFsrarCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetFsrarCert);
            }
            if ((this.onGetFsrarCertCompletedDelegate == null)) {
                this.onGetFsrarCertCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFsrarCertCompleted);
            }
            base.InvokeAsync(this.onBeginGetFsrarCertDelegate, null, this.onEndGetFsrarCertDelegate, this.onGetFsrarCertCompletedDelegate, userState);
        }
        
        public byte[] GetExecutiveAuthorityCert() {
            return base.Channel.GetExecutiveAuthorityCert();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetExecutiveAuthorityCert(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExecutiveAuthorityCert(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetExecutiveAuthorityCert(System.IAsyncResult result) {
            return base.Channel.EndGetExecutiveAuthorityCert(result);
        }
        
        private System.IAsyncResult OnBeginGetExecutiveAuthorityCert(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetExecutiveAuthorityCert(callback, asyncState);
        }
        
        private object[] OnEndGetExecutiveAuthorityCert(System.IAsyncResult result) {
            byte[] retVal = this.EndGetExecutiveAuthorityCert(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetExecutiveAuthorityCertCompleted(object state) {
            if ((this.GetExecutiveAuthorityCertCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetExecutiveAuthorityCertCompleted(this, new GetExecutiveAuthorityCertCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetExecutiveAuthorityCertAsync() {
            this.GetExecutiveAuthorityCertAsync(null);
        }
        
        public void GetExecutiveAuthorityCertAsync(object userState) {
            if ((this.onBeginGetExecutiveAuthorityCertDelegate == null)) {
                this.onBeginGetExecutiveAuthorityCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetExecutiveAuthorityCert);
            }
            if ((this.onEndGetExecutiveAuthorityCertDelegate == null)) {
                this.onEndGetExecutiveAuthorityCertDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetExecutiveAuthorityCert);
            }
            if ((this.onGetExecutiveAuthorityCertCompletedDelegate == null)) {
                this.onGetExecutiveAuthorityCertCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetExecutiveAuthorityCertCompleted);
            }
            base.InvokeAsync(this.onBeginGetExecutiveAuthorityCertDelegate, null, this.onEndGetExecutiveAuthorityCertDelegate, this.onGetExecutiveAuthorityCertCompletedDelegate, userState);
        }
        
        public string GetOKATODictionaryHash() {
            return base.Channel.GetOKATODictionaryHash();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOKATODictionaryHash(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOKATODictionaryHash(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetOKATODictionaryHash(System.IAsyncResult result) {
            return base.Channel.EndGetOKATODictionaryHash(result);
        }
        
        private System.IAsyncResult OnBeginGetOKATODictionaryHash(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetOKATODictionaryHash(callback, asyncState);
        }
        
        private object[] OnEndGetOKATODictionaryHash(System.IAsyncResult result) {
            string retVal = this.EndGetOKATODictionaryHash(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOKATODictionaryHashCompleted(object state) {
            if ((this.GetOKATODictionaryHashCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOKATODictionaryHashCompleted(this, new GetOKATODictionaryHashCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOKATODictionaryHashAsync() {
            this.GetOKATODictionaryHashAsync(null);
        }
        
        public void GetOKATODictionaryHashAsync(object userState) {
            if ((this.onBeginGetOKATODictionaryHashDelegate == null)) {
                this.onBeginGetOKATODictionaryHashDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetOKATODictionaryHash);
            }
            if ((this.onEndGetOKATODictionaryHashDelegate == null)) {
                this.onEndGetOKATODictionaryHashDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetOKATODictionaryHash);
            }
            if ((this.onGetOKATODictionaryHashCompletedDelegate == null)) {
                this.onGetOKATODictionaryHashCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOKATODictionaryHashCompleted);
            }
            base.InvokeAsync(this.onBeginGetOKATODictionaryHashDelegate, null, this.onEndGetOKATODictionaryHashDelegate, this.onGetOKATODictionaryHashCompletedDelegate, userState);
        }
        
        public byte[] GetOKATODictionaryContent() {
            return base.Channel.GetOKATODictionaryContent();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOKATODictionaryContent(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOKATODictionaryContent(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetOKATODictionaryContent(System.IAsyncResult result) {
            return base.Channel.EndGetOKATODictionaryContent(result);
        }
        
        private System.IAsyncResult OnBeginGetOKATODictionaryContent(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetOKATODictionaryContent(callback, asyncState);
        }
        
        private object[] OnEndGetOKATODictionaryContent(System.IAsyncResult result) {
            byte[] retVal = this.EndGetOKATODictionaryContent(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOKATODictionaryContentCompleted(object state) {
            if ((this.GetOKATODictionaryContentCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOKATODictionaryContentCompleted(this, new GetOKATODictionaryContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOKATODictionaryContentAsync() {
            this.GetOKATODictionaryContentAsync(null);
        }
        
        public void GetOKATODictionaryContentAsync(object userState) {
            if ((this.onBeginGetOKATODictionaryContentDelegate == null)) {
                this.onBeginGetOKATODictionaryContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetOKATODictionaryContent);
            }
            if ((this.onEndGetOKATODictionaryContentDelegate == null)) {
                this.onEndGetOKATODictionaryContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetOKATODictionaryContent);
            }
            if ((this.onGetOKATODictionaryContentCompletedDelegate == null)) {
                this.onGetOKATODictionaryContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOKATODictionaryContentCompleted);
            }
            base.InvokeAsync(this.onBeginGetOKATODictionaryContentDelegate, null, this.onEndGetOKATODictionaryContentDelegate, this.onGetOKATODictionaryContentCompletedDelegate, userState);
        }
        
        public string GetOKTMODictionaryHash() {
            return base.Channel.GetOKTMODictionaryHash();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOKTMODictionaryHash(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOKTMODictionaryHash(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetOKTMODictionaryHash(System.IAsyncResult result) {
            return base.Channel.EndGetOKTMODictionaryHash(result);
        }
        
        private System.IAsyncResult OnBeginGetOKTMODictionaryHash(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetOKTMODictionaryHash(callback, asyncState);
        }
        
        private object[] OnEndGetOKTMODictionaryHash(System.IAsyncResult result) {
            string retVal = this.EndGetOKTMODictionaryHash(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOKTMODictionaryHashCompleted(object state) {
            if ((this.GetOKTMODictionaryHashCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOKTMODictionaryHashCompleted(this, new GetOKTMODictionaryHashCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOKTMODictionaryHashAsync() {
            this.GetOKTMODictionaryHashAsync(null);
        }
        
        public void GetOKTMODictionaryHashAsync(object userState) {
            if ((this.onBeginGetOKTMODictionaryHashDelegate == null)) {
                this.onBeginGetOKTMODictionaryHashDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetOKTMODictionaryHash);
            }
            if ((this.onEndGetOKTMODictionaryHashDelegate == null)) {
                this.onEndGetOKTMODictionaryHashDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetOKTMODictionaryHash);
            }
            if ((this.onGetOKTMODictionaryHashCompletedDelegate == null)) {
                this.onGetOKTMODictionaryHashCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOKTMODictionaryHashCompleted);
            }
            base.InvokeAsync(this.onBeginGetOKTMODictionaryHashDelegate, null, this.onEndGetOKTMODictionaryHashDelegate, this.onGetOKTMODictionaryHashCompletedDelegate, userState);
        }
        
        public byte[] GetOKTMODictionaryContent() {
            return base.Channel.GetOKTMODictionaryContent();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOKTMODictionaryContent(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOKTMODictionaryContent(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetOKTMODictionaryContent(System.IAsyncResult result) {
            return base.Channel.EndGetOKTMODictionaryContent(result);
        }
        
        private System.IAsyncResult OnBeginGetOKTMODictionaryContent(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetOKTMODictionaryContent(callback, asyncState);
        }
        
        private object[] OnEndGetOKTMODictionaryContent(System.IAsyncResult result) {
            byte[] retVal = this.EndGetOKTMODictionaryContent(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOKTMODictionaryContentCompleted(object state) {
            if ((this.GetOKTMODictionaryContentCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOKTMODictionaryContentCompleted(this, new GetOKTMODictionaryContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOKTMODictionaryContentAsync() {
            this.GetOKTMODictionaryContentAsync(null);
        }
        
        public void GetOKTMODictionaryContentAsync(object userState) {
            if ((this.onBeginGetOKTMODictionaryContentDelegate == null)) {
                this.onBeginGetOKTMODictionaryContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetOKTMODictionaryContent);
            }
            if ((this.onEndGetOKTMODictionaryContentDelegate == null)) {
                this.onEndGetOKTMODictionaryContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetOKTMODictionaryContent);
            }
            if ((this.onGetOKTMODictionaryContentCompletedDelegate == null)) {
                this.onGetOKTMODictionaryContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOKTMODictionaryContentCompleted);
            }
            base.InvokeAsync(this.onBeginGetOKTMODictionaryContentDelegate, null, this.onEndGetOKTMODictionaryContentDelegate, this.onGetOKTMODictionaryContentCompletedDelegate, userState);
        }
        
        public FlcUpdateDTO GetFlcUpdates() {
            return base.Channel.GetFlcUpdates();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFlcUpdates(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFlcUpdates(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FlcUpdateDTO EndGetFlcUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetFlcUpdates(result);
        }
        
        private System.IAsyncResult OnBeginGetFlcUpdates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFlcUpdates(callback, asyncState);
        }
        
        private object[] OnEndGetFlcUpdates(System.IAsyncResult result) {
            FlcUpdateDTO retVal = this.EndGetFlcUpdates(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFlcUpdatesCompleted(object state) {
            if ((this.GetFlcUpdatesCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFlcUpdatesCompleted(this, new GetFlcUpdatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFlcUpdatesAsync() {
            this.GetFlcUpdatesAsync(null);
        }
        
        public void GetFlcUpdatesAsync(object userState) {
            if ((this.onBeginGetFlcUpdatesDelegate == null)) {
                this.onBeginGetFlcUpdatesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetFlcUpdates);
            }
            if ((this.onEndGetFlcUpdatesDelegate == null)) {
                this.onEndGetFlcUpdatesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetFlcUpdates);
            }
            if ((this.onGetFlcUpdatesCompletedDelegate == null)) {
                this.onGetFlcUpdatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFlcUpdatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetFlcUpdatesDelegate, null, this.onEndGetFlcUpdatesDelegate, this.onGetFlcUpdatesCompletedDelegate, userState);
        }
        
        public void Ping() {
            base.Channel.Ping();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPing(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndPing(System.IAsyncResult result) {
            base.Channel.EndPing(result);
        }
        
        private System.IAsyncResult OnBeginPing(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginPing(callback, asyncState);
        }
        
        private object[] OnEndPing(System.IAsyncResult result) {
            this.EndPing(result);
            return null;
        }
        
        private void OnPingCompleted(object state) {
            if ((this.PingCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.PingCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PingAsync() {
            this.PingAsync(null);
        }
        
        public void PingAsync(object userState) {
            if ((this.onBeginPingDelegate == null)) {
                this.onBeginPingDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginPing);
            }
            if ((this.onEndPingDelegate == null)) {
                this.onEndPingDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndPing);
            }
            if ((this.onPingCompletedDelegate == null)) {
                this.onPingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPingCompleted);
            }
            base.InvokeAsync(this.onBeginPingDelegate, null, this.onEndPingDelegate, this.onPingCompletedDelegate, userState);
        }
        
        public UpdateInfo GetUpdateInfo(string productID) {
            return base.Channel.GetUpdateInfo(productID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateInfo(string productID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateInfo(productID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public UpdateInfo EndGetUpdateInfo(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string productID = ((string)(inValues[0]));
            return this.BeginGetUpdateInfo(productID, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateInfo(System.IAsyncResult result) {
            UpdateInfo retVal = this.EndGetUpdateInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateInfoCompleted(object state) {
            if ((this.GetUpdateInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateInfoCompleted(this, new GetUpdateInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateInfoAsync(string productID) {
            this.GetUpdateInfoAsync(productID, null);
        }
        
        public void GetUpdateInfoAsync(string productID, object userState) {
            if ((this.onBeginGetUpdateInfoDelegate == null)) {
                this.onBeginGetUpdateInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateInfo);
            }
            if ((this.onEndGetUpdateInfoDelegate == null)) {
                this.onEndGetUpdateInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateInfo);
            }
            if ((this.onGetUpdateInfoCompletedDelegate == null)) {
                this.onGetUpdateInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateInfoDelegate, new object[] {
                        productID}, this.onEndGetUpdateInfoDelegate, this.onGetUpdateInfoCompletedDelegate, userState);
        }
        
        public UpdateInfo GetUpdateInfoRTM(string ProductID, System.Version RTMVersion) {
            return base.Channel.GetUpdateInfoRTM(ProductID, RTMVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateInfoRTM(string ProductID, System.Version RTMVersion, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateInfoRTM(ProductID, RTMVersion, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public UpdateInfo EndGetUpdateInfoRTM(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateInfoRTM(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateInfoRTM(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ProductID = ((string)(inValues[0]));
            System.Version RTMVersion = ((System.Version)(inValues[1]));
            return this.BeginGetUpdateInfoRTM(ProductID, RTMVersion, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateInfoRTM(System.IAsyncResult result) {
            UpdateInfo retVal = this.EndGetUpdateInfoRTM(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateInfoRTMCompleted(object state) {
            if ((this.GetUpdateInfoRTMCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateInfoRTMCompleted(this, new GetUpdateInfoRTMCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateInfoRTMAsync(string ProductID, System.Version RTMVersion) {
            this.GetUpdateInfoRTMAsync(ProductID, RTMVersion, null);
        }
        
        public void GetUpdateInfoRTMAsync(string ProductID, System.Version RTMVersion, object userState) {
            if ((this.onBeginGetUpdateInfoRTMDelegate == null)) {
                this.onBeginGetUpdateInfoRTMDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateInfoRTM);
            }
            if ((this.onEndGetUpdateInfoRTMDelegate == null)) {
                this.onEndGetUpdateInfoRTMDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateInfoRTM);
            }
            if ((this.onGetUpdateInfoRTMCompletedDelegate == null)) {
                this.onGetUpdateInfoRTMCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfoRTMCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateInfoRTMDelegate, new object[] {
                        ProductID,
                        RTMVersion}, this.onEndGetUpdateInfoRTMDelegate, this.onGetUpdateInfoRTMCompletedDelegate, userState);
        }
        
        public System.IO.Stream GetUpdateStream(string productID, UpdateInfo updateInfo, long offset) {
            return base.Channel.GetUpdateStream(productID, updateInfo, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateStream(string productID, UpdateInfo updateInfo, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateStream(productID, updateInfo, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IO.Stream EndGetUpdateStream(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateStream(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateStream(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string productID = ((string)(inValues[0]));
            UpdateInfo updateInfo = ((UpdateInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateStream(productID, updateInfo, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateStream(System.IAsyncResult result) {
            System.IO.Stream retVal = this.EndGetUpdateStream(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateStreamCompleted(object state) {
            if ((this.GetUpdateStreamCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateStreamCompleted(this, new GetUpdateStreamCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateStreamAsync(string productID, UpdateInfo updateInfo, long offset) {
            this.GetUpdateStreamAsync(productID, updateInfo, offset, null);
        }
        
        public void GetUpdateStreamAsync(string productID, UpdateInfo updateInfo, long offset, object userState) {
            if ((this.onBeginGetUpdateStreamDelegate == null)) {
                this.onBeginGetUpdateStreamDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateStream);
            }
            if ((this.onEndGetUpdateStreamDelegate == null)) {
                this.onEndGetUpdateStreamDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateStream);
            }
            if ((this.onGetUpdateStreamCompletedDelegate == null)) {
                this.onGetUpdateStreamCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateStreamCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateStreamDelegate, new object[] {
                        productID,
                        updateInfo,
                        offset}, this.onEndGetUpdateStreamDelegate, this.onGetUpdateStreamCompletedDelegate, userState);
        }
        
        public ContentDTO GetUpdateContent(string productID, UpdateInfo updateInfo, long offset) {
            return base.Channel.GetUpdateContent(productID, updateInfo, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateContent(string productID, UpdateInfo updateInfo, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateContent(productID, updateInfo, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentDTO EndGetUpdateContent(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateContent(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateContent(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string productID = ((string)(inValues[0]));
            UpdateInfo updateInfo = ((UpdateInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateContent(productID, updateInfo, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateContent(System.IAsyncResult result) {
            ContentDTO retVal = this.EndGetUpdateContent(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateContentCompleted(object state) {
            if ((this.GetUpdateContentCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateContentCompleted(this, new GetUpdateContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateContentAsync(string productID, UpdateInfo updateInfo, long offset) {
            this.GetUpdateContentAsync(productID, updateInfo, offset, null);
        }
        
        public void GetUpdateContentAsync(string productID, UpdateInfo updateInfo, long offset, object userState) {
            if ((this.onBeginGetUpdateContentDelegate == null)) {
                this.onBeginGetUpdateContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateContent);
            }
            if ((this.onEndGetUpdateContentDelegate == null)) {
                this.onEndGetUpdateContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateContent);
            }
            if ((this.onGetUpdateContentCompletedDelegate == null)) {
                this.onGetUpdateContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateContentCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateContentDelegate, new object[] {
                        productID,
                        updateInfo,
                        offset}, this.onEndGetUpdateContentDelegate, this.onGetUpdateContentCompletedDelegate, userState);
        }
        
        public UpdateExtensionInfo[] GetUpdateExtensions(UpdateExtensionId id) {
            return base.Channel.GetUpdateExtensions(id);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateExtensions(UpdateExtensionId id, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateExtensions(id, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public UpdateExtensionInfo[] EndGetUpdateExtensions(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateExtensions(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateExtensions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            UpdateExtensionId id = ((UpdateExtensionId)(inValues[0]));
            return this.BeginGetUpdateExtensions(id, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateExtensions(System.IAsyncResult result) {
            UpdateExtensionInfo[] retVal = this.EndGetUpdateExtensions(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateExtensionsCompleted(object state) {
            if ((this.GetUpdateExtensionsCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateExtensionsCompleted(this, new GetUpdateExtensionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateExtensionsAsync(UpdateExtensionId id) {
            this.GetUpdateExtensionsAsync(id, null);
        }
        
        public void GetUpdateExtensionsAsync(UpdateExtensionId id, object userState) {
            if ((this.onBeginGetUpdateExtensionsDelegate == null)) {
                this.onBeginGetUpdateExtensionsDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateExtensions);
            }
            if ((this.onEndGetUpdateExtensionsDelegate == null)) {
                this.onEndGetUpdateExtensionsDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateExtensions);
            }
            if ((this.onGetUpdateExtensionsCompletedDelegate == null)) {
                this.onGetUpdateExtensionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateExtensionsCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateExtensionsDelegate, new object[] {
                        id}, this.onEndGetUpdateExtensionsDelegate, this.onGetUpdateExtensionsCompletedDelegate, userState);
        }
        
        public System.IO.Stream GetUpdateExtentsion(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            return base.Channel.GetUpdateExtentsion(id, info, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateExtentsion(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateExtentsion(id, info, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IO.Stream EndGetUpdateExtentsion(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateExtentsion(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateExtentsion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            UpdateExtensionId id = ((UpdateExtensionId)(inValues[0]));
            UpdateExtensionInfo info = ((UpdateExtensionInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateExtentsion(id, info, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateExtentsion(System.IAsyncResult result) {
            System.IO.Stream retVal = this.EndGetUpdateExtentsion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateExtentsionCompleted(object state) {
            if ((this.GetUpdateExtentsionCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateExtentsionCompleted(this, new GetUpdateExtentsionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateExtentsionAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            this.GetUpdateExtentsionAsync(id, info, offset, null);
        }
        
        public void GetUpdateExtentsionAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset, object userState) {
            if ((this.onBeginGetUpdateExtentsionDelegate == null)) {
                this.onBeginGetUpdateExtentsionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateExtentsion);
            }
            if ((this.onEndGetUpdateExtentsionDelegate == null)) {
                this.onEndGetUpdateExtentsionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateExtentsion);
            }
            if ((this.onGetUpdateExtentsionCompletedDelegate == null)) {
                this.onGetUpdateExtentsionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateExtentsionCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateExtentsionDelegate, new object[] {
                        id,
                        info,
                        offset}, this.onEndGetUpdateExtentsionDelegate, this.onGetUpdateExtentsionCompletedDelegate, userState);
        }
        
        public ContentDTO GetUpdateExtentsionContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            return base.Channel.GetUpdateExtentsionContent(id, info, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateExtentsionContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateExtentsionContent(id, info, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentDTO EndGetUpdateExtentsionContent(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateExtentsionContent(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateExtentsionContent(object[] inValues, System.AsyncCallback callback, object asyncState) {
            UpdateExtensionId id = ((UpdateExtensionId)(inValues[0]));
            UpdateExtensionInfo info = ((UpdateExtensionInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateExtentsionContent(id, info, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateExtentsionContent(System.IAsyncResult result) {
            ContentDTO retVal = this.EndGetUpdateExtentsionContent(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateExtentsionContentCompleted(object state) {
            if ((this.GetUpdateExtentsionContentCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateExtentsionContentCompleted(this, new GetUpdateExtentsionContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateExtentsionContentAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            this.GetUpdateExtentsionContentAsync(id, info, offset, null);
        }
        
        public void GetUpdateExtentsionContentAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset, object userState) {
            if ((this.onBeginGetUpdateExtentsionContentDelegate == null)) {
                this.onBeginGetUpdateExtentsionContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateExtentsionContent);
            }
            if ((this.onEndGetUpdateExtentsionContentDelegate == null)) {
                this.onEndGetUpdateExtentsionContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateExtentsionContent);
            }
            if ((this.onGetUpdateExtentsionContentCompletedDelegate == null)) {
                this.onGetUpdateExtentsionContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateExtentsionContentCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateExtentsionContentDelegate, new object[] {
                        id,
                        info,
                        offset}, this.onEndGetUpdateExtentsionContentDelegate, this.onGetUpdateExtentsionContentCompletedDelegate, userState);
        }
        
        public System.IO.Stream GetUpdateExtentsionZip(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            return base.Channel.GetUpdateExtentsionZip(id, info, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateExtentsionZip(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateExtentsionZip(id, info, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IO.Stream EndGetUpdateExtentsionZip(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateExtentsionZip(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateExtentsionZip(object[] inValues, System.AsyncCallback callback, object asyncState) {
            UpdateExtensionId id = ((UpdateExtensionId)(inValues[0]));
            UpdateExtensionInfo info = ((UpdateExtensionInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateExtentsionZip(id, info, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateExtentsionZip(System.IAsyncResult result) {
            System.IO.Stream retVal = this.EndGetUpdateExtentsionZip(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateExtentsionZipCompleted(object state) {
            if ((this.GetUpdateExtentsionZipCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateExtentsionZipCompleted(this, new GetUpdateExtentsionZipCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateExtentsionZipAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            this.GetUpdateExtentsionZipAsync(id, info, offset, null);
        }
        
        public void GetUpdateExtentsionZipAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset, object userState) {
            if ((this.onBeginGetUpdateExtentsionZipDelegate == null)) {
                this.onBeginGetUpdateExtentsionZipDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateExtentsionZip);
            }
            if ((this.onEndGetUpdateExtentsionZipDelegate == null)) {
                this.onEndGetUpdateExtentsionZipDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateExtentsionZip);
            }
            if ((this.onGetUpdateExtentsionZipCompletedDelegate == null)) {
                this.onGetUpdateExtentsionZipCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateExtentsionZipCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateExtentsionZipDelegate, new object[] {
                        id,
                        info,
                        offset}, this.onEndGetUpdateExtentsionZipDelegate, this.onGetUpdateExtentsionZipCompletedDelegate, userState);
        }
        
        public ContentDTO GetUpdateExtentsionZipContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            return base.Channel.GetUpdateExtentsionZipContent(id, info, offset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpdateExtentsionZipContent(UpdateExtensionId id, UpdateExtensionInfo info, long offset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdateExtentsionZipContent(id, info, offset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentDTO EndGetUpdateExtentsionZipContent(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateExtentsionZipContent(result);
        }
        
        private System.IAsyncResult OnBeginGetUpdateExtentsionZipContent(object[] inValues, System.AsyncCallback callback, object asyncState) {
            UpdateExtensionId id = ((UpdateExtensionId)(inValues[0]));
            UpdateExtensionInfo info = ((UpdateExtensionInfo)(inValues[1]));
            long offset = ((long)(inValues[2]));
            return this.BeginGetUpdateExtentsionZipContent(id, info, offset, callback, asyncState);
        }
        
        private object[] OnEndGetUpdateExtentsionZipContent(System.IAsyncResult result) {
            ContentDTO retVal = this.EndGetUpdateExtentsionZipContent(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpdateExtentsionZipContentCompleted(object state) {
            if ((this.GetUpdateExtentsionZipContentCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdateExtentsionZipContentCompleted(this, new GetUpdateExtentsionZipContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUpdateExtentsionZipContentAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset) {
            this.GetUpdateExtentsionZipContentAsync(id, info, offset, null);
        }
        
        public void GetUpdateExtentsionZipContentAsync(UpdateExtensionId id, UpdateExtensionInfo info, long offset, object userState) {
            if ((this.onBeginGetUpdateExtentsionZipContentDelegate == null)) {
                this.onBeginGetUpdateExtentsionZipContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetUpdateExtentsionZipContent);
            }
            if ((this.onEndGetUpdateExtentsionZipContentDelegate == null)) {
                this.onEndGetUpdateExtentsionZipContentDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetUpdateExtentsionZipContent);
            }
            if ((this.onGetUpdateExtentsionZipContentCompletedDelegate == null)) {
                this.onGetUpdateExtentsionZipContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdateExtentsionZipContentCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdateExtentsionZipContentDelegate, new object[] {
                        id,
                        info,
                        offset}, this.onEndGetUpdateExtentsionZipContentDelegate, this.onGetUpdateExtentsionZipContentCompletedDelegate, userState);
        }
        
        public string RemakeCPLicense(string oldLic) {
            return base.Channel.RemakeCPLicense(oldLic);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemakeCPLicense(string oldLic, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemakeCPLicense(oldLic, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndRemakeCPLicense(System.IAsyncResult result) {
            return base.Channel.EndRemakeCPLicense(result);
        }
        
        private System.IAsyncResult OnBeginRemakeCPLicense(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string oldLic = ((string)(inValues[0]));
            return this.BeginRemakeCPLicense(oldLic, callback, asyncState);
        }
        
        private object[] OnEndRemakeCPLicense(System.IAsyncResult result) {
            string retVal = this.EndRemakeCPLicense(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRemakeCPLicenseCompleted(object state) {
            if ((this.RemakeCPLicenseCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemakeCPLicenseCompleted(this, new RemakeCPLicenseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemakeCPLicenseAsync(string oldLic) {
            this.RemakeCPLicenseAsync(oldLic, null);
        }
        
        public void RemakeCPLicenseAsync(string oldLic, object userState) {
            if ((this.onBeginRemakeCPLicenseDelegate == null)) {
                this.onBeginRemakeCPLicenseDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginRemakeCPLicense);
            }
            if ((this.onEndRemakeCPLicenseDelegate == null)) {
                this.onEndRemakeCPLicenseDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndRemakeCPLicense);
            }
            if ((this.onRemakeCPLicenseCompletedDelegate == null)) {
                this.onRemakeCPLicenseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemakeCPLicenseCompleted);
            }
            base.InvokeAsync(this.onBeginRemakeCPLicenseDelegate, new object[] {
                        oldLic}, this.onEndRemakeCPLicenseDelegate, this.onRemakeCPLicenseCompletedDelegate, userState);
        }
        
        public void PushCertRequest(System.IO.Stream req) {
            base.Channel.PushCertRequest(req);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPushCertRequest(System.IO.Stream req, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPushCertRequest(req, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndPushCertRequest(System.IAsyncResult result) {
            base.Channel.EndPushCertRequest(result);
        }
        
        private System.IAsyncResult OnBeginPushCertRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.IO.Stream req = ((System.IO.Stream)(inValues[0]));
            return this.BeginPushCertRequest(req, callback, asyncState);
        }
        
        private object[] OnEndPushCertRequest(System.IAsyncResult result) {
            this.EndPushCertRequest(result);
            return null;
        }
        
        private void OnPushCertRequestCompleted(object state) {
            if ((this.PushCertRequestCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.PushCertRequestCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PushCertRequestAsync(System.IO.Stream req) {
            this.PushCertRequestAsync(req, null);
        }
        
        public void PushCertRequestAsync(System.IO.Stream req, object userState) {
            if ((this.onBeginPushCertRequestDelegate == null)) {
                this.onBeginPushCertRequestDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginPushCertRequest);
            }
            if ((this.onEndPushCertRequestDelegate == null)) {
                this.onEndPushCertRequestDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndPushCertRequest);
            }
            if ((this.onPushCertRequestCompletedDelegate == null)) {
                this.onPushCertRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPushCertRequestCompleted);
            }
            base.InvokeAsync(this.onBeginPushCertRequestDelegate, new object[] {
                        req}, this.onEndPushCertRequestDelegate, this.onPushCertRequestCompletedDelegate, userState);
        }
        
        public void PushCertRequest2(System.IO.Stream req) {
            base.Channel.PushCertRequest2(req);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPushCertRequest2(System.IO.Stream req, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPushCertRequest2(req, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndPushCertRequest2(System.IAsyncResult result) {
            base.Channel.EndPushCertRequest2(result);
        }
        
        private System.IAsyncResult OnBeginPushCertRequest2(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.IO.Stream req = ((System.IO.Stream)(inValues[0]));
            return this.BeginPushCertRequest2(req, callback, asyncState);
        }
        
        private object[] OnEndPushCertRequest2(System.IAsyncResult result) {
            this.EndPushCertRequest2(result);
            return null;
        }
        
        private void OnPushCertRequest2Completed(object state) {
            if ((this.PushCertRequest2Completed != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.PushCertRequest2Completed(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PushCertRequest2Async(System.IO.Stream req) {
            this.PushCertRequest2Async(req, null);
        }
        
        public void PushCertRequest2Async(System.IO.Stream req, object userState) {
            if ((this.onBeginPushCertRequest2Delegate == null)) {
                this.onBeginPushCertRequest2Delegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginPushCertRequest2);
            }
            if ((this.onEndPushCertRequest2Delegate == null)) {
                this.onEndPushCertRequest2Delegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndPushCertRequest2);
            }
            if ((this.onPushCertRequest2CompletedDelegate == null)) {
                this.onPushCertRequest2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPushCertRequest2Completed);
            }
            base.InvokeAsync(this.onBeginPushCertRequest2Delegate, new object[] {
                        req}, this.onEndPushCertRequest2Delegate, this.onPushCertRequest2CompletedDelegate, userState);
        }
        
        public NewsItem[] WhatNewByDate(string category, System.DateTime actualDate) {
            return base.Channel.WhatNewByDate(category, actualDate);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginWhatNewByDate(string category, System.DateTime actualDate, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWhatNewByDate(category, actualDate, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NewsItem[] EndWhatNewByDate(System.IAsyncResult result) {
            return base.Channel.EndWhatNewByDate(result);
        }
        
        private System.IAsyncResult OnBeginWhatNewByDate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string category = ((string)(inValues[0]));
            System.DateTime actualDate = ((System.DateTime)(inValues[1]));
            return this.BeginWhatNewByDate(category, actualDate, callback, asyncState);
        }
        
        private object[] OnEndWhatNewByDate(System.IAsyncResult result) {
            NewsItem[] retVal = this.EndWhatNewByDate(result);
            return new object[] {
                    retVal};
        }
        
        private void OnWhatNewByDateCompleted(object state) {
            if ((this.WhatNewByDateCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.WhatNewByDateCompleted(this, new WhatNewByDateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WhatNewByDateAsync(string category, System.DateTime actualDate) {
            this.WhatNewByDateAsync(category, actualDate, null);
        }
        
        public void WhatNewByDateAsync(string category, System.DateTime actualDate, object userState) {
            if ((this.onBeginWhatNewByDateDelegate == null)) {
                this.onBeginWhatNewByDateDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginWhatNewByDate);
            }
            if ((this.onEndWhatNewByDateDelegate == null)) {
                this.onEndWhatNewByDateDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndWhatNewByDate);
            }
            if ((this.onWhatNewByDateCompletedDelegate == null)) {
                this.onWhatNewByDateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWhatNewByDateCompleted);
            }
            base.InvokeAsync(this.onBeginWhatNewByDateDelegate, new object[] {
                        category,
                        actualDate}, this.onEndWhatNewByDateDelegate, this.onWhatNewByDateCompletedDelegate, userState);
        }
        
        public NewsItem[] WhatNewByVersion(string category, System.Version fromVersion, System.Version toVersion) {
            return base.Channel.WhatNewByVersion(category, fromVersion, toVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginWhatNewByVersion(string category, System.Version fromVersion, System.Version toVersion, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWhatNewByVersion(category, fromVersion, toVersion, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NewsItem[] EndWhatNewByVersion(System.IAsyncResult result) {
            return base.Channel.EndWhatNewByVersion(result);
        }
        
        private System.IAsyncResult OnBeginWhatNewByVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string category = ((string)(inValues[0]));
            System.Version fromVersion = ((System.Version)(inValues[1]));
            System.Version toVersion = ((System.Version)(inValues[2]));
            return this.BeginWhatNewByVersion(category, fromVersion, toVersion, callback, asyncState);
        }
        
        private object[] OnEndWhatNewByVersion(System.IAsyncResult result) {
            NewsItem[] retVal = this.EndWhatNewByVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnWhatNewByVersionCompleted(object state) {
            if ((this.WhatNewByVersionCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.WhatNewByVersionCompleted(this, new WhatNewByVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WhatNewByVersionAsync(string category, System.Version fromVersion, System.Version toVersion) {
            this.WhatNewByVersionAsync(category, fromVersion, toVersion, null);
        }
        
        public void WhatNewByVersionAsync(string category, System.Version fromVersion, System.Version toVersion, object userState) {
            if ((this.onBeginWhatNewByVersionDelegate == null)) {
                this.onBeginWhatNewByVersionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginWhatNewByVersion);
            }
            if ((this.onEndWhatNewByVersionDelegate == null)) {
                this.onEndWhatNewByVersionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndWhatNewByVersion);
            }
            if ((this.onWhatNewByVersionCompletedDelegate == null)) {
                this.onWhatNewByVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWhatNewByVersionCompleted);
            }
            base.InvokeAsync(this.onBeginWhatNewByVersionDelegate, new object[] {
                        category,
                        fromVersion,
                        toVersion}, this.onEndWhatNewByVersionDelegate, this.onWhatNewByVersionCompletedDelegate, userState);
        }
        
        public NewsItemEx[] WhatNewByVersionEx(string category, System.Version fromVersion, System.Version toVersion) {
            return base.Channel.WhatNewByVersionEx(category, fromVersion, toVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginWhatNewByVersionEx(string category, System.Version fromVersion, System.Version toVersion, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWhatNewByVersionEx(category, fromVersion, toVersion, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NewsItemEx[] EndWhatNewByVersionEx(System.IAsyncResult result) {
            return base.Channel.EndWhatNewByVersionEx(result);
        }
        
        private System.IAsyncResult OnBeginWhatNewByVersionEx(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string category = ((string)(inValues[0]));
            System.Version fromVersion = ((System.Version)(inValues[1]));
            System.Version toVersion = ((System.Version)(inValues[2]));
            return this.BeginWhatNewByVersionEx(category, fromVersion, toVersion, callback, asyncState);
        }
        
        private object[] OnEndWhatNewByVersionEx(System.IAsyncResult result) {
            NewsItemEx[] retVal = this.EndWhatNewByVersionEx(result);
            return new object[] {
                    retVal};
        }
        
        private void OnWhatNewByVersionExCompleted(object state) {
            if ((this.WhatNewByVersionExCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.WhatNewByVersionExCompleted(this, new WhatNewByVersionExCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WhatNewByVersionExAsync(string category, System.Version fromVersion, System.Version toVersion) {
            this.WhatNewByVersionExAsync(category, fromVersion, toVersion, null);
        }
        
        public void WhatNewByVersionExAsync(string category, System.Version fromVersion, System.Version toVersion, object userState) {
            if ((this.onBeginWhatNewByVersionExDelegate == null)) {
                this.onBeginWhatNewByVersionExDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginWhatNewByVersionEx);
            }
            if ((this.onEndWhatNewByVersionExDelegate == null)) {
                this.onEndWhatNewByVersionExDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndWhatNewByVersionEx);
            }
            if ((this.onWhatNewByVersionExCompletedDelegate == null)) {
                this.onWhatNewByVersionExCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWhatNewByVersionExCompleted);
            }
            base.InvokeAsync(this.onBeginWhatNewByVersionExDelegate, new object[] {
                        category,
                        fromVersion,
                        toVersion}, this.onEndWhatNewByVersionExDelegate, this.onWhatNewByVersionExCompletedDelegate, userState);
        }
        
        public NewsInfo WhatNewByDatePaged(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate) {
            return base.Channel.WhatNewByDatePaged(category, actualDate, skipCount, takeCount, beforeDate);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginWhatNewByDatePaged(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWhatNewByDatePaged(category, actualDate, skipCount, takeCount, beforeDate, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NewsInfo EndWhatNewByDatePaged(System.IAsyncResult result) {
            return base.Channel.EndWhatNewByDatePaged(result);
        }
        
        private System.IAsyncResult OnBeginWhatNewByDatePaged(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string category = ((string)(inValues[0]));
            System.DateTime actualDate = ((System.DateTime)(inValues[1]));
            int skipCount = ((int)(inValues[2]));
            int takeCount = ((int)(inValues[3]));
            System.Nullable<System.DateTime> beforeDate = ((System.Nullable<System.DateTime>)(inValues[4]));
            return this.BeginWhatNewByDatePaged(category, actualDate, skipCount, takeCount, beforeDate, callback, asyncState);
        }
        
        private object[] OnEndWhatNewByDatePaged(System.IAsyncResult result) {
            NewsInfo retVal = this.EndWhatNewByDatePaged(result);
            return new object[] {
                    retVal};
        }
        
        private void OnWhatNewByDatePagedCompleted(object state) {
            if ((this.WhatNewByDatePagedCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.WhatNewByDatePagedCompleted(this, new WhatNewByDatePagedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WhatNewByDatePagedAsync(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate) {
            this.WhatNewByDatePagedAsync(category, actualDate, skipCount, takeCount, beforeDate, null);
        }
        
        public void WhatNewByDatePagedAsync(string category, System.DateTime actualDate, int skipCount, int takeCount, System.Nullable<System.DateTime> beforeDate, object userState) {
            if ((this.onBeginWhatNewByDatePagedDelegate == null)) {
                this.onBeginWhatNewByDatePagedDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginWhatNewByDatePaged);
            }
            if ((this.onEndWhatNewByDatePagedDelegate == null)) {
                this.onEndWhatNewByDatePagedDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndWhatNewByDatePaged);
            }
            if ((this.onWhatNewByDatePagedCompletedDelegate == null)) {
                this.onWhatNewByDatePagedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWhatNewByDatePagedCompleted);
            }
            base.InvokeAsync(this.onBeginWhatNewByDatePagedDelegate, new object[] {
                        category,
                        actualDate,
                        skipCount,
                        takeCount,
                        beforeDate}, this.onEndWhatNewByDatePagedDelegate, this.onWhatNewByDatePagedCompletedDelegate, userState);
        }
        
        public TaxDepartmentPostServerInfo GetTaxDepartmentPostServerConfig(string taxCode) {
            return base.Channel.GetTaxDepartmentPostServerConfig(taxCode);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetTaxDepartmentPostServerConfig(string taxCode, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTaxDepartmentPostServerConfig(taxCode, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TaxDepartmentPostServerInfo EndGetTaxDepartmentPostServerConfig(System.IAsyncResult result) {
            return base.Channel.EndGetTaxDepartmentPostServerConfig(result);
        }
        
        private System.IAsyncResult OnBeginGetTaxDepartmentPostServerConfig(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string taxCode = ((string)(inValues[0]));
            return this.BeginGetTaxDepartmentPostServerConfig(taxCode, callback, asyncState);
        }
        
        private object[] OnEndGetTaxDepartmentPostServerConfig(System.IAsyncResult result) {
            TaxDepartmentPostServerInfo retVal = this.EndGetTaxDepartmentPostServerConfig(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetTaxDepartmentPostServerConfigCompleted(object state) {
            if ((this.GetTaxDepartmentPostServerConfigCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetTaxDepartmentPostServerConfigCompleted(this, new GetTaxDepartmentPostServerConfigCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetTaxDepartmentPostServerConfigAsync(string taxCode) {
            this.GetTaxDepartmentPostServerConfigAsync(taxCode, null);
        }
        
        public void GetTaxDepartmentPostServerConfigAsync(string taxCode, object userState) {
            if ((this.onBeginGetTaxDepartmentPostServerConfigDelegate == null)) {
                this.onBeginGetTaxDepartmentPostServerConfigDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetTaxDepartmentPostServerConfig);
            }
            if ((this.onEndGetTaxDepartmentPostServerConfigDelegate == null)) {
                this.onEndGetTaxDepartmentPostServerConfigDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetTaxDepartmentPostServerConfig);
            }
            if ((this.onGetTaxDepartmentPostServerConfigCompletedDelegate == null)) {
                this.onGetTaxDepartmentPostServerConfigCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTaxDepartmentPostServerConfigCompleted);
            }
            base.InvokeAsync(this.onBeginGetTaxDepartmentPostServerConfigDelegate, new object[] {
                        taxCode}, this.onEndGetTaxDepartmentPostServerConfigDelegate, this.onGetTaxDepartmentPostServerConfigCompletedDelegate, userState);
        }
        
        public TaxDepartmentUpdateInfo UpdateTaxDepartmentPostServerConfig(TaxDepartmentUpdateInfo info) {
            return base.Channel.UpdateTaxDepartmentPostServerConfig(info);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateTaxDepartmentPostServerConfig(TaxDepartmentUpdateInfo info, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateTaxDepartmentPostServerConfig(info, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TaxDepartmentUpdateInfo EndUpdateTaxDepartmentPostServerConfig(System.IAsyncResult result) {
            return base.Channel.EndUpdateTaxDepartmentPostServerConfig(result);
        }
        
        private System.IAsyncResult OnBeginUpdateTaxDepartmentPostServerConfig(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TaxDepartmentUpdateInfo info = ((TaxDepartmentUpdateInfo)(inValues[0]));
            return this.BeginUpdateTaxDepartmentPostServerConfig(info, callback, asyncState);
        }
        
        private object[] OnEndUpdateTaxDepartmentPostServerConfig(System.IAsyncResult result) {
            TaxDepartmentUpdateInfo retVal = this.EndUpdateTaxDepartmentPostServerConfig(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateTaxDepartmentPostServerConfigCompleted(object state) {
            if ((this.UpdateTaxDepartmentPostServerConfigCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateTaxDepartmentPostServerConfigCompleted(this, new UpdateTaxDepartmentPostServerConfigCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateTaxDepartmentPostServerConfigAsync(TaxDepartmentUpdateInfo info) {
            this.UpdateTaxDepartmentPostServerConfigAsync(info, null);
        }
        
        public void UpdateTaxDepartmentPostServerConfigAsync(TaxDepartmentUpdateInfo info, object userState) {
            if ((this.onBeginUpdateTaxDepartmentPostServerConfigDelegate == null)) {
                this.onBeginUpdateTaxDepartmentPostServerConfigDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginUpdateTaxDepartmentPostServerConfig);
            }
            if ((this.onEndUpdateTaxDepartmentPostServerConfigDelegate == null)) {
                this.onEndUpdateTaxDepartmentPostServerConfigDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndUpdateTaxDepartmentPostServerConfig);
            }
            if ((this.onUpdateTaxDepartmentPostServerConfigCompletedDelegate == null)) {
                this.onUpdateTaxDepartmentPostServerConfigCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateTaxDepartmentPostServerConfigCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateTaxDepartmentPostServerConfigDelegate, new object[] {
                        info}, this.onEndUpdateTaxDepartmentPostServerConfigDelegate, this.onUpdateTaxDepartmentPostServerConfigCompletedDelegate, userState);
        }
        
        public TaxDepartmentUpdateInfo UpdateTaxDepartmentPostServerConfig2(TaxDepartmentUpdateInfo info) {
            return base.Channel.UpdateTaxDepartmentPostServerConfig2(info);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateTaxDepartmentPostServerConfig2(TaxDepartmentUpdateInfo info, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateTaxDepartmentPostServerConfig2(info, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TaxDepartmentUpdateInfo EndUpdateTaxDepartmentPostServerConfig2(System.IAsyncResult result) {
            return base.Channel.EndUpdateTaxDepartmentPostServerConfig2(result);
        }
        
        private System.IAsyncResult OnBeginUpdateTaxDepartmentPostServerConfig2(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TaxDepartmentUpdateInfo info = ((TaxDepartmentUpdateInfo)(inValues[0]));
            return this.BeginUpdateTaxDepartmentPostServerConfig2(info, callback, asyncState);
        }
        
        private object[] OnEndUpdateTaxDepartmentPostServerConfig2(System.IAsyncResult result) {
            TaxDepartmentUpdateInfo retVal = this.EndUpdateTaxDepartmentPostServerConfig2(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateTaxDepartmentPostServerConfig2Completed(object state) {
            if ((this.UpdateTaxDepartmentPostServerConfig2Completed != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateTaxDepartmentPostServerConfig2Completed(this, new UpdateTaxDepartmentPostServerConfig2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateTaxDepartmentPostServerConfig2Async(TaxDepartmentUpdateInfo info) {
            this.UpdateTaxDepartmentPostServerConfig2Async(info, null);
        }
        
        public void UpdateTaxDepartmentPostServerConfig2Async(TaxDepartmentUpdateInfo info, object userState) {
            if ((this.onBeginUpdateTaxDepartmentPostServerConfig2Delegate == null)) {
                this.onBeginUpdateTaxDepartmentPostServerConfig2Delegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginUpdateTaxDepartmentPostServerConfig2);
            }
            if ((this.onEndUpdateTaxDepartmentPostServerConfig2Delegate == null)) {
                this.onEndUpdateTaxDepartmentPostServerConfig2Delegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndUpdateTaxDepartmentPostServerConfig2);
            }
            if ((this.onUpdateTaxDepartmentPostServerConfig2CompletedDelegate == null)) {
                this.onUpdateTaxDepartmentPostServerConfig2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateTaxDepartmentPostServerConfig2Completed);
            }
            base.InvokeAsync(this.onBeginUpdateTaxDepartmentPostServerConfig2Delegate, new object[] {
                        info}, this.onEndUpdateTaxDepartmentPostServerConfig2Delegate, this.onUpdateTaxDepartmentPostServerConfig2CompletedDelegate, userState);
        }
        
        public SonoDictionaryElement[] GetSONODictionary() {
            return base.Channel.GetSONODictionary();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetSONODictionary(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSONODictionary(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SonoDictionaryElement[] EndGetSONODictionary(System.IAsyncResult result) {
            return base.Channel.EndGetSONODictionary(result);
        }
        
        private System.IAsyncResult OnBeginGetSONODictionary(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetSONODictionary(callback, asyncState);
        }
        
        private object[] OnEndGetSONODictionary(System.IAsyncResult result) {
            SonoDictionaryElement[] retVal = this.EndGetSONODictionary(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSONODictionaryCompleted(object state) {
            if ((this.GetSONODictionaryCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetSONODictionaryCompleted(this, new GetSONODictionaryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSONODictionaryAsync() {
            this.GetSONODictionaryAsync(null);
        }
        
        public void GetSONODictionaryAsync(object userState) {
            if ((this.onBeginGetSONODictionaryDelegate == null)) {
                this.onBeginGetSONODictionaryDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetSONODictionary);
            }
            if ((this.onEndGetSONODictionaryDelegate == null)) {
                this.onEndGetSONODictionaryDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetSONODictionary);
            }
            if ((this.onGetSONODictionaryCompletedDelegate == null)) {
                this.onGetSONODictionaryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSONODictionaryCompleted);
            }
            base.InvokeAsync(this.onBeginGetSONODictionaryDelegate, null, this.onEndGetSONODictionaryDelegate, this.onGetSONODictionaryCompletedDelegate, userState);
        }
        
        public int GetHashSONODictionary() {
            return base.Channel.GetHashSONODictionary();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHashSONODictionary(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetHashSONODictionary(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetHashSONODictionary(System.IAsyncResult result) {
            return base.Channel.EndGetHashSONODictionary(result);
        }
        
        private System.IAsyncResult OnBeginGetHashSONODictionary(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetHashSONODictionary(callback, asyncState);
        }
        
        private object[] OnEndGetHashSONODictionary(System.IAsyncResult result) {
            int retVal = this.EndGetHashSONODictionary(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetHashSONODictionaryCompleted(object state) {
            if ((this.GetHashSONODictionaryCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetHashSONODictionaryCompleted(this, new GetHashSONODictionaryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHashSONODictionaryAsync() {
            this.GetHashSONODictionaryAsync(null);
        }
        
        public void GetHashSONODictionaryAsync(object userState) {
            if ((this.onBeginGetHashSONODictionaryDelegate == null)) {
                this.onBeginGetHashSONODictionaryDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetHashSONODictionary);
            }
            if ((this.onEndGetHashSONODictionaryDelegate == null)) {
                this.onEndGetHashSONODictionaryDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetHashSONODictionary);
            }
            if ((this.onGetHashSONODictionaryCompletedDelegate == null)) {
                this.onGetHashSONODictionaryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHashSONODictionaryCompleted);
            }
            base.InvokeAsync(this.onBeginGetHashSONODictionaryDelegate, null, this.onEndGetHashSONODictionaryDelegate, this.onGetHashSONODictionaryCompletedDelegate, userState);
        }
        
        public string[] GetAllTaxDepartmentCodes() {
            return base.Channel.GetAllTaxDepartmentCodes();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAllTaxDepartmentCodes(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAllTaxDepartmentCodes(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string[] EndGetAllTaxDepartmentCodes(System.IAsyncResult result) {
            return base.Channel.EndGetAllTaxDepartmentCodes(result);
        }
        
        private System.IAsyncResult OnBeginGetAllTaxDepartmentCodes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetAllTaxDepartmentCodes(callback, asyncState);
        }
        
        private object[] OnEndGetAllTaxDepartmentCodes(System.IAsyncResult result) {
            string[] retVal = this.EndGetAllTaxDepartmentCodes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAllTaxDepartmentCodesCompleted(object state) {
            if ((this.GetAllTaxDepartmentCodesCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAllTaxDepartmentCodesCompleted(this, new GetAllTaxDepartmentCodesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAllTaxDepartmentCodesAsync() {
            this.GetAllTaxDepartmentCodesAsync(null);
        }
        
        public void GetAllTaxDepartmentCodesAsync(object userState) {
            if ((this.onBeginGetAllTaxDepartmentCodesDelegate == null)) {
                this.onBeginGetAllTaxDepartmentCodesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetAllTaxDepartmentCodes);
            }
            if ((this.onEndGetAllTaxDepartmentCodesDelegate == null)) {
                this.onEndGetAllTaxDepartmentCodesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetAllTaxDepartmentCodes);
            }
            if ((this.onGetAllTaxDepartmentCodesCompletedDelegate == null)) {
                this.onGetAllTaxDepartmentCodesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAllTaxDepartmentCodesCompleted);
            }
            base.InvokeAsync(this.onBeginGetAllTaxDepartmentCodesDelegate, null, this.onEndGetAllTaxDepartmentCodesDelegate, this.onGetAllTaxDepartmentCodesCompletedDelegate, userState);
        }
        
        public int GetHashAllTaxDepartmentCodes() {
            return base.Channel.GetHashAllTaxDepartmentCodes();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHashAllTaxDepartmentCodes(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetHashAllTaxDepartmentCodes(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetHashAllTaxDepartmentCodes(System.IAsyncResult result) {
            return base.Channel.EndGetHashAllTaxDepartmentCodes(result);
        }
        
        private System.IAsyncResult OnBeginGetHashAllTaxDepartmentCodes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetHashAllTaxDepartmentCodes(callback, asyncState);
        }
        
        private object[] OnEndGetHashAllTaxDepartmentCodes(System.IAsyncResult result) {
            int retVal = this.EndGetHashAllTaxDepartmentCodes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetHashAllTaxDepartmentCodesCompleted(object state) {
            if ((this.GetHashAllTaxDepartmentCodesCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetHashAllTaxDepartmentCodesCompleted(this, new GetHashAllTaxDepartmentCodesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHashAllTaxDepartmentCodesAsync() {
            this.GetHashAllTaxDepartmentCodesAsync(null);
        }
        
        public void GetHashAllTaxDepartmentCodesAsync(object userState) {
            if ((this.onBeginGetHashAllTaxDepartmentCodesDelegate == null)) {
                this.onBeginGetHashAllTaxDepartmentCodesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetHashAllTaxDepartmentCodes);
            }
            if ((this.onEndGetHashAllTaxDepartmentCodesDelegate == null)) {
                this.onEndGetHashAllTaxDepartmentCodesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetHashAllTaxDepartmentCodes);
            }
            if ((this.onGetHashAllTaxDepartmentCodesCompletedDelegate == null)) {
                this.onGetHashAllTaxDepartmentCodesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHashAllTaxDepartmentCodesCompleted);
            }
            base.InvokeAsync(this.onBeginGetHashAllTaxDepartmentCodesDelegate, null, this.onEndGetHashAllTaxDepartmentCodesDelegate, this.onGetHashAllTaxDepartmentCodesCompletedDelegate, userState);
        }
        
        public string GetCriticalVersion(string category) {
            return base.Channel.GetCriticalVersion(category);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCriticalVersion(string category, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCriticalVersion(category, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetCriticalVersion(System.IAsyncResult result) {
            return base.Channel.EndGetCriticalVersion(result);
        }
        
        private System.IAsyncResult OnBeginGetCriticalVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string category = ((string)(inValues[0]));
            return this.BeginGetCriticalVersion(category, callback, asyncState);
        }
        
        private object[] OnEndGetCriticalVersion(System.IAsyncResult result) {
            string retVal = this.EndGetCriticalVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCriticalVersionCompleted(object state) {
            if ((this.GetCriticalVersionCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCriticalVersionCompleted(this, new GetCriticalVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCriticalVersionAsync(string category) {
            this.GetCriticalVersionAsync(category, null);
        }
        
        public void GetCriticalVersionAsync(string category, object userState) {
            if ((this.onBeginGetCriticalVersionDelegate == null)) {
                this.onBeginGetCriticalVersionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetCriticalVersion);
            }
            if ((this.onEndGetCriticalVersionDelegate == null)) {
                this.onEndGetCriticalVersionDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetCriticalVersion);
            }
            if ((this.onGetCriticalVersionCompletedDelegate == null)) {
                this.onGetCriticalVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCriticalVersionCompleted);
            }
            base.InvokeAsync(this.onBeginGetCriticalVersionDelegate, new object[] {
                        category}, this.onEndGetCriticalVersionDelegate, this.onGetCriticalVersionCompletedDelegate, userState);
        }
        
        public CertificateList GetCertificates(CertificateList xml) {
            return base.Channel.GetCertificates(xml);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCertificates(CertificateList xml, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCertificates(xml, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CertificateList EndGetCertificates(System.IAsyncResult result) {
            return base.Channel.EndGetCertificates(result);
        }
        
        private System.IAsyncResult OnBeginGetCertificates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            CertificateList xml = ((CertificateList)(inValues[0]));
            return this.BeginGetCertificates(xml, callback, asyncState);
        }
        
        private object[] OnEndGetCertificates(System.IAsyncResult result) {
            CertificateList retVal = this.EndGetCertificates(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCertificatesCompleted(object state) {
            if ((this.GetCertificatesCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCertificatesCompleted(this, new GetCertificatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCertificatesAsync(CertificateList xml) {
            this.GetCertificatesAsync(xml, null);
        }
        
        public void GetCertificatesAsync(CertificateList xml, object userState) {
            if ((this.onBeginGetCertificatesDelegate == null)) {
                this.onBeginGetCertificatesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetCertificates);
            }
            if ((this.onEndGetCertificatesDelegate == null)) {
                this.onEndGetCertificatesDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetCertificates);
            }
            if ((this.onGetCertificatesCompletedDelegate == null)) {
                this.onGetCertificatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCertificatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetCertificatesDelegate, new object[] {
                        xml}, this.onEndGetCertificatesDelegate, this.onGetCertificatesCompletedDelegate, userState);
        }
        
        public TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx GetOkudInfo() {
            return base.Channel.GetOkudInfo();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOkudInfo(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOkudInfo(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx EndGetOkudInfo(System.IAsyncResult result) {
            return base.Channel.EndGetOkudInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetOkudInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetOkudInfo(callback, asyncState);
        }
        
        private object[] OnEndGetOkudInfo(System.IAsyncResult result) {
            TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx retVal = this.EndGetOkudInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOkudInfoCompleted(object state) {
            if ((this.GetOkudInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOkudInfoCompleted(this, new GetOkudInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOkudInfoAsync() {
            this.GetOkudInfoAsync(null);
        }
        
        public void GetOkudInfoAsync(object userState) {
            if ((this.onBeginGetOkudInfoDelegate == null)) {
                this.onBeginGetOkudInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetOkudInfo);
            }
            if ((this.onEndGetOkudInfoDelegate == null)) {
                this.onEndGetOkudInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetOkudInfo);
            }
            if ((this.onGetOkudInfoCompletedDelegate == null)) {
                this.onGetOkudInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOkudInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetOkudInfoDelegate, null, this.onEndGetOkudInfoDelegate, this.onGetOkudInfoCompletedDelegate, userState);
        }
        
        public TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx GetCheckXmlInfo(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml) {
            return base.Channel.GetCheckXmlInfo(currentCheckXml);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCheckXmlInfo(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCheckXmlInfo(currentCheckXml, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx EndGetCheckXmlInfo(System.IAsyncResult result) {
            return base.Channel.EndGetCheckXmlInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetCheckXmlInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml = ((TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx)(inValues[0]));
            return this.BeginGetCheckXmlInfo(currentCheckXml, callback, asyncState);
        }
        
        private object[] OnEndGetCheckXmlInfo(System.IAsyncResult result) {
            TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx retVal = this.EndGetCheckXmlInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCheckXmlInfoCompleted(object state) {
            if ((this.GetCheckXmlInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IUpdateService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCheckXmlInfoCompleted(this, new GetCheckXmlInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCheckXmlInfoAsync(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml) {
            this.GetCheckXmlInfoAsync(currentCheckXml, null);
        }
        
        public void GetCheckXmlInfoAsync(TORDALOR.UpdateServiceProxy.Common.UpdateInfoEx currentCheckXml, object userState) {
            if ((this.onBeginGetCheckXmlInfoDelegate == null)) {
                this.onBeginGetCheckXmlInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.BeginOperationDelegate(this.OnBeginGetCheckXmlInfo);
            }
            if ((this.onEndGetCheckXmlInfoDelegate == null)) {
                this.onEndGetCheckXmlInfoDelegate = new System.ServiceModel.ClientBase<IUpdateService>.EndOperationDelegate(this.OnEndGetCheckXmlInfo);
            }
            if ((this.onGetCheckXmlInfoCompletedDelegate == null)) {
                this.onGetCheckXmlInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCheckXmlInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetCheckXmlInfoDelegate, new object[] {
                        currentCheckXml}, this.onEndGetCheckXmlInfoDelegate, this.onGetCheckXmlInfoCompletedDelegate, userState);
        }
    }
}

#pragma warning restore 1591
