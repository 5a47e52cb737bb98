// Stand-in for the security key: the USB dongle and its native library (ClKey, ClKeyNative, type_key),
// with only the members that SecurityKey calls. It starts with no key attached; only a test's own call
// (ClKeyDevice.Attach, ClKeyDevice.WriteModule) attaches one. It keeps what the engine writes to the key
// and answers every read from what the key holds, with the error numbers of the key library.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public enum type_key
{
    KEY_TYPE_FLAG = 1,
}

/// <summary>The security key attached to this machine, if any.</summary>
public static class ClKeyDevice
{
    internal sealed class ModulePassword
    {
        public int SerialNumber, Options, Major, Minor;
        public bool Demo;
    }

    internal static bool Attached;
    internal static int SerialNumber, ProductType;
    internal static DateTime Expiry;
    internal static ModulePassword[] Modules = new ModulePassword[6];

    /// <summary>Attaches a key: serial number (0: blank), product type and expiry date (default: none written); no module passwords yet.</summary>
    public static void Attach(int serialNumber, int productType, DateTime expiry)
    {
        Attached = true;
        SerialNumber = serialNumber;
        ProductType = productType;
        Expiry = expiry;
        Modules = new ModulePassword[6];
    }

    /// <summary>Writes the password of a module (3 to 5) for a serial number: options bit field, demo flag, version (minor in thousandths).</summary>
    public static void WriteModule(int serialNumber, int module, int options, bool demo, int major, int minor)
    {
        if (Attached)
        {
            Modules[module] = new ModulePassword { SerialNumber = serialNumber, Options = options, Demo = demo, Major = major, Minor = minor };
        }
    }

    public static void Detach()
    {
        Attach(0, 0, default(DateTime));
        Attached = false;
    }
}

public unsafe struct ClKey
{
    const int KEY_NOT_FOUND = 1, SERIAL_NUMBER_NOT_BURNED = 6, ERROR_READING_PASSWORD = 11, SER_NUM_DIFF_THAN_IN_PASSWORD = 15,
        VERSION_NUM_TEST_FAILED = 16, EXPIRY_DATE_TEST_FAILED = 21, OPTION_NO_FOUND_IN_PASSWORD = 25, ERROR_READING_EXPIRY_DATE_PASSWORD = 124;

    static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
    {
        { KEY_NOT_FOUND, "Security key not found" },
        { SERIAL_NUMBER_NOT_BURNED, "No serial number on the security key" },
        { ERROR_READING_PASSWORD, "No password on the security key" },
        { SER_NUM_DIFF_THAN_IN_PASSWORD, "The password is for another serial number" },
        { VERSION_NUM_TEST_FAILED, "The security key is for an older version" },
        { EXPIRY_DATE_TEST_FAILED, "The licence has expired" },
        { OPTION_NO_FOUND_IN_PASSWORD, "Option not licensed on the security key" },
        { ERROR_READING_EXPIRY_DATE_PASSWORD, "No expiry date on the security key" },
    };
    static readonly Dictionary<int, IntPtr> MessageTexts = new Dictionary<int, IntPtr>();

    public int getObnofenSerNum()
    {
        return init_flag_key();
    }

    public int init_flag_key()
    {
        return ClKeyDevice.Attached ? 0 : KEY_NOT_FOUND;
    }

    public int is_flag_key(type_key type)
    {
        return ClKeyDevice.Attached ? (type == type_key.KEY_TYPE_FLAG ? 1 : 0) : KEY_NOT_FOUND;
    }

    public int getSerialNumber()
    {
        int err = init_flag_key();
        return (err == 0 && ClKeyDevice.SerialNumber == 0) ? SERIAL_NUMBER_NOT_BURNED : err;
    }

    public int fetchSerialNumber()
    {
        return ClKeyDevice.SerialNumber;
    }

    public int getExpiryDate()
    {
        int err = init_flag_key();
        return (err == 0 && ClKeyDevice.Expiry == default(DateTime)) ? ERROR_READING_EXPIRY_DATE_PASSWORD : err;
    }

    public int getProductType()
    {
        return ClKeyDevice.ProductType;
    }

    public int time_validated()
    {
        return ClKeyDevice.Expiry < DateTime.Today ? 1 : 0;
    }

