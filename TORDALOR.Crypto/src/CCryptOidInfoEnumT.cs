/*
 * Runs CryptEnumOIDInfo over one OID group and hands each entry to the subclass through one shared
 * CCryptOidInfo object. That object is repointed at every entry, so OnOidInfo must not keep it
 * after it returns.
 */
using System;

namespace TORDALOR.Crypto
{
    public abstract class CCryptOidInfoEnumT
    {
        private CCryptOidInfo _info = new CCryptOidInfo();
        /// <summary>
        /// Returns false to stop the enumeration.
        /// </summary>
        protected abstract bool OnOidInfo(CCryptOidInfo info);

        public int Enum(uint dwGroupId)
        {
            NativeMethods.PFN_CRYPT_ENUM_OID_INFO callback = (IntPtr pInfo, 
                IntPtr pvArg) =>
                {
                    _info.SetHandle(pInfo);
                    return OnOidInfo(_info);
                };
            // Any false result from the native call is reported as S_FALSE, not as an error
            // HRESULT.
            if (NativeMethods.CryptEnumOIDInfo(dwGroupId, 0, IntPtr.Zero, callback) == false)
            {
                return WinError.S_FALSE;
            }

            return 0;
        }
    }
}
