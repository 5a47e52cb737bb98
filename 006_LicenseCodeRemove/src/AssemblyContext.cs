using System;
using System.Globalization;
using System.Resources;

namespace Obnofen.SoftwareLicenseUtility
{
    /// <summary>
    /// The string table of this assembly
    /// </summary>
    internal sealed class AssemblyContext
    {
        private static ResourceManager m_RM;

        private AssemblyContext()
        {
        }

        public static ResourceManager StringResources
        {
            get
            {
                // The manager is created on first use and reused after that.
                if (m_RM == null)
                    m_RM = new ResourceManager(StringTableBaseName, typeof(AssemblyContext).Assembly);
                return m_RM;
            }
        }

        private static string StringTableBaseName
        {
            get { return "Obnofen.SoftwareLicenseUtility.StringTable"; }
        }

        public static string GetResourceString(string key)
        {
            string value = StringResources.GetString(key, CultureInfo.CurrentUICulture);
            // A missing key returns a placeholder that names the key and the table. This method
            // never returns null.
            if (value == null)
                value = String.Format("String resource {0} missing from {1}", key, StringTableBaseName);
            return value;
        }
    }
}