    static TimeSpan TimeLeft
    {
        get { return ClKeyDevice.Expiry > DateTime.Now ? ClKeyDevice.Expiry - DateTime.Now : TimeSpan.Zero; }
    }

    public int days_validated()
    {
        return TimeLeft.Days;
    }

    public int hour_validated()
    {
        return TimeLeft.Hours / 3;
    }

    public int day_validated()
    {
        return ClKeyDevice.Expiry.Day;
    }

    public int month_validated()
    {
        return ClKeyDevice.Expiry.Month;
    }

    public int year_validated()
    {
        return ClKeyDevice.Expiry.Year;
    }

    public int init_used_version(int module)
    {
        int err = init_flag_key();
        return (err == 0 && ClKeyDevice.Modules[module] == null) ? ERROR_READING_PASSWORD : err;
    }

    public int major_ver_used(int module)
    {
        return ClKeyDevice.Modules[module].Major;
    }

    public int minor_ver_used(int module)
    {
        return ClKeyDevice.Modules[module].Minor;
    }

    public int options_used(int module)
    {
        return ClKeyDevice.Modules[module].Options;
    }

    public int demo_used(int module)
    {
        return ClKeyDevice.Modules[module].Demo ? 1 : 0;
    }

    public int checkPassword(int module)
    {
        int err = init_used_version(module);
        return (err == 0 && ClKeyDevice.Modules[module].SerialNumber != ClKeyDevice.SerialNumber) ? SER_NUM_DIFF_THAN_IN_PASSWORD : err;
    }

    public int checkPasswordForFeatures(int module, int feature)
    {
        int err = checkPassword(module);
        if (err == 0 && ((ClKeyDevice.Modules[module].Options >> feature) & 1) == 0)
        {
            err = OPTION_NO_FOUND_IN_PASSWORD;
        }
        if (err == 0 && ClKeyDevice.Modules[module].Demo && time_validated() != 0)
        {
            err = EXPIRY_DATE_TEST_FAILED;
        }
        return err;
    }

    /// <summary>The version ("major.minor") of the product that asks must not be newer than the module's.</summary>
    public int verifyVersion(int module, int feature, sbyte* version)
    {
        int err = init_used_version(module);
        if (err == 0)
        {
            string[] parts = new string(version).Split('.');
            int major = int.Parse(parts[0]);
            int minor = int.Parse(parts[1].PadRight(3, '0').Substring(0, 3));
            ClKeyDevice.ModulePassword password = ClKeyDevice.Modules[module];
            if (major > password.Major || (major == password.Major && minor > password.Minor))
            {
                err = VERSION_NUM_TEST_FAILED;
            }
        }
        return err;
    }

    public sbyte* err_message(int err, int module)
    {
        IntPtr text;
        if (!MessageTexts.TryGetValue(err, out text))
        {
            string message;
            Messages.TryGetValue(err, out message);
            MessageTexts[err] = text = Marshal.StringToHGlobalAnsi(string.Format("{0} (error {1})", message ?? "Security key error", err));
        }
        return (sbyte*)text;
    }

    public void upgradeModulePassword(uint serialNumber, ushort options, ushort module, ushort major, ushort minor, ushort demo)
    {
        ClKeyDevice.WriteModule((int)serialNumber, module, options, demo != 0, major, minor);
    }

    public int upgradeExpiryDatePassword(uint serialNumber, int day, int month, int year, int productType)
    {
        int err = init_flag_key();
        if (err == 0 && serialNumber != ClKeyDevice.SerialNumber)
        {
            err = SER_NUM_DIFF_THAN_IN_PASSWORD;
        }
        if (err == 0)
        {
            ClKeyDevice.Expiry = new DateTime(year, month, day);
            ClKeyDevice.ProductType = productType;
        }
        return err;
    }
}

public static unsafe class ClKeyNative
{
    public static void* New(uint size)
    {
        return Marshal.AllocHGlobal((int)size).ToPointer();
    }

    public static ClKey* Construct(ClKey* key)
    {
        return key;
    }

    public static void Destruct(ClKey* key)
    {
    }

    public static void Delete(void* key)
    {
        Marshal.FreeHGlobal(new IntPtr(key));
    }
}
