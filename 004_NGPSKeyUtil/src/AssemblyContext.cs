using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Permissions;
using System;

namespace POSPacKeyUtil
{
    /// <summary>
    /// Assembly-specific globally scoped object encapsulating resources and related functions
    /// </summary>
    internal sealed class AssemblyContext
    {
        #region Private members

        private static ResourceManager m_RM;

        /// <summary>
        /// Private constructor so the type is used only through its static members.
        /// </summary>
        private AssemblyContext()
        {
        }

        #endregion

        #region Public members

        /// <summary>
        /// The single string table resource object for the current assembly
        /// </summary>
        public static ResourceManager StringResources
        {
            get
            {
                if (m_RM == null)
                {
                    // Built once, on first access. The base name must match the embedded
                    // resource's full name in this assembly.
                    m_RM = new ResourceManager(StringTableBaseName, Assembly.GetAssembly(typeof(AssemblyContext)));
                }
                return m_RM;
            }
        }

        private static string StringTableBaseName
        {
            get { return "POSPacKeyUtil.StringTable"; }
        }

        /// <summary>
        /// Returns a string for the specified entry in the AssemblyContext.StringTable
        ///  Note this method acts robustly in that there will always be a return value
        /// </summary>
        /// <param name="key">the identifier for the desired string</param>
        /// <returns>the value corresponding to identifier, or a specified not-located message if not found</returns>
        public static string GetResourceString(string key)
        {
            // GetString returns null when the key is absent from the current UI culture and all
            // its fallback cultures, and throws for a null key.
            string sString = StringResources.GetString(key, CultureInfo.CurrentUICulture);

            if (sString == null)
            {
                // Callers always receive a non-null string, so a missing entry shows up as
                // readable text instead of an exception.
                sString = String.Format("String resource {0} missing from {1}", key, StringTableBaseName);
            }

            return sString;
        }

        #endregion

    }
}
