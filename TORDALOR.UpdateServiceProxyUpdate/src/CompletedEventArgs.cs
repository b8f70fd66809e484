/*
 * Supplies the typed event arguments that the generated service client raises when an asynchronous
 * call finishes. The generic base stores the raw result array from the call together with the
 * error, cancellation flag and user state. Its Result property checks for failure first and then
 * casts the first element to the operation's return type. Each subclass only fixes that type and
 * passes its four arguments through unchanged, so every operation's Completed event gets its own
 * argument type.
 */
namespace TORDALOR.UpdateServiceProxy.UpdateServiceReference {
    using System;
    using System.IO;
    
    // The results of the client's XxxAsync calls, handed to its XxxCompleted events.
    public abstract class CompletedEventArgs<T> : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Raw return values of the call. Only element 0 is read. The array is kept by reference as
        /// given.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// The argument order is results, error, cancelled, user state, the same order the
        /// subclasses use.
        /// </summary>
        protected CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public T Result {
            get {
                // If the call failed, this throws a TargetInvocationException wrapping Error. If
                // it was cancelled, it throws InvalidOperationException. So Result yields a value
                // only after a successful completion.
                base.RaiseExceptionIfNecessary();
                // A wrong element type throws InvalidCastException. A null or empty array throws
                // before the cast. When T is a value type, a null element throws
                // NullReferenceException instead of giving a default.
                return ((T)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// A Stream result comes straight from the array. Whoever reads Result receives that same
    /// object.
    /// </summary>
    public class ConvertForm4FssFromXmlToXlsCompletedEventArgs : CompletedEventArgs<Stream> {
        public ConvertForm4FssFromXmlToXlsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetFssElnServiceCertThumbprintCompletedEventArgs : CompletedEventArgs<string> {
        public GetFssElnServiceCertThumbprintCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetFssElnServiceCertCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetFssElnServiceCertCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class ConvertFormWordToPdfCompletedEventArgs : CompletedEventArgs<byte[]> {
        public ConvertFormWordToPdfCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetProductInfoCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetProductInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetSyncServerInfoCompletedEventArgs : CompletedEventArgs<SyncServerInfo> {
        public GetSyncServerInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// CompanyData is the empty contract of TORDALOR.UpdateServiceProxy, found from this nested
    /// namespace. Result is therefore an object with no data.
    /// </summary>
    public class GetCompanyInfoFromStatementCompletedEventArgs : CompletedEventArgs<CompanyData> {
        public GetCompanyInfoFromStatementCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetFsrarCertThumbprintCompletedEventArgs : CompletedEventArgs<string> {
        public GetFsrarCertThumbprintCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetExecutiveAuthorityCertThumbprintCompletedEventArgs : CompletedEventArgs<string> {
        public GetExecutiveAuthorityCertThumbprintCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetFsrarCertCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetFsrarCertCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetExecutiveAuthorityCertCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetExecutiveAuthorityCertCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetOKATODictionaryHashCompletedEventArgs : CompletedEventArgs<string> {
        public GetOKATODictionaryHashCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetOKATODictionaryContentCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetOKATODictionaryContentCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetOKTMODictionaryHashCompletedEventArgs : CompletedEventArgs<string> {
        public GetOKTMODictionaryHashCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetOKTMODictionaryContentCompletedEventArgs : CompletedEventArgs<byte[]> {
        public GetOKTMODictionaryContentCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// Like CompanyData, FlcUpdateDTO has no members, so only null or non-null can be told from
    /// Result.
    /// </summary>
    public class GetFlcUpdatesCompletedEventArgs : CompletedEventArgs<FlcUpdateDTO> {
        public GetFlcUpdatesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// This operation returns the same type as GetUpdateInfoRTM. A separate class still gives each
    /// operation its own event argument type.
    /// </summary>
    public class GetUpdateInfoCompletedEventArgs : CompletedEventArgs<UpdateInfo> {
        public GetUpdateInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetUpdateInfoRTMCompletedEventArgs : CompletedEventArgs<UpdateInfo> {
        public GetUpdateInfoRTMCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetUpdateStreamCompletedEventArgs : CompletedEventArgs<Stream> {
        public GetUpdateStreamCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// ContentDTO is also an empty contract. The four ContentDTO operations below share that limit.
    /// </summary>
    public class GetUpdateContentCompletedEventArgs : CompletedEventArgs<ContentDTO> {
        public GetUpdateContentCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// T is an array type, so the cast succeeds only when element 0 really is an
    /// UpdateExtensionInfo array.
    /// </summary>
    public class GetUpdateExtensionsCompletedEventArgs : CompletedEventArgs<UpdateExtensionInfo[]> {
        public GetUpdateExtensionsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// The operation name is kept as it stands because the client's event and method names are
    /// built from it.
    /// </summary>
    public class GetUpdateExtentsionCompletedEventArgs : CompletedEventArgs<Stream> {
        public GetUpdateExtentsionCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetUpdateExtentsionContentCompletedEventArgs : CompletedEventArgs<ContentDTO> {
        public GetUpdateExtentsionContentCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetUpdateExtentsionZipCompletedEventArgs : CompletedEventArgs<Stream> {
        public GetUpdateExtentsionZipCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetUpdateExtentsionZipContentCompletedEventArgs : CompletedEventArgs<ContentDTO> {
        public GetUpdateExtentsionZipContentCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class RemakeCPLicenseCompletedEventArgs : CompletedEventArgs<string> {
        public RemakeCPLicenseCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class WhatNewByDateCompletedEventArgs : CompletedEventArgs<NewsItem[]> {
        public WhatNewByDateCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class WhatNewByVersionCompletedEventArgs : CompletedEventArgs<NewsItem[]> {
        public WhatNewByVersionCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class WhatNewByVersionExCompletedEventArgs : CompletedEventArgs<NewsItemEx[]> {
        public WhatNewByVersionExCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// NewsInfo is the empty contract, unlike the array results of the other WhatNew operations.
    /// </summary>
    public class WhatNewByDatePagedCompletedEventArgs : CompletedEventArgs<NewsInfo> {
        public WhatNewByDatePagedCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetTaxDepartmentPostServerConfigCompletedEventArgs : CompletedEventArgs<TaxDepartmentPostServerInfo> {
        public GetTaxDepartmentPostServerConfigCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// This operation and UpdateTaxDepartmentPostServerConfig2 both return TaxDepartmentUpdateInfo.
    /// </summary>
    public class UpdateTaxDepartmentPostServerConfigCompletedEventArgs : CompletedEventArgs<TaxDepartmentUpdateInfo> {
        public UpdateTaxDepartmentPostServerConfigCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class UpdateTaxDepartmentPostServerConfig2CompletedEventArgs : CompletedEventArgs<TaxDepartmentUpdateInfo> {
        public UpdateTaxDepartmentPostServerConfig2CompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// The array elements are empty contracts, so only the element count carries information.
    /// </summary>
    public class GetSONODictionaryCompletedEventArgs : CompletedEventArgs<SonoDictionaryElement[]> {
        public GetSONODictionaryCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// T is int, so Result unboxes element 0. The boxed value must be exactly an int, or the cast
    /// throws.
    /// </summary>
    public class GetHashSONODictionaryCompletedEventArgs : CompletedEventArgs<int> {
        public GetHashSONODictionaryCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetAllTaxDepartmentCodesCompletedEventArgs : CompletedEventArgs<string[]> {
        public GetAllTaxDepartmentCodesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// Like GetHashSONODictionary, this unboxes an int result with the same rules.
    /// </summary>
    public class GetHashAllTaxDepartmentCodesCompletedEventArgs : CompletedEventArgs<int> {
        public GetHashAllTaxDepartmentCodesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetCriticalVersionCompletedEventArgs : CompletedEventArgs<string> {
        public GetCriticalVersionCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetCertificatesCompletedEventArgs : CompletedEventArgs<CertificateList> {
        public GetCertificatesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    /// <summary>
    /// Common is looked up outward from this namespace. GetCheckXmlInfo below shares the same
    /// UpdateInfoEx result type.
    /// </summary>
    public class GetOkudInfoCompletedEventArgs : CompletedEventArgs<Common.UpdateInfoEx> {
        public GetOkudInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
    public class GetCheckXmlInfoCompletedEventArgs : CompletedEventArgs<Common.UpdateInfoEx> {
        public GetCheckXmlInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
    }
}
