/*
 * Gives the assembly lazy, shared access to its embedded string table through one static
 * ResourceManager. Lookups that yield null are turned into a readable placeholder message, so
 * callers get a non-null string.
 */
using System;
using System.Resources;
using System.Globalization;

namespace Obnofen.Pospac.Key.Toolsets
{
    internal sealed class AssemblyContext
    {
        /// <summary>
        /// Created on the first read of StringResources and reused after that.
        /// </summary>
        private static ResourceManager m_RM;

        private AssemblyContext()
        {
        }

        public static System.Resources.ResourceManager StringResources
        {
            get
            {
                if (m_RM == null)
                    m_RM = new ResourceManager(StringTableBaseName, typeof(AssemblyContext).Assembly);
                return m_RM;
            }
        }

        private static string StringTableBaseName
        {
            get { return "Obnofen.Pospac.Key.Toolsets.StringTable"; }
        }

        public static string GetResourceString(string key)
        {
            
            // Sometimes this throws null for values (i.e. rapid ortho), if one of the modules is not found in the tables
                string value = StringResources.GetString(key, CultureInfo.CurrentUICulture);
                // GetString returns null for a key that is not in the table; for key "X" the
                // caller gets a message naming X and the table base name instead.
                if (value == null)
                    value = String.Format("String resource {0} missing from {1}", key, StringTableBaseName);
                return value;

            
        }
    }
}
