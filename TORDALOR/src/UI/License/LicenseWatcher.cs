/*
 * Declares the license enumerations: license kinds, license states and the products. Each product
 * except NoProductCheck carries one or more MSIProductCode attributes that pair a product code
 * with a version prefix. All products except the first and NoProductCheck also name a UIStrings
 * resource key through FriendlyName.
 */
using System;
using TORDALOR.Utility.Reflection;
using Microsoft.Win32;
using TORDALOR.Utility;
using TORDALOR.UI.WinForms;

namespace TORDALOR.UI.License
{
    public enum LicenseType
    {
        Standard,
        Evaluation,
        Extended,
        Special
    }

    public enum LicenseState
    {
        /// <summary>
        /// Obsolete with error set to true, so any code that names NoProduct fails to compile. It
        /// still takes value 0, which puts NoLicense at 1 and ActiveLicense at 4.
        /// </summary>
        [System.Obsolete("Не используется", true)]
        NoProduct,
        NoLicense,
        BadLicense,
        ExpiredLicense,
        ActiveLicense
    }

    /// <summary>
    /// Apart from NoProductCheck, values follow declaration order. The obsolete
    /// TORDALORClientConsulting still holds 2.
    /// </summary>
    public enum Product 
    {
        [MSIProductCode("{28480740-D4C2-4762-A8F5-FF771C712C55}","1.")]
        TORDALORSecureMailClient,
        /// <summary>
        /// The same code with prefix "3." is also listed under TORDALORClientPFR and TORDALORClient3.
        /// </summary>
        [MSIProductCode("{4DF2EBC7-78FF-4537-AA76-B55605A63535}","3.")]
        [MSIProductCode("{E6DCE5ED-C3C8-4BB6-84A2-FFBEAFE151BC}", "1.")]
        [FriendlyName(typeof(UIStrings), "TORDALORClientTax")]
        TORDALORClientTax,
        /// <summary>
        /// Has the same code and prefix as the second MSIProductCode on TORDALORClientTax.
        /// </summary>
        [System.Obsolete("Не используется", true)]
        [MSIProductCode("{E6DCE5ED-C3C8-4BB6-84A2-FFBEAFE151BC}", "1.")]
        [FriendlyName(typeof(UIStrings), "TORDALORClientConsulting")]
        TORDALORClientConsulting,
        [MSIProductCode("{8BFE4BB1-652A-41D1-BFD8-C3749F751BE1}", "1.")]
        [MSIProductCode("{4DF2EBC7-78FF-4537-AA76-B55605A63535}","3.")]
        [FriendlyName(typeof(UIStrings), "TORDALORClientPFR")]
        TORDALORClientPFR,
        [MSIProductCode("{A7551E05-8887-470E-9517-E4511085B7C1}", "1.")]
        [FriendlyName(typeof(UIStrings), "TORDALORCryptoClient")]
        TORDALORCryptoClient,
        [MSIProductCode("{4DF2EBC7-78FF-4537-AA76-B55605A63535}", "3.")]
        [FriendlyName(typeof(UIStrings), "TORDALORClient3")]
        TORDALORClient3,
        [MSIProductCode("{30F1FB93-D4CB-404C-B32B-0DF37CEFC21A}", "2.")]
        [FriendlyName(typeof(UIStrings), "TORDALORCryptoClient2")]
        TORDALORCryptoClient2,
        /// <summary>
        /// Set explicitly to 255 instead of following on at 7, so adding products above it leaves
        /// its value unchanged.
        /// </summary>
        NoProductCheck = 255
    }
}
