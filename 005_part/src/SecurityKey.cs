/*
 * Wraps a native ClKey object. Check splits an Option into a module (bits 16 and up) and a feature
 * (low 16 bits), creates the native key when first needed, verifies the product version and then
 * the password, and caches the outcome and error text in static arrays shared by every instance.
 * ResetFeatures clears those caches, and MonitorSecurityKey calls it on device changes. Serial
 * number, expiry and version queries read the same native key; GetExpiryDateTime and GetVersion
 * dereference it directly, so Check or GetObnofenSerNum must create it first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Trimble.DiskIO;
namespace Obnofen.Pospac.Engine.Invoke
{
    public sealed partial class SecurityKey : IDisposable
    {
        /// <summary>
        /// Native key object, null until Check or GetObnofenSerNum constructs it; Dispose destroys
        /// and frees it.
        /// </summary>
        private unsafe ClKey* key;
        /// <summary>
        /// Every named Option value, aliases included; an option's position here is its slot in the
        /// two caches below. Aliases with equal values compare equal, so Array.IndexOf lands on the
        /// first of them and they share one slot.
        /// </summary>
        private static System.Array m_OptionList = System.Enum.GetValues(typeof(Option));
        /// <summary>
        /// Cached result per option: -1 not yet checked, 0 failed, 1 passed. Static, so all
        /// instances share it; ResetFeatures allocates it on first use.
        /// </summary>
        private static Int32[] m_OptionMap = null;
        /// <summary>
        /// Native error text for each option whose last check failed, null otherwise; same indexing
        /// and lifetime as m_OptionMap.
        /// </summary>
        private static string[] m_ErrorMessage = null;

        /// <summary>
        /// Each value packs a module number above bit 16 and a feature number in the low 16 bits,
        /// e.g. MV_MOD2_OPT_ATG = (4 &lt;&lt; 16) + 3 = 262147 is module 4, feature 3. The AV, LV
        /// and MV groups repeat the same numbers and the later names are aliases, so many names
        /// lead to one check.
        /// </summary>
        public enum Option
        {
            FM_MOD1_OPT_TAT = (5 << 16) + 0x03,
            MV_MOD3_OPT_POSPC = (3 << 16) + 0x00,
            MV_MOD2_OPT_GeoImage360 = (4 << 16) + 0x07,
            MV_MOD2_OPT_Oblique = (4 << 16) + 0x06,
            MV_MOD2_OPT_ImageProcessing = (4 << 16) + 0x05,
            MV_MOD2_OPT_RO = (4 << 16) + 0x04,
            MV_MOD2_OPT_ATG = (4 << 16) + 0x03,
            MV_MOD2_OPT_STG = (4 << 16) + 0x02,
            MV_MOD2_OPT_CalQC = (4 << 16) + 0x01,
            MV_MOD2_OPT_POSEO = (4 << 16) + 0x00,
            MV_MOD1_OPT_SmartBase = (5 << 16) + 0x02,
            MV_MOD1_OPT_SAR = (5 << 16) + 0x01,
            MV_MOD1_OPT_Navigate = (5 << 16) + 0x00,

            AV_MOD3_OPT_POSPC = (3 << 16) + 0x00,
            AV_MOD2_OPT_GeoImage360 = (4 << 16) + 0x07,
            AV_MOD2_OPT_Oblique = (4 << 16) + 0x06,
            AV_MOD2_OPT_ImageProcessing = (4 << 16) + 0x05,
            AV_MOD2_OPT_RO = (4 << 16) + 0x04,
            AV_MOD2_OPT_ATG = (4 << 16) + 0x03,
            AV_MOD2_OPT_STG = (4 << 16) + 0x02,
            AV_MOD2_OPT_CalQC = (4 << 16) + 0x01,
            AV_MOD2_OPT_POSEO = (4 << 16) + 0x00,
            AV_MOD1_OPT_SmartBase = (5 << 16) + 0x02,
            AV_MOD1_OPT_SAR = (5 << 16) + 0x01,
            AV_MOD1_OPT_Navigate = (5 << 16) + 0x00,

            LV_MOD3_OPT_POSPC = (3 << 16) + 0x00,
            LV_MOD2_OPT_GeoImage360 = (4 << 16) + 0x07,
            LV_MOD2_OPT_Oblique = (4 << 16) + 0x06,
            LV_MOD2_OPT_ImageProcessing = (4 << 16) + 0x05,
            LV_MOD2_OPT_RO = (4 << 16) + 0x04,
            LV_MOD2_OPT_ATG = (4 << 16) + 0x03,
            LV_MOD2_OPT_STG = (4 << 16) + 0x02,
            LV_MOD2_OPT_CalQC = (4 << 16) + 0x01,
            LV_MOD2_OPT_POSEO = (4 << 16) + 0x00,
            LV_MOD1_OPT_SmartBase = (5 << 16) + 0x02,
            LV_MOD1_OPT_SAR = (5 << 16) + 0x01,
            LV_MOD1_OPT_Navigate = (5 << 16) + 0x00,

            FM = FM_MOD1_OPT_TAT,
            LV = LV_MOD1_OPT_Navigate,
            ADVANCED = LV_MOD1_OPT_SmartBase,
            MAP = LV_MOD3_OPT_POSPC,
            INS = (5 << 16) + 0x06,

            SmartBase = AV_MOD1_OPT_SmartBase,
            SARFull = AV_MOD1_OPT_SAR,
            RapidOrthoFull = AV_MOD2_OPT_RO,
            PhotoHydroFull = AV_MOD2_OPT_POSEO,
            PhotoPro = AV_MOD2_OPT_CalQC,
            SturdyHarden = AV_MOD2_OPT_ATG,
            DSS_Full = AV_MOD2_OPT_ImageProcessing,
            ObliqueHydro = AV_MOD2_OPT_Oblique,
            TopoLite = AV_MOD3_OPT_POSPC,
            GNSSInertialSingleBaseFull = AV_MOD1_OPT_Navigate,
            GNSSInertialSingleBase = (5 << 16) + 0x04,
            GnssInertialLowCost = (5 << 16) + 0x05,
        }

        /// <summary>
        /// Mirrors the integer product type that GetExpiryDateTime reads from the native key; the
        /// short names are aliases of the PROD_TYPE values.
        /// </summary>
        public enum product_type
        {
            PROD_TYPE_OLD_KEY = 0,
            PROD_TYPE_AV,
            PROD_TYPE_LV,
            PROD_TYPE_MV,
            PROD_TYPE_FM,
            PRODUCT_TYPE_ERROR = -1,
            pt_None = PROD_TYPE_OLD_KEY, nop = pt_None,
            AV = PROD_TYPE_AV, LV = PROD_TYPE_LV, MV = PROD_TYPE_MV, FM = PROD_TYPE_FM,
        }

        /// <summary>
        /// Compares the public key token of this assembly with that of the assembly that called
        /// this method, and throws ApplicationException on a length difference or on any differing
        /// byte.
        /// </summary>
        private static void CheckCallerForSamePublicToken()
        {
            Byte[] iKeyContent = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            Byte[] incomingKeyContent = System.Reflection.Assembly.GetCallingAssembly().GetName().GetPublicKeyToken();
            int numberOfBytesToCheck = iKeyContent.Length;
            if (numberOfBytesToCheck != incomingKeyContent.Length)
            {
                throw new System.ApplicationException();
            }
            for (int idx = 0, iBytes = numberOfBytesToCheck; idx < iBytes; idx++)
                if (iKeyContent[idx] != incomingKeyContent[idx])
                    throw new System.ApplicationException();
        }

        /// <summary>
        /// Allocates the caches if needed and marks every option unchecked, so the next Check asks
        /// the native key again; the native key itself is left as it is.
        /// </summary>
        internal static void ResetFeatures()
        {
            if (m_OptionMap == null)
            {
                m_OptionMap = new Int32[m_OptionList.Length];
            }

            if (m_ErrorMessage == null)
            {
                m_ErrorMessage = new string[m_OptionList.Length];
            }

            for (int idx = 0, options = m_OptionList.Length; idx < options; idx++)
            {
                m_OptionMap[idx] = -1;
                m_ErrorMessage[idx] = null;
            }
        }

        /// <summary>
        /// Only clears the pointer; the native key is created later by the first method that needs
        /// it.
        /// </summary>
        public unsafe SecurityKey()
        {
            key = null;
        }

        private unsafe void ReleaseKey()
        {
            ClKey* pKey = key;
            if (pKey != null)
            {
                ClKeyNative.Destruct(pKey);
                ClKeyNative.Delete(pKey);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Check(Option option)
        {
            // A value matching no named constant, such as an arbitrary cast integer, gives -1 and
            // fails without touching the key.
            Int32 optionIndex = Array.IndexOf(m_OptionList, option);

            if (0 > optionIndex)
            {                
                return false;
            }

            // The caches may still be unallocated if nothing has called ResetFeatures yet.
            if (m_OptionMap == null)
            {
                ResetFeatures();
            }
            // Only an unchecked option (-1) reaches the native key; passes and failures both stay
            // cached until ResetFeatures clears them.
            if (0 > m_OptionMap[optionIndex])
            {
                // For MV_MOD2_OPT_ATG, 262147 >> 16 = 4 and 262147 & 0xFFFF = 3.
                int module = (int)option >> 16;
                int features = (int)option & 0x0000FFFF;
                if (key == null)
                {
                    // Allocates raw native storage of the given size and runs the constructor in
                    // place; if construction throws, the raw block is freed before rethrowing.
                    ClKey* newKey = (ClKey*)ClKeyNative.New(2696u);
                    try
                    {
                        key = ((newKey != null) ? ClKeyNative.Construct(newKey) : null);
                    }
                    catch
                    {
                        ClKeyNative.Delete(newKey);
                        throw;
                    }
                }

                // Named as System.Version because the nested Version struct would otherwise shadow
                // it; only major and minor are sent, as in "4.2".
                System.Version version = Trimble.DiskIO.SearchPath.GetProductVersion();
                // The ANSI copy has to stay allocated until verifyVersion returns and is freed
                // right after.
                sbyte* versionText = (sbyte*)Marshal.StringToHGlobalAnsi(string.Format("{0}.{1}", version.Major, version.Minor)).ToPointer();
                int err = key->verifyVersion(module, features, versionText);
                Marshal.FreeHGlobal(new IntPtr(versionText));

                // The password is checked only after the version check succeeds; a nonzero code
                // from either step falls through to the failure branch.
                if (err == 0)
                {
                    err = key->checkPasswordForFeatures(module, features);
                    if (err == 0)
                    {
                        m_ErrorMessage[optionIndex] = null;
                        m_OptionMap[optionIndex] = 1;
                    }
                }

                if (0 != err)
                {
                    // Stores the native message for this code and module before caching the
                    // failure, so ErrorMessage can report it later.
                    m_ErrorMessage[optionIndex] = Marshal.PtrToStringAnsi(new IntPtr(key->err_message(err, module)));
                    m_OptionMap[optionIndex] = 0;
                    return false;
                }

            }
            // Reached after a fresh pass or with a cached result; a cached 0 returns false.
            return (m_OptionMap[optionIndex] == 1);
        }

        /// <summary>
        /// Drops the product type from the overload that has an out parameter and returns only its
        /// result code.
        /// </summary>
        public int InspectKey()
        {
            product_type product;
            return InspectKey(out product);
        }

        /// <summary>
        /// Returns 0 with the serial number, or a nonzero code with serialNumber left at 0.
        /// getObnofenSerNum runs only when this call creates the key.
        /// </summary>
        public unsafe int GetObnofenSerNum(out int serialNumber)
        {
            serialNumber = 0;
            if (key == null)
            {
                ClKey* newKey = (ClKey*)ClKeyNative.New(2696u);
                try
                {
                    key = ((newKey != null) ? ClKeyNative.Construct(newKey) : null);
                }
                catch
                {
                    ClKeyNative.Delete(newKey);
                    throw;
                }
                key->getObnofenSerNum();
            }
            int err = key->init_flag_key();
            if (0 == err)
            {
                err = key->getSerialNumber();
                if (0 == err)
                {
                    serialNumber = key->fetchSerialNumber();
                }
            }
            else
            {
                // When the flag-key initialisation fails and is_flag_key returns 0 for the flag
                // type, the returned code becomes 7.
                if (0 == key->is_flag_key(type_key.KEY_TYPE_FLAG))
                    err = 7;
            }
            return err;
        }

        /// <summary>
        /// The outputs keep their defaults unless getExpiryDate returns 0.
        /// </summary>
        public unsafe int GetExpiryDateTime(out DateTime expiry, out TimeSpan offset, out bool expired, out product_type product)
        {
            expiry = default(DateTime);
            offset = default(TimeSpan);
            expired = false;
            product = product_type.PROD_TYPE_OLD_KEY;
            int result = key->getExpiryDate();
            if (result == 0)
            {
                int productType = key->getProductType();
                product = (product_type)productType;
                // One fixed combination of product type 1 and validated fields is reported as
                // PROD_TYPE_OLD_KEY; any other combination keeps the type read from the key.
                if (productType == 1 && 0 == key->time_validated() && 1471 == key->days_validated() && 3 == key->hour_validated() && 20 == key->day_validated() && 8 == key->month_validated() && 2030 == key->year_validated())
                {
                    product = product_type.PROD_TYPE_OLD_KEY;
                }
                // Any nonzero time_validated counts as expired.
                bool invalid = (0 != key->time_validated());
                expired = invalid;
                // The offset is days_validated days plus three hours per hour_validated unit, e.g.
                // 2 and 4 give 2 days 12 hours.
                TimeSpan timeZoneOffset = new TimeSpan((int)key->days_validated(), (key->hour_validated() * 3) , 0, 0);
                offset = timeZoneOffset;
                // DateTime throws ArgumentOutOfRangeException if the key's year, month and day do
                // not form a valid date.
                DateTime keyExpiry = new DateTime((int)key->year_validated(), (int)key->month_validated(), (int)key->day_validated());
                expiry = keyExpiry;
            }
            return result;
        }

        /// <summary>
        /// Reads the version recorded for module 5 and formats it through the Version struct, which
        /// trims trailing zeros, e.g. 1 and 20 give "1.02".
        /// </summary>
        public unsafe int GetVersion(out string versionString)
        {
            Int32 result = key->init_used_version(5);
            if (result == 0)
            {
                Int32 checkMajorVersion = key->major_ver_used(5);
                Version keyVersion = new Version(checkMajorVersion, key->minor_ver_used(5));
                versionString = keyVersion.ToString();
            }
            else
            {
                versionString = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Returns empty text when the option has not failed, was never checked, or the caches were
        /// only just allocated here; an unnamed option value gets a fixed message.
        /// </summary>
        public string ErrorMessage(Option option)
        {
            if (m_ErrorMessage == null)
            {
                ResetFeatures();
                return string.Empty;
            }

            Int32 optionIndex = Array.IndexOf(m_OptionList, option);
            if (0 > optionIndex)
            {
                return "This option not supported!";
            }
            if (m_ErrorMessage[optionIndex] == null)
            {
                return string.Empty;
            }
            return m_ErrorMessage[optionIndex];
        }

        /// <summary>
        /// Checks the caller's public key token first, then parses the version text through the
        /// Version struct and passes everything to the native key narrowed to 16 bits, with options
        /// placed before module and the demo flag sent as 1 or 0.
        /// </summary>
        private unsafe void UpgradeModulePassword(int serialNumber, int module, int options, string versionString, [MarshalAs(UnmanagedType.U1)] bool demo)
        {
            CheckCallerForSamePublicToken();
            Version version = new Version(versionString);
            key->upgradeModulePassword((UInt32)serialNumber, (UInt16)options, (UInt16)module, (UInt16)version.Major, (UInt16)version.Minor, (UInt16)(demo == true ? 1 : 0));
        }

        /// <summary>
        /// Reads bytes 8 to 17 of the password, so a shorter array throws IndexOutOfRangeException.
        /// Bytes 8–9, 10–11 and 12–13 hold the option masks of modules 5, 4 and 3, low byte first.
        /// Bits 5 and 2 of byte 14 are the demo flags of modules 5 and 4.
        /// </summary>
        private unsafe int UpgradeModules(uint serialNumber, byte[] password)
        {
            // e.g. password[9] = 1 and password[8] = 4 give 260.
            int module5Options = password[9] * 256 + password[8];
            int module4Options = password[11] * 256 + password[10];
            int module3Options = password[13] * 256 + password[12];
            byte demoFlags = password[14];
            bool module5Demo = ((demoFlags >> 5) & 1) != 0;
            bool module4Demo = ((demoFlags >> 2) & 1) != 0;
            byte versionByte = password[15];
            bool module3Demo = (versionByte >> 7) != 0;
            // Byte 15 = 0x83 gives major 3 with module 3 in demo mode. Bytes 16–17 = 0x19, 0x00
            // give 6400 / 64 = 100, which prints as "3.1" and is parsed back to minor 100 in
            // UpgradeModulePassword.
            Version version = new Version(versionByte & 127, (password[16] * 256 + password[17]) / 64);
            string versionString = version.ToString();

            // All three modules are upgraded and checked before any result is looked at; the first
            // nonzero code in the order 5, 4, 3 is returned, otherwise 0.
            UpgradeModulePassword((int)serialNumber, 5, module5Options, versionString, module5Demo);
            int module5Result = key->checkPassword(5);
            UpgradeModulePassword((int)serialNumber, 4, module4Options, versionString, module4Demo);
            int module4Result = key->checkPassword(4);
            UpgradeModulePassword((int)serialNumber, 3, module3Options, versionString, module3Demo);
            int module3Result = key->checkPassword(3);

            if (module5Result != 0)
            {
                return module5Result;
            }
            if (module4Result != 0)
            {
                return module4Result;
            }
            return module3Result;
        }

        public struct OptionState
        {
            public Option Option;
            public bool DemoStatus;

            public OptionState(Option name, [MarshalAs(UnmanagedType.U1)] bool isDemo)
            {
                Option = name;
                DemoStatus = isDemo;
            }

            public int Module
            {
                get
                {
                    return ((int)Option) >> 16;
                }
            }

            /// <summary>
            /// Only the low 4 bits of the feature number count, e.g. INS = (5 &lt;&lt; 16) + 6
            /// gives Module 5 and Mask 1 &lt;&lt; 6 = 64.
            /// </summary>
            public int Mask
            {
                get
                {
                    return 1 << (((int)Option) & 0xf);
                }
            }
        }

        /// <summary>
        /// The minor is kept as a three-digit fraction, so "2.1", "2.10" and "2.100" all hold minor
        /// 100.
        /// </summary>
        public struct Version
        {
            private int m_Major;
            private int m_Minor;
            /// <summary>
            /// Null or empty text gives 1.0. The minor is cut to its first three digits and scaled
            /// up to three digits, e.g. "2.15" gives 2 and 150, and "2.1234" gives 2 and 123. A
            /// failed major parse leaves 0 and 0, and a failed minor parse leaves minor 0.
            /// </summary>
            public Version(string versionString)
            {
                Int32 keyMajorVersion = 1;
                Int32 keyMinorVersion = 0;
                if (!string.IsNullOrEmpty(versionString))
                {
                    String[] versions = versionString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (versions.Length > 0 && int.TryParse(versions[0].Trim(), out keyMajorVersion) && versions.Length > 1)
                    {
                        String minor = versions[1].Trim();
                        int length;
                        if (minor.Length > 3)
                            length = 3;
                        else
                            length = minor.Length;
                        if (int.TryParse(minor.Substring(0, length), out keyMinorVersion) && (length < 3))
                        {
                            int shift = 3 - length;
                            do
                            {
                                keyMinorVersion *= 10;
                                shift--;
                            } while (0 < shift);
                        }
                    }
                }
                m_Major = keyMajorVersion;
                m_Minor = keyMinorVersion;
            }

            public Version(int major, int minor)
            {
                m_Major = major;
                m_Minor = minor;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public static bool IsValid(string versionString)
            {
                if (string.IsNullOrEmpty(versionString)) return true;
                Regex version = new Regex(@"^\d\.\d+$", RegexOptions.CultureInvariant);
                return version.IsMatch(versionString);
            }

            public int Major
            {
                 get  { return m_Major; } 
                 set  { m_Major = value; }
            }

            public int Minor
            {
                 get { return m_Minor; }
                 set { m_Minor = value; }
            }

            /// <summary>
            /// Prints the minor with three digits and drops trailing zeros: 150 gives "2.15" and
            /// 100 gives "2.1". For 0 it gives "2.0" because at most two zeros are removed.
            /// </summary>
            public override string ToString()
            {
                String versionString;
                versionString = string.Format("{0}.{1:D3}", this.m_Major, this.m_Minor);
                if (versionString.EndsWith("00"))
                {
                    versionString = versionString.Remove(versionString.Length - 2);
                }
                else if (versionString.EndsWith("0"))
                {
                    versionString = versionString.Remove(versionString.Length - 1);
                }
                return versionString;
            }
            
        }

        /// <summary>
        /// Setting key to null after freeing keeps a second Dispose from freeing it again; nothing
        /// is released when isDisposing is false.
        /// </summary>
        protected unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
        {
            if (isDisposing)
            {
                ClKey* pKey = key;
                if (pKey != null)
                {
                    ClKeyNative.Destruct(pKey);
                    ClKeyNative.Delete(pKey);
                    key = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
