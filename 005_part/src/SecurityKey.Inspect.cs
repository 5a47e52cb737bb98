/*
 * Reads and upgrades a hardware licence key through the native `key` pointer, returning integer
 * codes where 0 means success and each step runs only while the previous one returned 0.
 * Inspecting a key reads its serial number, checks its password for the highest module, then reads
 * the expiry and product type. Listing options walks the modules from highest to lowest and turns
 * the set bits of each into option states. Upgrading decodes a code's password, requires its
 * serial number to match the key's, writes the expiry and product, then passes the password on to
 * the module upgrade.
 */
using System;
using System.Collections.Generic;
using Obnofen.Pospac.Key.Core;
namespace Obnofen.Pospac.Engine.Invoke
{
    public sealed partial class SecurityKey
    {
        /// <summary>
        /// GetModuleOptions counts down by one from POSPac_MMS to FMLiteMapper, so these values
        /// must stay contiguous.
        /// </summary>
        public enum Module
        {
            FMLiteMapper = 3,
            POSPac = 4,
            POSPac_MMS = 5,
        }

        /// <summary>
        /// Most members mirror ErrorCode values, so a returned int can be compared against either
        /// enum; INITIAL_VERSION is given directly.
        /// </summary>
        public enum error_code
        {
            NO_ERROR = (int)ErrorCode.NONE,
            INVALID_PASSWORD = (int)ErrorCode.SER_NUM_DIFF_THAN_IN_PASSWORD,
            KEY_ERROR = (int)ErrorCode.INCORRECT_SER_NUM,
            INITIAL_VERSION = 200,
        }

        public enum pacestatus
        {
            PACE_ERROR_SUCCESS = (int)ErrorCode.NONE,
            PACE_ERROR_KEY_NOT_FOUND = (int)ErrorCode.KEY_NOT_FOUND,
            PACE_ERROR_SN_IS_BLANK = (int)ErrorCode.SERIAL_NUMBER_NOT_BURNED,
            PACE_ERROR_WR_PASSWORD_BLANK = (int)ErrorCode.ERROR_READING_PASSWORD,
            PACE_ERROR_EXPIRED = (int)ErrorCode.EXPIRY_DATE_TEST_FAILED,
            PACE_ERROR_WR_PASSWORD_NOT_INITIALIZED = (int)ErrorCode.KEY_WRITE_PASSWORDS_NOT_MADE_FROM_NEW_DESIGN,
            PACE_ERROR_WR_PASSWORD_NOT_ACTIVATED = (int)ErrorCode.KEY_WRITE_PASSWORDS_NOT_MADE_FROM_OLD_DESIGN,
            PACE_ERROR_WR_PASSWORD_ALREADY_ACTIVE = 201,
            PACE_ERROR_EVAL_USED_AND_SN_BLANK = 202,
        }

        /// <summary>
        /// Finds the key, its serial number and its write password, then reads its product type.
        /// The native key stays constructed for the getters that follow.
        /// </summary>
        /// <returns>a pacestatus: success, expired, or why the key can't be used</returns>
        public unsafe int InspectKey(out product_type product)
        {
            // Only a successful expiry read replaces this error value.
            product = product_type.PRODUCT_TYPE_ERROR;
            int serialNumber;
            int result = GetObnofenSerNum(out serialNumber);
            if (result == 0)
            {
                // The password is checked for the highest module only, not for each module.
                result = key->checkPassword((int)Module.POSPac_MMS);
            }
            if (result == 0)
            {
                DateTime expiry;
                TimeSpan timeLeft;
                bool expired;
                product_type keyProduct;
                if (GetExpiryDateTime(out expiry, out timeLeft, out expired, out keyProduct) == 0)
                {
                    product = keyProduct;
                    // An expired key still reports its product type while the status becomes
                    // PACE_ERROR_EXPIRED.
                    if (expired)
                    {
                        result = (int)pacestatus.PACE_ERROR_EXPIRED;
                    }
                }
            }
            return result;
        }

        public unsafe int GetModuleOptions(out IEnumerable<OptionState> options)
        {
            List<OptionState> list = new List<OptionState>();
            // The list is assigned before the loop, so on failure the caller still gets the
            // options collected so far.
            options = list;
            int result = 0;
            for (int module = (int)Module.POSPac_MMS; module >= (int)Module.FMLiteMapper && result == 0; --module)
            {
                result = key->init_used_version(module);
                if (result == 0)
                {
                    int bitfield = key->options_used(module);
                    bool demo = key->demo_used(module) != 0;
                    for (int bit = 0; bit < 16; ++bit)
                    {
                        // Only the low 16 bits are tested. For example, a bitfield of 5 yields
                        // bits 0 and 2.
                        if (((bitfield >> bit) & 1) != 0)
                        {
                            // The module goes in the upper 16 bits and the bit index in the lower
                            // ones. For example, module 4 and bit 2 give 262146. Every option of a
                            // module shares that module's demo flag.
                            list.Add(new OptionState((Option)((module << 16) + bit), demo));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes serial number (bytes 0-2), expiry date (3: years after ExpiryDate.MinValue, 4: month, 5: day)
        /// and product type (6) from the password of an upgrade code.
        /// </summary>
        public int ExtractExpiryDateTime(byte[] password, out DateTime expiry, out int serialNumber, out product_type product)
        {
            // The first three bytes form a big-endian number. For example, 1, 2, 3 gives 65536 +
            // 512 + 3 = 66051. The password needs at least seven bytes.
            serialNumber = (password[0] << 16) + (password[1] << 8) + password[2];
            product = (product_type)password[6];
            // On rejection, expiry stays DateTime.MinValue.
            expiry = DateTime.MinValue;
            int year = ExpiryDate.MinValue.Year + password[3];
            int month = password[4];
            int day = password[5];
            // Short-circuiting checks the month before DaysInMonth, which throws on a month
            // outside 1 to 12. A day of 31 in month 4 is rejected.
            if (year > ExpiryDate.MaxValue.Year || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)
                || !Enum.IsDefined(typeof(product_type), product))
            {
                return (int)ErrorCode.INCORRECT_DATA_EXTRACTED_FROM_EXPIRY_DATE_PASSWORD;
            }
            expiry = new DateTime(year, month, day);
            return 0;
        }

        /// <summary>
        /// Writes the expiry date, product type and module passwords of an upgrade code to the key
        /// </summary>
        public unsafe int Upgrade(byte[] password)
        {
            int serialNumber;
            int codeSerialNumber = 0;
            DateTime expiry = DateTime.MinValue;
            product_type product = product_type.nop;
            int result = GetObnofenSerNum(out serialNumber);
            if (result == 0)
            {
                result = ExtractExpiryDateTime(password, out expiry, out codeSerialNumber, out product);
            }
            // A code made for another key is refused before anything is written.
            if (result == 0 && codeSerialNumber != serialNumber)
            {
                result = (int)error_code.INVALID_PASSWORD;
            }
            if (result == 0)
            {
                result = key->upgradeExpiryDatePassword((uint)serialNumber, expiry.Day, expiry.Month, expiry.Year, (int)product);
            }
            // Module passwords are written only after the expiry and product write succeeds.
            return (result == 0) ? UpgradeModules((uint)serialNumber, password) : result;
        }
    }
}
