/*
 * Decides whether a product is licensed by reading a serial string from the registry, unpacking it
 * from 5-bit characters into a 16-byte bit buffer, and checking a truncated SHA-1 stored inside
 * that buffer before it tests expiry and product match. LoadAndVerifyLicense is the usual entry
 * point. It first resolves the installer product code through MSIProductCodeAttribute, which picks
 * an attribute by comparing its version prefix with the cached assembly file version from
 * GetVersion. ParseAndVerifyLicense fills the public fields of the License instance as it decodes,
 * so callers read Product, LicenseType, Quantity and ExpireDate after it returns. The static
 * msi.dll wrappers let a caller prompt for a product key and test installation state.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace TORDALOR.UI.License
{
    /// <summary>
    /// Attribute contains information about "TORDALORClient.msi" for each version of
    /// TORDALORClient.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class MSIProductCodeAttribute : Attribute
    {
        /// <summary>
        /// Holds the code that MSIProductCode returns once this attribute's Version prefix matches.
        /// It has no public getter and is read directly by the static method.
        /// </summary>
        private string _msiProductCode = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MSIProductCodeAttribute"/> class.
        /// </summary>
        /// <param name="msiProductCode">The product code of the license
        /// components.</param>
        /// <param name="version">Version of TORDALORClient for which current
        /// MSIProductCode corresponds to.</param>
        public MSIProductCodeAttribute(string msiProductCode, string version)
        {
            _msiProductCode = msiProductCode;
            this.Version = version;
        }

        /// <summary>
        /// Gets the version of TORDALORClient to which this attribute applies.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }

        /// <summary>
        /// Defines the MSI product with the specified product.
        /// </summary>
        /// <param name="product">The product.</param>
        public static string MSIProductCode(Product product)
        {
            var ver = License.GetVersion();

            // Looks up the enum field by its name so that its attributes can be read. A value that
            // has no named member gives a null name, and GetField then throws
            // ArgumentNullException.
            var fieldInfo = typeof(Product).GetField(Enum.GetName(typeof(Product), product));
            MSIProductCodeAttribute msiAttribute = null;
            foreach (MSIProductCodeAttribute atr in fieldInfo.GetCustomAttributes(
                                            typeof(MSIProductCodeAttribute), false))
            {
                if (ver.StartsWith(atr.Version))
                {
                    msiAttribute = atr;
                    break;
                }
            }

            if (msiAttribute != null)
            {
                return msiAttribute._msiProductCode;
            }
            // Reached when no attribute matches the running version, so the caller gets null as
            // the product code.
            return null;
        }
    }

    public class License
    {
        /// <summary>
        /// Assigned by ParseAndVerifyLicense from the decoded serial before any check runs, so
        /// these fields keep the decoded values even when the result is BadLicense or
        /// ExpiredLicense.
        /// </summary>
        public Product Product;
        public LicenseType LicenseType;
        public byte Quantity;
        public System.DateTime ExpireDate;
        /// <summary>
        /// Set by LoadAndVerifyLicense from MSIProductCodeAttribute, and null when no attribute
        /// matches the version.
        /// </summary>
        public string MSIProductCode;

        #region Win32 functions

        [DllImport("msi.dll")]
        internal static extern int MsiCollectUserInfo(
       string szProduct);

        [DllImport("msi.dll")]
        internal static extern int MsiQueryProductState(
       string szProduct);

        [DllImport("msi.dll")]
        internal static extern int MsiSetInternalUI(
       int dwUILevel,
       ref IntPtr phWnd);

        #endregion

        /// <summary>
        /// Enters the serial number.
        /// </summary>
        /// <param name="msiProductCode">The MSI product code.</param>
        /// <param name="hWnd">The handle to the parent window.</param>
        public static void EnterSerialNumber(string msiProductCode, IntPtr hWnd)
        {
            int rc;

            // MsiSetInternalUI returns the previous UI level, which is kept in rc so that the last
            // call can restore it after the key dialog closes.
            rc = License.MsiSetInternalUI(5, ref hWnd);  // INSTALLUILEVEL_FULL
            License.MsiCollectUserInfo(msiProductCode);      // enter product key
            rc = License.MsiSetInternalUI(rc, ref hWnd);
        }

        /// <summary>
        /// Determines whether the specified MSI product code is installed.
        /// </summary>
        /// <param name="msiProductCode">The product code.</param>
        /// <returns>
        ///   <c>true</c> if the specified MSI product code is installed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsProductInstalled(string msiProductCode)
        {
            // Any state code of 2 or below, including negative codes, counts as not installed.
            int rc = License.MsiQueryProductState(msiProductCode);

            // checking for the "Installed" state
            return rc > 2; // according this information:
            // http://msdn.microsoft.com/en-us/library/aa372871.aspx            
        }

        /// <summary>
        /// Loads the serial number from registry and checks whether it is valid and not expired.
        /// </summary>
        /// <param name="product">The product.</param>
        public LicenseState LoadAndVerifyLicense(Product product)
        {
            // Resolved before the registry lookup, so this field is set even when no serial is
            // found.
            MSIProductCode = MSIProductCodeAttribute.MSIProductCode(product);
            // Searches four registry keys in a fixed order, local machine before current user
            // under each of two vendor keys, and stops at the first that yields a value. The value
            // name is the product's numeric enum value, for example "3" for a member whose value
            // is 3. Registry.GetValue returns null both when the key is missing and when the value
            // is missing.
            var serialRegistry = Registry.GetValue(
                                   "HKEY_LOCAL_MACHINE\\SOFTWARE\\LorviTec\\Licenses",
                                   ((int)product).ToString(), null);
            if (serialRegistry == null)
            {
                serialRegistry = Registry.GetValue(
                                   "HKEY_CURRENT_USER\\SOFTWARE\\LorviTec\\Licenses",
                                   ((int)product).ToString(), null);
            }
            if (serialRegistry == null)
            {
                serialRegistry = Registry.GetValue(
                                   "HKEY_LOCAL_MACHINE\\SOFTWARE\\LormeRix\\Licenses",
                                   ((int)product).ToString(), null);
            }
            if (serialRegistry == null)
            {
                serialRegistry = Registry.GetValue(
                                   "HKEY_CURRENT_USER\\SOFTWARE\\LormeRix\\Licenses",
                                   ((int)product).ToString(), null);
            }
            var serial = string.Empty;
            // A value stored as anything other than a string, such as a DWORD, is treated as
            // having no serial, so serial stays empty.
            if (serialRegistry != null && typeof(System.String) == serialRegistry.GetType())
            {
                serial = (string)serialRegistry;
            }

            return ParseAndVerifyLicense(serial, product);
        }

        private static string _version = string.Empty;

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>Assembly file version.</returns>
        public static string GetVersion()
        {
            lock (_version)
            {
                // Caches the result of the first lookup, and an empty string means it has not been
                // computed yet.
                if (_version != string.Empty) { return _version; }

                // Takes the first AssemblyFileVersionAttribute on this assembly. Without one, the
                // cache becomes "Unknown", which never starts with "1." in ParseAndVerifyLicense.
                var attrs = typeof(License).Assembly.GetCustomAttributes(false);
                foreach (var attr in attrs)
                {
                    var fileVersionAttr = attr as AssemblyFileVersionAttribute;
                    if (fileVersionAttr != null)
                    {
                        return _version = fileVersionAttr.Version;
                    }
                }
                return _version = "Unknown";
            }
        }

        /// <summary>
        /// Parses and verifies the license string
        /// </summary>
        /// <param name="serial">The serial string</param>
        /// <param name="product">The product.</param>
        public LicenseState ParseAndVerifyLicense(string serial, Product product)
        {
            // Используем временный ключ для TORDALORClientTax Version 1.x
            if (GetVersion().StartsWith("1.")
                && Product.TORDALORClientTax == product
                && string.IsNullOrEmpty(serial))
            {
                // With no decoding at all, an empty serial for this product on a 1.x build becomes
                // a one-seat evaluation whose ExpireDate of MinValue means it never expires.
                Product = Product.TORDALORClientTax;
                LicenseType = LicenseType.Evaluation;
                Quantity = 1;
                ExpireDate = DateTime.MinValue;
                return LicenseState.ActiveLicense;
            }

            // Empty serials and the single fixed serial listed here both return NoLicense before
            // any decoding takes place.
            if (string.IsNullOrEmpty(serial) ||
                "B9KFAJNDAHWBF4A6V8JW2XN8C" == serial)
            {
                return LicenseState.NoLicense;
            }

            // The buffer holds 128 bits, and a 25-character serial fills bits 0 to 124. The fields
            // lie in bytes 0 to 7, and bytes 8 to 14 carry the check value.
            byte[] data = new byte[16];
            Decode5Bit(serial, data);
            // Fields are read LSB-first at fixed bit offsets: product at 15-19, type at 29-31,
            // quantity at 36-43, day at 47-51, month at 54-57 and year at 61-63. The remaining
            // bits below 64 are not read as fields but are still covered by the hash.
            this.Product = (Product)GetBits(data, 15, 5);
            GetBits(data, 23, 4); // reserved
            this.LicenseType = (LicenseType)GetBits(data, 29, 3);
            this.Quantity = GetBits(data, 36, 8);
            byte day = GetBits(data, 47, 5);
            byte mon = GetBits(data, 54, 4);
            byte year = GetBits(data, 61, 3);
            this.ExpireDate = DateTime.MinValue;
            // When day, month and year are all zero, the key has no expiry and ExpireDate stays
            // MinValue.
            if ((day + mon + year) > 0)
            {
                // The three year bits cover a wrapped window. Values 4 to 7 map to 2017-2020 and
                // values 0 to 3 map to 2021-2024, so year 5 gives 2018 and year 2 gives 2023.
                if (year > 3)
                {
                    this.ExpireDate = new DateTime(year + 2013, mon, day);
                }
                else
                {
                    this.ExpireDate = new DateTime(year + 2021, mon, day);
                }
            }

            // Bits 64 to 119 are exactly bytes 8 to 14, so old is a copy of those bytes taken
            // before they are zeroed.
            byte[] old = new byte[7];
            for (int i = 0; i < 7; i++)
            {
                old[i] = GetBits(data, 64 + (i * 8), 8);
            }
            // The check value was computed with its own bytes zeroed, so they are cleared before
            // hashing. Byte 15 is left in the hash input.
            for (int i = 0; i < 7; i++)
            {
                data[8 + i] = 0;
            }
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            sha1.Initialize();
            byte[] sha1hash = sha1.ComputeHash(data);
            // Only the first 7 of the 20 SHA-1 bytes are compared, and any mismatch gives
            // BadLicense. This runs before the expiry test, so an altered date never reaches that
            // test.
            for (int i = 0; i < 7; i++)
            {
                if (old[i] != sha1hash[i])
                {
                    return LicenseState.BadLicense;
                }
            }
            // Expiry is compared with local time, and it is checked before the product match, so
            // an expired key for a different product returns ExpiredLicense.
            if (DateTime.MinValue != ExpireDate && DateTime.Now > ExpireDate)
            {
                return LicenseState.ExpiredLicense;
            }
            // NoProductCheck accepts a valid key for any product. Otherwise, the decoded product
            // must equal the requested one.
            if (Product.NoProductCheck == product || this.Product == product)
            {
                return LicenseState.ActiveLicense;
            }
            return LicenseState.BadLicense;
        }

        /// <summary>
        /// Decodes the 5-bit encoded serial string into the data buffer.
        /// </summary>
        /// <param name="serial">The serial string</param>
        /// <param name="data">The output buffer.</param>
        private static void Decode5Bit(string serial, byte[] data)
        {
            // Dashes are removed so that grouped and ungrouped serials decode the same way.
            serial = serial.Replace("-", "");
            for (int i = 0; i < serial.Length; i++)
            {
                // Each character maps to its index 0-31 in a 32-character alphabet that leaves out
                // I, O, 0 and 1. A character outside the alphabet gives IndexOf -1, which the cast
                // turns into 255, so all five bits come out set.
                byte code = (byte)"ABCDEFGHJKLMNPQRSTUVWXYZ23456789".IndexOf(serial[i]);
                for (int bit = 0; bit < 5; bit++)
                {
                    // Bits are packed LSB-first, with character i occupying bits 5i to 5i+4. For
                    // example, the second character fills bits 5 to 9, spanning bytes 0 and 1. A
                    // 26th character would reach byte 16 and throw IndexOutOfRangeException.
                    int pos = i * 5 + bit;
                    // The target bit is cleared before it is set, so the buffer does not have to
                    // start out zeroed.
                    data[pos / 8] &= (byte)~(1 << (pos % 8));
                    data[pos / 8] |= (byte)(((code >> bit) & 1) << (pos % 8));
                }
            }
        }

        /// <summary>
        /// Reads up to 8 bits from the data buffer.
        /// </summary>
        /// <param name="data">The data buffer.</param>
        /// <param name="index">The index of the first bit.</param>
        /// <param name="count">The number of bits.</param>
        private static byte GetBits(byte[] data, int index, int count)
        {
            // The result is a single byte, so more than 8 bits cannot fit into it.
            if (count > 8)
            {
                throw new ArgumentException("Слишком много бит для копирования.");
            }
            byte result = 0;
            for (int bit = 0; bit < count; bit++)
            {
                // Copies buffer bit index+k into result bit k, which reverses the packing done by
                // Decode5Bit. For example, index 15 with count 5 takes bit 7 of byte 1 and then
                // bits 0 to 3 of byte 2.
                result += (byte)(((data[(index + bit) / 8] >> ((index + bit) % 8)) & 1) << bit);
            }
            return result;
        }
    }
}
