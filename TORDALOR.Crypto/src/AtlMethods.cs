/*
 * Static helpers used by the CryptoAPI wrapper classes. They turn the thread's last Win32 error
 * into an HRESULT, assert only in debug builds, copy one key parameter from one key to another,
 * supply a zeroed FILETIME and add a byte offset to an IntPtr.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.ConstrainedExecution;

namespace TORDALOR.Crypto
{
    public static class AtlMethods
    {
        /// <summary>
        /// Reads the error code left by the most recent P/Invoke call, so it must be called
        /// directly after the failed native call, before anything else can overwrite that code. By
        /// the MAKE_HRESULT form noted beside the return, error 5 would give 0x80070005.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcore.h")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static Int32 AtlHresultFromLastError()
        {
            Debug.Assert(Marshal.GetLastWin32Error() != 0);

            return
                WinError.HRESULT_FROM_WIN32((uint)Marshal.GetLastWin32Error());// MAKE_HRESULT(SEVERITY_ERROR, FACILITY_WIN32, (WORD)(::GetLastError()));
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from builds without
        /// DEBUG, and so is the evaluation of their argument expressions.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void ATLENSURE(bool expression)
        {
            System.Diagnostics.
                Debug.Assert(expression);
        }

        /// <summary>
        /// Reads parameter pp from keySrc with flags 0 and writes the same bytes to keyDst with
        /// dwSetFlags. A failed read returns its HRESULT without touching keyDst. The write's
        /// HRESULT is returned as it is.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public static Int32 CopyKeyParam(CCryptKey keyDst, UInt32 pp, CCryptKey keySrc, UInt32 dwSetFlags)
        {
            if (keyDst == null)
            {
                throw new ArgumentNullException("keyDst");
            }
            if (keySrc == null)
            {
                throw new ArgumentNullException("keySrc");
            }

            Byte[] pbData;
            Int32 hr = keySrc.GetParam(pp, out pbData, 0);
            if (WinError.FAILED(hr))
            {
                return hr;
            }

            hr = keyDst.SetParam(pp, pbData, dwSetFlags);
            Debug.Assert(WinError.SUCCEEDED(hr));
            return hr;
        }

        public static System.Runtime.InteropServices.ComTypes.FILETIME FILETIME_Zero
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.FILETIME time;
                time.dwHighDateTime = 0;
                time.dwLowDateTime = 0;
                return time;
            }
        }

        /// <summary>
        /// Widens to Int64 before adding, so the sum is computed in 64 bits. For example, 0x1000
        /// plus 16 gives 0x1010. A negative offset moves the pointer backwards.
        /// </summary>
        static public IntPtr AddOffset(IntPtr pcbData, Int32 offset)
        {
            return (IntPtr)((Int64)pcbData + offset);
        }
    }
}
