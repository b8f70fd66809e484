/*
 * Opens a certificate store from the given location and name in the constructor, and closes it on
 * Dispose or finalization. Setting X509Store to null makes later Dispose calls do nothing. The
 * explicit cast exposes the underlying store, which is null after disposal.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TORDALOR.Crypto
{
    public class X509CertificateStore : IDisposable
    {
        public X509Store X509Store { get; private set; }

        public X509CertificateStore(StoreLocation storeLocation, StoreName storeName, OpenFlags openFlags)
        {
            X509Store = new X509Store(storeName, storeLocation);
            X509Store.Open(openFlags);
        }

        ~X509CertificateStore()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (X509Store != null)
            {
                X509Store.Close();
                X509Store = null;
            }
        }

        public static explicit operator X509Store(X509CertificateStore x509CertificateStore)
        {
            return x509CertificateStore.X509Store;
        }
    }
}
