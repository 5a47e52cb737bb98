using System;

namespace Obnofen.Pospac.Key.Core
{
    /// <summary>
    /// Range of expiry dates the key can store, each at midnight.
    /// </summary>
    public static class ExpiryDate
    {
        // WARNING:  Hard codes for storable dates in the key.
        public static DateTime MinValue = new DateTime(2003, 1, 1);
        public static DateTime MaxValue = new DateTime(2034, 12, 31);
    }
}
