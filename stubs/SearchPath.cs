// Stand-in for Trimble.DiskIO, an outside library: only the call that SecurityKey makes.
using System.Reflection;

namespace Trimble.DiskIO
{
    public static class SearchPath
    {
        /// <summary>The running product's version: that of the program, else of the product assembly that asks.</summary>
        public static System.Version GetProductVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
        }
    }
}
