/*
 * Reads and writes the CRYPT_KEY_PROV_INFO property, which links a certificate context to its
 * private-key container, and queries key containers through CryptoAPI via NativeMethods. The
 * thumbprint overloads find the certificate with CertificateHelper.FindInStore, read-only for
 * reading and read-write for writing. They then delegate to the overloads that act on the
 * X509Certificate2 Handle. Native failures become Win32Exception or CryptographicException built
 * from the last Win32 error, except that IsContainerExists turns the bad-keyset error into a false
 * result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using CertContextPropID = TORDALOR.Crypto.NativeMethods;
using Flags = TORDALOR.Crypto.NativeMethods;

namespace TORDALOR.Crypto
{
  /// <summary>
  /// работа с контейнерами ключей
  /// </summary>
  public static class Key
  {
    /// <summary>
    /// The error that IsContainerExists treats as "container absent" instead of throwing.
    /// </summary>
    const int NTE_BAD_KEYSET = -2146893802;

    /// <summary>
    /// Выполняет поиск сертификата в хранилище сертификатов и возвращает значения структуры CRYPT_KEY_PROV_INFO
    /// </summary>
    /// <param name="thumbprint"></param>
    /// <param name="storeName"></param>
    /// <param name="storeLocation"></param>
    /// <returns></returns>
    public static CRYPT_KEY_PROV_INFO GetCRYPT_KEY_PROV_INFO(string thumbprint, string storeName = "My", StoreLocation storeLocation = StoreLocation.CurrentUser)
    {
      // An empty thumbprint is rejected with ArgumentNullException as well as a null one.
      if (string.IsNullOrEmpty(thumbprint)) throw new ArgumentNullException("thumbprint");
      if (string.IsNullOrEmpty(storeName)) throw new ArgumentNullException("storeName");

      // Opens the store read-only, since this path only reads the property.
      X509Certificate2 certificate = CertificateHelper.FindInStore(thumbprint, storeName, storeLocation, OpenFlags.ReadOnly);
      if (certificate == null)
        throw new CertificateNotFoundException(thumbprint, storeName);

      return GetCRYPT_KEY_PROV_INFO(certificate);
    }

    /// <summary>
    /// Извлекает значения структуры CRYPT_KEY_PROV_INFO из переданного сертификата
    /// </summary>
    /// <param name="certificate"></param>
    /// <returns></returns>
    public static CRYPT_KEY_PROV_INFO GetCRYPT_KEY_PROV_INFO(X509Certificate2 certificate)
    {
      if (certificate == null) throw new ArgumentNullException("certificate");

      uint cbData = 0;

      // The first call passes a null buffer so that the native function writes the required size
      // into cbData.
      if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(
                                      certificate.Handle,                // IN PCCERT_CONTEXT pCertContext,
                                      CertContextPropID.CERT_KEY_PROV_INFO_PROP_ID, // IN DWORD dwPropId,
                                      IntPtr.Zero,                  // IN void *pvData, 
                                      ref cbData))
      {
        // A certificate without the property fails here, because the size query itself reports the
        // error.
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }

      IntPtr pvData = IntPtr.Zero;
      try
      {
        // Allocates exactly the size reported by the first call; cbData is passed by ref again
        // below.
        pvData = Marshal.AllocHGlobal(new IntPtr(cbData));

        if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(
                                        certificate.Handle,                // IN PCCERT_CONTEXT pCertContext,
                                        CertContextPropID.CERT_KEY_PROV_INFO_PROP_ID, // IN DWORD dwPropId,
                                        pvData,                  // IN void *pvData, 
                                        ref cbData))
        {
          throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
        // PtrToStructure copies the native data, including its strings, into the managed struct,
        // so the buffer can be freed in finally.
        return (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pvData, typeof(CRYPT_KEY_PROV_INFO));

      }
      finally
      {
        // The allocation is freed even when the second call or the copy throws.
        if (pvData != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(pvData);
        }
      }
    }

    /// <summary>
    /// Записывает переданную структуру CRYPT_KEY_PROV_INFO в найденный по Thumbprint сертификат
    /// </summary>
    /// <param name="thumbprint"></param>
    /// <param name="crypt_key_prov_info"></param>
    /// <param name="storeName"></param>
    /// <param name="storeLocation"></param>
    public static void SetCRYPT_KEY_PROV_INFO(string thumbprint, CRYPT_KEY_PROV_INFO crypt_key_prov_info, string storeName = "My", StoreLocation storeLocation = StoreLocation.CurrentUser)
    {
      if (string.IsNullOrEmpty(thumbprint)) throw new ArgumentNullException("thumbprint");

      // Opens the store read-write so that the property can be written back to the stored
      // certificate.
      X509Certificate2 certificate = CertificateHelper.FindInStore(thumbprint, storeName, storeLocation, OpenFlags.ReadWrite);
      if (certificate == null)
        throw new CertificateNotFoundException(thumbprint, storeName);

      SetCRYPT_KEY_PROV_INFO(certificate, crypt_key_prov_info);
    }

    /// <summary>
    /// Записывает переданную структуру CRYPT_KEY_PROV_INFO в переданный сертификат
    /// </summary>
    /// <param name="certificate"></param>
    /// <param name="crypt_key_prov_info"></param>
    public static void SetCRYPT_KEY_PROV_INFO(X509Certificate2 certificate, CRYPT_KEY_PROV_INFO crypt_key_prov_info)
    {
      if (certificate == null) throw new ArgumentNullException("certificate");

      // The struct is passed by ref and marshalled for the call.
      if (!NativeMethods.CertSetCertificateContextProperty_CRYPT_KEY_PROV_INFO(
                                      certificate.Handle,                // IN PCCERT_CONTEXT pCertContext,
                                      CertContextPropID.CERT_KEY_PROV_INFO_PROP_ID, // IN DWORD dwPropId,
                                      0,                  // IN void *pvData, 
                                      ref crypt_key_prov_info))
      {
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
    }

    /// <summary>
    /// Получает FriendlyName контейнера ключей
    /// </summary>
    /// <param name="pwszContainerName"></param>
    /// <param name="pwszProvName"></param>
    /// <param name="dwProvType"></param>
    /// <param name="dwFlags"></param>
    /// <returns></returns>
    public static string GetContainerFriendlyName(string pwszContainerName, string pwszProvName, uint dwProvType, uint dwFlags)
    {
      HCRYPTPROV htest;
      // The dwFlags given by the caller or by the CRYPT_KEY_PROV_INFO are passed straight through
      // to CryptAcquireContext.
      if (!NativeMethods.CryptAcquireContext(out htest, pwszContainerName, pwszProvName, dwProvType, dwFlags))
      {
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }

      // pcbData starts as the 1024-character capacity and is updated in place by
      // CryptGetProvParam.
      uint pcbData = 1024;
      StringBuilder pbData = new StringBuilder((int)pcbData);

      // Asks the acquired provider for the container name and writes it into pbData.
      if (!NativeMethods.CryptGetProvParam_LPSTR(htest, NativeMethods.PP_CONTAINER, pbData, ref pcbData, 0))
      {
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      return pbData.ToString();
    }

    /// <summary>
    /// Получает FriendlyName контейнера ключей
    /// </summary>
    /// <param name="crypt_key_prov_info"></param>
    /// <returns></returns>
    public static string GetContainerFriendlyName(CRYPT_KEY_PROV_INFO crypt_key_prov_info)
    {
      // Takes the container, provider, type and flags from the struct, for example one returned by
      // GetCRYPT_KEY_PROV_INFO.
      return GetContainerFriendlyName(
                            crypt_key_prov_info.pwszContainerName,
                            crypt_key_prov_info.pwszProvName,
                            crypt_key_prov_info.dwProvType,
                            crypt_key_prov_info.dwFlags);
    }

    /// <summary>
    /// Проверяет наличие контейнера
    /// </summary>
    /// <param name="pwszContainerName"></param>
    /// <param name="pwszProvName"></param>
    /// <param name="dwProvType"></param>
    /// <returns>True - контейнер существует</returns>
    public static bool IsContainerExists(string pwszContainerName, string pwszProvName, uint dwProvType)
    {
      HCRYPTPROV htest;
      // The flags are fixed to silent and verify-context; a success means the provider accepted
      // the named container.
      bool result = NativeMethods.CryptAcquireContext(out htest, pwszContainerName, pwszProvName, dwProvType, Flags.CRYPT_SILENT | Flags.CRYPT_VERIFYCONTEXT);
      if (!result)
      {
        // Only the bad-keyset error maps to false; any other failure throws, so false always means
        // "not found".
        if (Marshal.GetLastWin32Error() != NTE_BAD_KEYSET)
          throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      return result;
    }

    /// <summary>
    /// Записывает в найденный сертификат тип хранилища, в котором лежит его провайдер
    /// </summary>
    /// <param name="certificate"></param>
    /// <param name="storeLocation"></param>
    public static void SetCRYPT_KEY_PROV_INFO(X509Certificate2 certificate, StoreLocation storeLocation = StoreLocation.CurrentUser)
    {
      if (certificate == null) throw new ArgumentNullException("certificate");
      // CryptFindCertificateKeyProvInfo searches the user or machine key sets for a private key
      // matching the certificate and, on success, sets the property on it.
      if (NativeMethods.CryptFindCertificateKeyProvInfo(
                          certificate.Handle,
                          storeLocation == StoreLocation.CurrentUser ? Flags.CRYPT_FIND_USER_KEYSET_FLAG : Flags.CRYPT_FIND_MACHINE_KEYSET_FLAG,
                          IntPtr.Zero) == false)
      {
        // This failure is reported as a CryptographicException carrying the HRESULT, unlike the
        // Win32Exception used elsewhere in this class.
        throw new System.Security.Cryptography.CryptographicException(Marshal.GetHRForLastWin32Error());
      }
    }

    public static void SetCRYPT_KEY_PROV_INFO(IntPtr PCCERT_CONTEXT, CRYPT_KEY_PROV_INFO crypt_key_prov_info)
    {
      // The raw context pointer belongs to the caller; only a zero pointer is rejected before the
      // native call.
      if (PCCERT_CONTEXT == IntPtr.Zero) throw new ArgumentNullException("PCCERT_CONTEXT");
      if (!NativeMethods.CertSetCertificateContextProperty_CRYPT_KEY_PROV_INFO(
                                      PCCERT_CONTEXT,                // IN PCCERT_CONTEXT pCertContext,
                                      CertContextPropID.CERT_KEY_PROV_INFO_PROP_ID, // IN DWORD dwPropId,
                                      0,                  // IN void *pvData, 
                                      ref crypt_key_prov_info))
      {
        throw new System.Security.Cryptography.CryptographicException(Marshal.GetHRForLastWin32Error());
      }
    }

  }
}
