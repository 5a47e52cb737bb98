using System;
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;

namespace Tests
{
    /// <summary>Keys that the tests attach to the security-key stand-in.</summary>
    internal static class Keys
    {
        /// <summary>
        /// Every module write below goes to the key with this serial number, the same one that
        /// Attach sets up.
        /// </summary>
        public const int SerialNumber = 30157;

        /// <summary>AV key, version 8.3: SmartBase and SAR in full, Rapid Ortho as a demo.</summary>
        public static void AttachAv(DateTime expiry)
        {
            ClKeyDevice.Attach(SerialNumber, (int)SecurityKey.product_type.AV, expiry);
            ClKeyDevice.WriteModule(SerialNumber, 5, 0x06, false, 8, 300);
            ClKeyDevice.WriteModule(SerialNumber, 4, 0x10, true, 8, 300);
            ClKeyDevice.WriteModule(SerialNumber, 3, 0, false, 8, 300);
        }

        /// <summary>
        /// Attaches the AV key with ExpiryDate.MaxValue as its expiry.
        /// </summary>
        public static void AttachAv()
        {
            AttachAv(ExpiryDate.MaxValue);
        }
    }
}
