/*
 * Holds unsigned integer constants for GOST provider types, algorithm identifiers, key specs and
 * parameter numbers, passed as numeric arguments to a CryptoAPI-style interface. Each CALG value
 * is built by OR-ing a class field shifted left 13, a type field shifted left 9, and a small SID.
 * All are compile-time constants with no shared state.
 */
namespace TORDALOR.Crypto
{
    /// <summary>
    /// Кастомные константы для ГОСТ "Инфотекс"
    /// </summary>
    public static class WinCryptEx
    {
        //Провайдеры ГОСТ А1

        /// <summary>
        /// ГОСТ A1 схемы Диффи-Хеллмана
        /// </summary>
        public const uint PROV_GOST_94_DH = 71;
        
        /// <summary>
        /// ГОСТ A1 схемы Диффи-Хеллмана
        /// </summary>
        public const uint PROV_GOST_2001_DH = 75;

        //Константы для стандарта ГОСТ A1

        /// <summary>
        /// Блок флагов типов алгоритмов, специфичных для стандарта ГОСТ A1
        /// </summary>
        public const uint ALG_TYPE_GR3410 = (7 << 9);

        // ГОСТ A1 алгоритмы хэширования и шифрования
        public const uint ALG_SID_GR3411 = 30;
        /// <summary>
        /// Several SIDs share a value, such as 30 for GR3411, G28147 and GR3410, so a SID alone
        /// does not pick an algorithm. It does so only together with the class and type bits it is
        /// combined with in the CALG constants.
        /// </summary>
        public const uint ALG_SID_GR3411_HASH = 39;
        public const uint ALG_SID_GR3411_HASH34 = 40;
        public const uint ALG_SID_G28147 = 30;
        public const uint ALG_SID_PRODIVERS = 38;
        public const uint ALG_SID_RIC1DIVERS = 40;
        public const uint ALG_SID_PRO_EXP = 31;
        public const uint ALG_SID_SIMPLE_EXP = 32;
        public const uint ALG_SID_PRO12_EXP = 33;
        public const uint ALG_SID_GR3410 = 30;
        public const uint ALG_SID_G28147_MAC = 31;
        public const uint ALG_SID_TLS1_MASTER_HASH = 32;
        public const uint ALG_SID_DH_EX_SF = 30;
        public const uint ALG_SID_DH_EX_EPHEM = 31;
        public const uint ALG_SID_PRO_AGREEDKEY_DH = 33;
        public const uint ALG_SID_PRO_SIMMETRYKEY = 34;
        public const uint ALG_SID_GR3410EL = 35;
        public const uint ALG_SID_DH_EL_SF = 36;
        public const uint ALG_SID_DH_EL_EPHEM = 37;
        public const uint ALG_SID_DH_EL_IMM = 38;
        public const uint ALG_SID_GR3410_94_ESDH = 39;
        public const uint ALG_SID_GR3410_01_ESDH = 40;
        public const uint ALG_SID_EKE_CIPHER = 41;
        public const uint ALG_SID_EKE_EXPORTPUBLIC = 42;
        public const uint ALG_SID_EKEVERIFY_HASH = 43;
        public const uint ALG_SID_AGREED_DEMASK = 44;

        // ГОСТ A1 Alg classes for key exchange
        public const uint AT_KEYEXCHANGE_FKC = 0x80000001;
        /// <summary>
        /// Both AT_ values set the top bit 0x80000000 over a low value of 1 or 2.
        /// </summary>
        public const uint AT_SIGNATURE_FKC = 0x80000002;

