using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Obnofen.Pospac.UI.Key
{
	/// <summary>
	/// This singleton class is contains process-specific data
	/// </summary>
	internal sealed class AssemblyContext
	{
		static ResourceManager m_RM;

		/// <summary>
		/// Private so no instance exists; all members are static.
		/// </summary>
		private AssemblyContext()
		{
		}

		/// <summary>
		/// Returns the <see cref='System.Resources.ResourceManager'/> for obtaining
		/// strings for this assembly.  We need this seperate from the longer-lived
		/// context because the string tables may be culture-dependent.
		/// </summary>
		public static ResourceManager StringResources
		{
			get
			{
				if (m_RM == null)
				{
                    m_RM = new ResourceManager(StringTableBaseName, typeof(AssemblyContext).Assembly);
				}
				return m_RM;
			}
		}

        static string StringTableBaseName
        {
            get
            {
                return "Obnofen.Pospac.UI.Key.StringTable";
            }
        }

        static public string GetResourceString( string key )
        {
            // The culture is read on each call, so later CurrentUICulture changes apply without a
            // new manager.
            string value = StringResources.GetString( key, CultureInfo.CurrentUICulture );
            // A missing key yields a descriptive placeholder instead of null, so callers always
            // get a displayable string.
            if (value == null)
            {
                value = string.Format("String resource {0} missing from {1}", key, StringTableBaseName);
            }
            return value;
        }
    }
}
