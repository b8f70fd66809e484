using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using TORDALOR.Crypto;
using TORDALOR.Crypto.Properties;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Кэширует хранилище сертификатов.
    /// </summary>
    public static class CertificateStore
    {
        /// <summary>
        /// One lock guards both caches, so a lookup never sees a cache in the middle of a change.
        /// </summary>
        private static readonly object Sync;

        // Ключом является Thumbprint сертификата
        private static readonly Dictionary<string, X509Certificate2> MyCache;
        private static readonly Dictionary<string, X509Certificate2> AddressBookCache;

        static CertificateStore()
        {
            Sync = new object();

            // The initial capacity of 1000 only reserves space; it does not cap the number of
            // entries.
            MyCache = new Dictionary<string, X509Certificate2>(1000);
            AddressBookCache = new Dictionary<string, X509Certificate2>(1000);

            // The dictionaries were just created and are already empty, so these calls have no
            // effect.
            AddressBookCache.Clear();
            MyCache.Clear();
            // The static constructor reads both stores on first use of the class; an error opening
            // a store here surfaces as TypeInitializationException on every later use.
            RefreshCashByStoreType(StoreName.AddressBook);
            RefreshCashByStoreType(StoreName.My);
        }

        /// <summary>
        /// Получить сертификат из кэша.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата.</param>
        public static X509Certificate2 GetCertificate(string thumbprint)
        {
            return GetCertificate(thumbprint, false);
        }

        /// <summary>
        /// Получить сертификат из кэша.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата.</param>
        /// <param name="needPrivateKey">Искать сертификат с закрытым ключом.</param>
        /// <param name="putFindedToChache">Помещать найденный в хранилище сертификат в кэш.</param>
        public static X509Certificate2 GetCertificate(string thumbprint, bool needPrivateKey, bool putFindedToChache = true)
        {
            if (String.IsNullOrEmpty(thumbprint))
                return null;

            // Keys are normalised to upper case without spaces, so "ab cd" and "ABCD" find the
            // same entry; Windows store thumbprints are upper-case hex, which matches.
            thumbprint = thumbprint.Replace(" ", "").ToUpper();

            // проверим есть ли уже данные сертификаты в памяти, иначе пойдем в хранилище
            if (needPrivateKey && Have(MyCache, thumbprint))
                return Get(MyCache, thumbprint);

            // The needPrivateKey flag alone decides which cache is searched; the certificate is
            // not checked for an actual private key.
            if (!needPrivateKey && Have(AddressBookCache, thumbprint))
                return Get(AddressBookCache, thumbprint);
            
            // если в кэше сертификата нет, то загрузим в кэш
            var cert = GetFromWindowsStore(thumbprint, needPrivateKey ? StoreName.My : StoreName.AddressBook);
            // The non-short-circuit & evaluates both operands, but the result equals &&. A null
            // result is never cached, so a missing certificate triggers a store lookup on every
            // call.
            if (cert != null & putFindedToChache)
                Add(needPrivateKey ? MyCache : AddressBookCache, thumbprint, cert);

            return cert;
        }

        /// <summary>
        /// Получить сертификат из кэша.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата.</param>
        /// <param name="needPrivateKey">Искать сертификат с закрытым ключом.</param>
        public static X509Certificate2 GetCachedCertificate(string thumbprint, bool needPrivateKey)
        {
            if (String.IsNullOrEmpty(thumbprint))
                return null;

            // Same normalisation as GetCertificate, so both methods share cache keys; this method
            // never reads the Windows store.
            thumbprint = thumbprint.Replace(" ", "").ToUpper();

            // проверим есть ли уже данные сертификаты в памяти
            if (needPrivateKey && Have(MyCache, thumbprint))
                return Get(MyCache, thumbprint);

            if (!needPrivateKey && Have(AddressBookCache, thumbprint))
                return Get(AddressBookCache, thumbprint);
            return null;
        }

        /// <summary>
        /// Получить сертификат из Windows-хранилища.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата.</param>
        /// <param name="storeName">Тип хранилища.</param>
        public static X509Certificate2 GetFromWindowsStore(string thumbprint, StoreName storeName)
        {
            // The store location comes from application settings and applies to both My and
            // AddressBook.
            X509Store store = new X509Store(storeName, Settings.Default.StoreLocation);
            store.Open(OpenFlags.ReadOnly);

            try
            {
                var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

                // When the thumbprint matches more than one entry, the first one is returned;
                // false means invalid certificates are also matched.
                return certs.Count > 0 ? certs[0] : null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Добавить сертификат в кэш.
        /// </summary>
        /// <param name="cert">Добавляемый сертификат.</param>
        /// <param name="hasPrivateKey">Есть ли закрытый ключ у сертификата.</param>
        public static void Add(X509Certificate2 cert, bool hasPrivateKey)
        {
            // The key is the raw cert.Thumbprint and is not normalised; X509Certificate2 returns
            // it in upper case without spaces, which matches the lookup keys.
            Add(hasPrivateKey ? MyCache : AddressBookCache, cert.Thumbprint, cert);
        }

        private static bool Have(IDictionary<string, X509Certificate2> dict, string thumbprint)
        {
            lock (Sync)
            {
                // Have and Get take the lock separately, so an entry could change between the two
                // calls; entries are only ever added, never removed.
                return dict.ContainsKey(thumbprint);
            }
        }

        private static X509Certificate2 Get(IDictionary<string, X509Certificate2> dict, string thumbprint)
        {
            lock (Sync)
            {
                return dict[thumbprint];
            }
        }

        private static void Add(IDictionary<string, X509Certificate2> dict, string thumbprint, X509Certificate2 cert)
        {
            lock (Sync)
            {
                // The first entry for a thumbprint wins; a later certificate with the same
                // thumbprint is silently ignored.
                if (!dict.ContainsKey(thumbprint))
                    dict.Add(thumbprint, cert);
            }
        }

        /// <summary>
        /// Обновить кэш для определённого типа хранилищ сертификатов.
        /// </summary>
        /// <param name="storeType">Тип хранилищ сертификатов.</param>
        private static void RefreshCashByStoreType(StoreName storeType)
        {
            lock (Sync)
            {
                X509Store store = new X509Store(storeType, Settings.Default.StoreLocation);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    X509Certificate2Collection certs = store.Certificates;

                    // найдем кэш, который будем обновлять
                    Dictionary<string, X509Certificate2> destination = null;
                    switch (storeType)
                    {
                        case StoreName.My:
                            destination = MyCache;
                            break;
                        case StoreName.AddressBook:
                            destination = AddressBookCache;
                            break;
                        default:
                            // Only My and AddressBook have caches; for any other store this
                            // returns early and the finally block still closes the store.
                            return;
                    }

                    // обновляем кэш
                    foreach (var it in certs)
                    {
                        // This adds entries and never removes them, so certificates deleted from
                        // the store stay in the cache.
                        if (!destination.ContainsKey(it.Thumbprint))
                            destination.Add(it.Thumbprint, it);
                    }
                }
                finally
                {
                    store.Close();
                    // A full garbage collection runs after each refresh, so the constructor
                    // triggers two of them.
                    GC.Collect();
                }
            }
        }
    }
}