        // ГОСТ A1 алгоритмы хэширования и шифрования
        public const uint CALG_GR3411 = (4 << 13 | ALG_SID_GR3411);
        /// <summary>
        /// In C#, &lt;&lt; binds tighter than |, so this is (4 &lt;&lt; 13) | 39 = 32768 + 39 =
        /// 32807. Every SID here is below 512, so it never overlaps the shifted fields.
        /// </summary>
        public const uint CALG_GR3411_HMAC = (4 << 13 | ALG_SID_GR3411_HASH);
        public const uint CALG_GR3411_HMAC34 = (4 << 13 | ALG_SID_GR3411_HASH34);
        public const uint CALG_G28147_MAC = (4 << 13 | ALG_SID_G28147_MAC);
        /// <summary>
        /// This has the same bits and SID as CALG_G28147_MAC, so both names equal 32768 | 31 =
        /// 32799.
        /// </summary>
        public const uint CALG_G28147_IMIT = (4 << 13 | ALG_SID_G28147_MAC);
        /// <summary>
        /// 7 &lt;&lt; 9 is the same 3584 as ALG_TYPE_GR3410, so 8192 + 3584 + 30 = 11806.
        /// </summary>
        public const uint CALG_GR3410 = (1 << 13 | 7 << 9 | ALG_SID_GR3410);
        public const uint CALG_GR3410EL = (1 << 13 | 7 << 9 | ALG_SID_GR3410EL);
        public const uint CALG_G28147 = (3 << 13 | 3 << 9 | ALG_SID_G28147);
        /// <summary>
        /// 5 &lt;&lt; 13 | 5 &lt;&lt; 9 gives 40960 + 2560 = 43520, plus SID 30 gives 43550.
        /// CALG_DH_EX below reuses this value.
        /// </summary>
        public const uint CALG_DH_EX_SF = (5 << 13 | 5 << 9 | ALG_SID_DH_EX_SF);
        public const uint CALG_DH_EX_EPHEM = (5 << 13 | 5 << 9 | ALG_SID_DH_EX_EPHEM);
        public const uint CALG_DH_EL_SF = (5 << 13 | 5 << 9 | ALG_SID_DH_EL_SF);
        public const uint CALG_DH_EX = CALG_DH_EX_SF;
        public const uint CALG_DH_EL_EPHEM = (5 << 13 | 5 << 9 | ALG_SID_DH_EL_EPHEM);
        public const uint CALG_GR3410_94_ESDH = (5 << 13 | 5 << 9 | ALG_SID_GR3410_94_ESDH);
        public const uint CALG_GR3410_01_ESDH = (5 << 13 | 5 << 9 | ALG_SID_GR3410_01_ESDH);
        public const uint CALG_DH_EL_IMM = (5 << 13 | 5 << 9 | ALG_SID_DH_EL_IMM);
        /// <summary>
        /// Unlike the other DH entries, this uses type 3 &lt;&lt; 9: 40960 + 1536 + 33 = 42529.
        /// </summary>
        public const uint CALG_PRO_AGREEDKEY_DH = (5 << 13 | 3 << 9 | ALG_SID_PRO_AGREEDKEY_DH);
        /// <summary>
        /// 24576 + 1536 + 31 = 26143.
        /// </summary>
        public const uint CALG_PRO_EXPORT = (3 << 13 | 3 << 9 | ALG_SID_PRO_EXP);
        public const uint CALG_PRO12_EXPORT = (3 << 13 | 3 << 9 | ALG_SID_PRO12_EXP);
        public const uint CALG_SIMPLE_EXPORT = (3 << 13 | 3 << 9 | ALG_SID_SIMPLE_EXP);

        // Другие константы


        public const uint PP_HASHOID = 92;
        /// <summary>
        /// The hash, cipher, signature and DH OID parameters take 92 to 95 in that order.
        /// </summary>
        public const uint PP_CIPHEROID = 93;
        public const uint PP_SIGNATUREOID = 94;
        public const uint PP_DHOID = 95;
        public const uint PP_SELECT_CONTAINER = 110;

        /// <summary>
        /// This single bit (16) is defined between the numbered parameter IDs.
        /// </summary>
        public const uint CRYPT_FQCN = 0x10;
        public const uint PP_CONTAINER_EXTENSION = 132;
        public const uint PP_ENUM_CONTAINER_EXTENSION   =   133;

        //for Key
        public const uint KP_OID = 102;
        /// <summary>
        /// The key parameters 103 to 106 follow the same order as PP_ 92 to 95, after KP_OID at
        /// 102.
        /// </summary>
        public const uint KP_HASHOID = 103;
        public const uint KP_CIPHEROID = 104;
        public const uint KP_SIGNATUREOID = 105;
        public const uint KP_DHOID = 106;
    }
}
