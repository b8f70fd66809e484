/*
 * Maps the Windows platform and its major/minor version numbers to a named OSVersions value. The
 * parameterless Version forwards the current environment to the two-argument overload. That
 * overload compares Environment.OSVersion against a fixed table of platform, major and minor
 * numbers. Any combination not in the table falls through to NotSupportedOS.
 */
using System;


namespace TORDALOR.Crypto
{
    /// <summary>
    /// Only static members are used, and the private constructor prevents instances.
    /// </summary>
    sealed class OSInfo
    {
        private OSInfo()
        {
        }

        public enum OSVersions
        {
            // NotSupportedOS need to be zero indexed
            NotSupportedOS,
            Win95, Win98, WinME, WinNT351, WinNT4, Win2000, WinXP, Win2003, WinXPx64,
            WinCE, Vista, Win2008, Win2008R2, Win7, Win8, Win81
        }

        public static OSVersions Version()
        {
            return OSInfo.Version(Environment.OSVersion.Platform, Environment.OSVersion.Version);
        }

        /// <summary>
        /// Win32Windows with major 4 splits into Win95, Win98 and WinME by minor 0, 10 and 90.
        /// Win32NT is matched by major and then minor, so 5.1 gives WinXP and 6.3 gives Win81. Any
        /// other platform, or an unlisted pair such as 10.0, reaches the final return.
        /// </summary>
        public static OSVersions Version(PlatformID PlatformID, Version Version)
        {
            OperatingSystem OSVer = Environment.OSVersion;

            if (OSVer.Platform == PlatformID.Win32Windows)
            {
                if (OSVer.Version.Major == 4)
                {
                    if (OSVer.Version.Minor == 0)
                        return OSVersions.Win95;
                    else if (OSVer.Version.Minor == 10)
                        return OSVersions.Win98;
                    else if (OSVer.Version.Minor == 90)
                        return OSVersions.WinME;
                }
            }
            else if (OSVer.Platform == PlatformID.Win32NT)
            {
                if (OSVer.Version.Major == 3)
                {
                    if (OSVer.Version.Minor == 51)
                        return OSVersions.WinNT351;
                }
                else if (OSVer.Version.Major == 4)
                {
                    if (OSVer.Version.Minor == 0)
                        return OSVersions.WinNT4;
                }
                else if (OSVer.Version.Major == 5)
                {
                    if (OSVer.Version.Minor == 0)
                        return OSVersions.Win2000;
                    else if (OSVer.Version.Minor == 1)
                        return OSVersions.WinXP;
                    else if (OSVer.Version.Minor == 2)
                        return OSVersions.Win2003;
                }
                else if (OSVer.Version.Major == 6)
                {
                    if (OSVer.Version.Minor == 0)
                        return OSVersions.Vista;
                    else if (OSVer.Version.Minor == 1)
                        return OSVersions.Win7;
                    else if (OSVer.Version.Minor == 2)
                        return OSVersions.Win8;
                    else if (OSVer.Version.Minor == 3)
                        return OSVersions.Win81;
                }
            }

            return OSVersions.NotSupportedOS;
        }
    }
}
