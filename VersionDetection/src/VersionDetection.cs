/*
 * Identifies which special Windows edition is installed by reading values under HKLM and comparing
 * them with fixed version constants. GSKUVersion holds a version split into four strings and
 * compares two versions by their numeric major and minor parts and by a build number read as a
 * date; it ignores the branch. The public Is* methods of VersionDetection are the entry points.
 * IsV0H and IsV0G parse the EditionSubstring value into a GSKUVersion and test it against
 * hard-coded versions, Is0428 matches the OEM Model string, and IsV2020 and IsV2022 match the
 * EditionSubVersion string exactly. Every call reads the registry afresh; nothing is cached.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace VersionDetection
{
    /// <summary>
    /// All parts are kept as strings and the constructor does not validate them, so any text that
    /// is not numeric fails only later, when a Compare method calls Int32.Parse on it.
    /// </summary>
    public class GSKUVersion
    {
        #region Properties

        public string MajorVersion = "";

        public string Branch = "";

        public string MinorVersion = "";

        public string BuildNumber = "";

        #endregion

        #region Constructor

        public GSKUVersion(string mj, string br, string mn, string bn)
        {
            MajorVersion = mj;
            Branch = br;
            MinorVersion = mn;
            BuildNumber = bn;
        }

        #endregion

        #region method override

        /// <summary>
        /// Builds "GSKUv" + major + optional "-branch" + "." + minor + "." + build, e.g.
        /// ("0","H","1020","000") gives "GSKUv0-H.1020.000"; with an empty branch the dash is
        /// dropped.
        /// </summary>
        public override string ToString()
        {
            string ret = "GSKUv";
            ret += MajorVersion;
            if (Branch != "")
            {
                ret += "-" + Branch;
            }

            ret += "." + MinorVersion;
            ret += "." + BuildNumber;
            return ret;
        }

        #endregion

        #region static method

        /// <summary>
        /// Branch is not compared, so 0-H.1020.000 and 0-G.1020.000 count as the same. A null v2
        /// makes CompareMajor return 1 and the result false, while a null v1 throws.
        /// </summary>
        public static bool IsSame(GSKUVersion v1, GSKUVersion v2)
        {
            if ((v1.CompareMajor(v2) == 0) && (v1.CompareMinor(v2) == 0) && (v1.CompareBuildNumber(v2) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 1, 0 or -1 by numeric value, so "01" equals "1"; a null argument ranks below
        /// this instance.
        /// </summary>
        public int CompareMajor(GSKUVersion v)
        {
            if (v == null)
            {
                return 1;
            }
            if (Int32.Parse(MajorVersion) > Int32.Parse(v.MajorVersion))
            {
                return 1;
            }
            else if (Int32.Parse(MajorVersion) == Int32.Parse(v.MajorVersion))
            {
                return 0;
            }
            return -1;
        }

        public int CompareMinor(GSKUVersion v)
        {
            if (v == null)
            {
                return 1;
            }
            if (Int32.Parse(MinorVersion) > Int32.Parse(v.MinorVersion))
            {
                return 1;
            }
            else if (Int32.Parse(MinorVersion) == Int32.Parse(v.MinorVersion))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Orders builds by the date that TransferBuildNumber reads from them, not by their digits.
        /// </summary>
        public int CompareBuildNumber(GSKUVersion v)
        {
            if (v == null)
            {
                return 1;
            }
            DateTime t = TransferBuildNumber();
            DateTime vt = v.TransferBuildNumber();
            return DateTime.Compare(t, vt);
        }

        /// <summary>
        /// Any build string that is not exactly six digits, such as "000", maps to
        /// DateTime.MinValue, so all such builds compare as equal.
        /// </summary>
        public DateTime TransferBuildNumber()
        {
            if (BuildNumber == null)
            {
                return DateTime.MinValue;
            }
            // Reads the digits as MMDDYY in the 2000s, e.g. "120520" gives month 12, day 5, year
            // 2020.
            Regex r = new Regex(@"^([0-9]{2})([0-9]{2})([0-9]{2})$");
            Match m = r.Match(BuildNumber);
            if (m.Success)
            {
                int month = 0;
                int date = 0;
                int year = 0;
                month = Int32.Parse(BuildNumber.Substring(0, 2));
                date = Int32.Parse(BuildNumber.Substring(2, 2));
                year = Int32.Parse(BuildNumber.Substring(4, 2)) + 2000;
                // Six digits that name no real date, such as "130520", make the DateTime
                // constructor throw ArgumentOutOfRangeException.
                return new DateTime(year, month, date);
            }
            return DateTime.MinValue;
        }

        #endregion
    }
    public class VersionDetection
    {
        /// <summary>
        /// The registry value that cannot be parsed yields null, which IsSame turns into false, so
        /// a missing or unexpected edition string never matches.
        /// </summary>
        private static bool VerifyVersion(GSKUVersion v)
        {
            GSKUVersion v1 = ParseGSKUVersion(GetGSKUVersion());
            if (GSKUVersion.IsSame(v, v1))
            {
                return true;
            }
            return false;
        }

        #region load GSKU version from register

        private static string GetGSKUVersion()
        {
            RegistryKey keylm;
            // Picks the registry view that matches the OS bitness, so a 32-bit process on 64-bit
            // Windows reads the native keys rather than the WOW64 redirected ones.
            if (System.Environment.Is64BitOperatingSystem)
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            RegistryKey product = keylm.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
            object ret = product.GetValue("EditionSubstring");
            product.Close();
            keylm.Close();
            if (ret != null)
            {
                return ret.ToString();
            }
            return "";
        }

        #endregion

        #region GSKU 0428使用的HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation判断

        private static string Get0428Version()
        {
            RegistryKey keylm;
            if (System.Environment.Is64BitOperatingSystem)
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            RegistryKey product = keylm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation");
            // A missing OEMInformation key yields "", which Is0428 treats as no match.
            if (product == null)
            {
                keylm.Close();
                return "";
            }
            object ret = product.GetValue("Model");
            product.Close();
            keylm.Close();
            if (ret != null)
            {
                return ret.ToString();
            }
            return "";
        }

        #endregion
        #region Parse GSKU version

        private static GSKUVersion ParseGSKUVersion(string vstr)
        {
            // Each pattern uses a .NET variable-length lookbehind anchored on the same fixed label
            // followed by "(V", so the four matches come from one version text such as label +
            // "(V0-H.1020.000".
            Regex majorregex = new Regex(@"(?<=神州网信政府版\(V)[0-9]+");
            Regex branchregex = new Regex(@"(?<=神州网信政府版\(V[0-9]+(\-)?)[a-zA-Z]");
            Regex minorregex = new Regex(@"(?<=神州网信政府版\(V[0-9]+(\-[a-zA-Z])?\.)[0-9]+");
            Regex buildNumberregex = new Regex(@"(?<=神州网信政府版\(V[0-9]+(\-[a-zA-Z])?\.[0-9]+\.)[0-9]+");
            Match majorRegexM = majorregex.Match(vstr);
            Match branchRegexM = branchregex.Match(vstr);
            Match minorRegexM = minorregex.Match(vstr);
            Match buildNumberRegexM = buildNumberregex.Match(vstr);
            // The branch letter is required, so a version without one, such as "V0.1020.000",
            // makes the method return null.
            if (majorRegexM.Success && branchRegexM.Success && minorRegexM.Success && buildNumberRegexM.Success)
            {
                string mjstr = majorRegexM.Value;
                string brstr = branchRegexM.Value;
                string mnstr = minorRegexM.Value;
                string bnstr = buildNumberRegexM.Value;
                return new GSKUVersion(mjstr, brstr, mnstr, bnstr);
            }
            return null;
        }
        #endregion

        #region judge if version is given version
        public static bool IsV0H()
        {
            // Build "000" maps to MinValue, so this check in effect tests major 0 and minor 1020;
            // branch H is ignored by IsSame.
            GSKUVersion v = new GSKUVersion("0", "H", "1020", "000");
            if (VerifyVersion(v))
            {
                return true;
            }
            return false;
        }

        public static bool IsV0G()
        {
            GSKUVersion v = new GSKUVersion("0", "G", "1014", "000");
            GSKUVersion v0g2 = new GSKUVersion("0", "G", "1012", "000");
            // Either minor version 1014 or 1012 is accepted; the second check reads the registry
            // again only if the first fails.
            if (VerifyVersion(v) || VerifyVersion(v0g2))
            {
                return true;
            }
            return false;
        }

        public static bool Is0428()
        {
            string productName = Get0428Version();
            string ver0428 = @"Windows10 中国政府专用版 V0";
            // An ordinal, case-sensitive comparison of the whole Model value; any extra whitespace
            // defeats the match.
            return String.Equals(productName, ver0428);
        }


        #endregion

        private static string GetEditionSubVersion()
        {
            RegistryKey keylm;
            if (System.Environment.Is64BitOperatingSystem)
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                keylm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            RegistryKey product = keylm.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
            object ret = product.GetValue("EditionSubVersion");
            product.Close();
            keylm.Close();
            if (ret != null)
            {
                return ret.ToString();
            }
            return "";
        }
        public static bool IsV2020()
        {
            string version = GetEditionSubVersion();
            // The raw EditionSubVersion text is compared exactly, without going through
            // GSKUVersion parsing.
            string ver2020 = "V2020-L.1207.000";
            return String.Equals(version, ver2020);
        }

        public static bool IsV2022()
        {
            string version = GetEditionSubVersion();
            string ver2022 = "V2022-L.1345.000";
            return String.Equals(version, ver2022);
        }
    }

  
}
