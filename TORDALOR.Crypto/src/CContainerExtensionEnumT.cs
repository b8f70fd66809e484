/*
 * Walks the container extensions of a provider through CryptGetProvParam with
 * PP_ENUM_CONTAINER_EXTENSION. Each raw record is turned into an X509Extension and passed to a
 * subclass callback. The first native call only measures the buffer, the buffer made from that
 * size is reused for every item, and CRYPT_FIRST is cleared after the first item so that later
 * calls move on. Both running out of items and the callback stopping end the walk with a return of
 * 0.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Container Extension Enum base Class
    /// </summary>
    public abstract class CContainerExtensionEnumT
    {
        /// <summary>
        /// Returning false stops the enumeration after the current extension.
        /// </summary>
        public abstract bool OnContainerExtension(X509Extension ext);

        /// <summary>
        /// Returns 0 when the provider has no extensions at all or the walk ends, and returns the
        /// failing HRESULT for any other error.
        /// </summary>
        public unsafe int Enum(CCryptProv prov)
        {
            uint cbSize;
            uint dwFlags = NativeMethods.CRYPT_FIRST;
            uint dwParam = WinCryptEx.PP_ENUM_CONTAINER_EXTENSION;
            IntPtr dwExtension;
            uint cbExtension;
            byte[] pbExtension = null;

            uint dwCritical;

            int hr = 0;

            cbSize = 0;
            // A null buffer makes this call only report the needed size in cbSize.
            if (!NativeMethods.CryptGetProvParam(prov.GetHandle, dwParam, pbExtension, ref cbSize, dwFlags))
            {
                hr = AtlMethods.AtlHresultFromLastError();
            }
            if (WinError.HRESULT_FROM_WIN32(WinError.ERROR_NO_MORE_ITEMS) == hr)
            {
                return WinError.S_OK;
            }

            if (WinError.FAILED(hr))
            {
                return hr;
            }


            pbExtension = new byte[cbSize];
            while (hr == 0)
            {
                // Resets cbSize before each call, because the native call overwrites it with the
                // size of the previous item.
                cbSize = (uint)pbExtension.Length;
                if (!NativeMethods.CryptGetProvParam(prov.GetHandle, dwParam, pbExtension, ref cbSize, dwFlags))
                {
                    hr = AtlMethods.AtlHresultFromLastError();
                }
                if (WinError.HRESULT_FROM_WIN32(WinError.ERROR_NO_MORE_ITEMS) == hr)
                {
                    return WinError.S_OK;
                }

                if (WinError.FAILED(hr))
                {
                    return hr;
                }

                fixed (byte* pb = pbExtension)
                {
                    // The record is read with cbExtension and bCritical in its header, the
                    // extension value at byte offset 8, and a null-terminated ANSI OID right after
                    // the value, at 8 + cbExtension.
                    CONTAINER_EXTENSION* pss = (CONTAINER_EXTENSION*)(IntPtr)(long)pb;
                    cbExtension = pss->cbExtension;
                    dwCritical = Convert.ToUInt32(pss->bCritical);
                    dwExtension = AtlMethods.AddOffset((IntPtr)(long)pb, 8);

                    byte[] extMem = new byte[cbExtension];
                    Marshal.Copy(dwExtension, extMem, 0, (int)cbExtension);

                    X509Extension ext = new X509Extension(
                                        Marshal.PtrToStringAnsi(AtlMethods.AddOffset((IntPtr)(long)pb, 8 + (int)cbExtension)),
                                        extMem, Convert.ToBoolean(dwCritical));
                    if (!OnContainerExtension(ext))
                    {
                        break;
                    }
                }
                // Clearing CRYPT_FIRST after the first pass lets the next call return the
                // following item, not the first one again.
                dwFlags &= ~NativeMethods.CRYPT_FIRST;
            }
            return 0;
        }
    }
}
