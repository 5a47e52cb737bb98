/*
 * Starts the application: it registers an assembly resolver, then inspects a security key and
 * opens the main form only when the key check allows it. Any other key status shows an error
 * message, and the program ends without a window. When the runtime cannot find an assembly,
 * CurrentDomain_AssemblyResolve loads it by simple name from the parent of the application base
 * directory. This happens for assemblies the executable references and for names with a fixed
 * prefix.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Obnofen.Pospac.UI.Key;
using Obnofen.Pospac.Engine.Invoke;

namespace POSPacKeyUtil
{
    /// <summary>
    /// This class contains the startup code for initializing and running the application.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The handler is attached first, in a separate call. The runtime resolves the external
            // types used by CodeAccessSecurityIsolatedMain only when that method is compiled,
            // which happens after this line.
            AddAssemblyResolveEvent();
            CodeAccessSecurityIsolatedMain();
        }


        /// <summary>
        /// This "isolating" function is required in order for the runtime to see code access
        /// security attributes, since some are applied at the class or method scope.
        /// </summary>
        static private void CodeAccessSecurityIsolatedMain()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int result;
            SecurityKey.product_type productType;
            bool stayOpen = false;

            // The key object is disposed right after inspection, so only the status code and
            // product type outlive this block.
            using (var securityKey = new SecurityKey())
            {
                productType = SecurityKey.product_type.PRODUCT_TYPE_ERROR;
                result = securityKey.InspectKey(out productType);
            }

            // The status is compared against the enum values cast to int. Any code not listed here
            // goes to the default branch.
            switch (result)
            {
                case (int)SecurityKey.pacestatus.PACE_ERROR_SUCCESS:
                case (int)SecurityKey.pacestatus.PACE_ERROR_EXPIRED:
                    // An expired key still opens the application; a missing product type only
                    // produces a warning.
                    stayOpen = true;
                    if (productType == SecurityKey.product_type.PRODUCT_TYPE_ERROR)
                    {
                        VceMessageBox.Show(AssemblyContext.GetResourceString("NoProductTypeWarning"),
                                       AssemblyContext.GetResourceString("ProductName"),
                                       MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;
                case (int)SecurityKey.pacestatus.PACE_ERROR_KEY_NOT_FOUND:
                    VceMessageBox.ShowError(AssemblyContext.GetResourceString("KeyNotFoundExitApp"), AssemblyContext.GetResourceString("ProductName"));
                    break;
                case (int)SecurityKey.pacestatus.PACE_ERROR_SN_IS_BLANK:
                case (int)SecurityKey.pacestatus.PACE_ERROR_EVAL_USED_AND_SN_BLANK:
                    VceMessageBox.ShowError(AssemblyContext.GetResourceString("NoSerialNumberOnKey"), AssemblyContext.GetResourceString("ProductName"));
                    break;
                case (int)SecurityKey.pacestatus.PACE_ERROR_WR_PASSWORD_BLANK:
                    VceMessageBox.ShowError(AssemblyContext.GetResourceString("BlankKey"), AssemblyContext.GetResourceString("ProductName"));
                    break;
                case (int)SecurityKey.pacestatus.PACE_ERROR_WR_PASSWORD_NOT_INITIALIZED:
                case (int)SecurityKey.pacestatus.PACE_ERROR_WR_PASSWORD_NOT_ACTIVATED:
                case (int)SecurityKey.pacestatus.PACE_ERROR_WR_PASSWORD_ALREADY_ACTIVE:
                    VceMessageBox.ShowError(AssemblyContext.GetResourceString("WritePasswordNotMade"), AssemblyContext.GetResourceString("ProductName"));
                    break;
                default:
                    string sMessage = AssemblyContext.GetResourceString("GenericKeyErrorMessage");
                    // The resource text is used as a format string with the numeric status as
                    // placeholder {0}. If the resource is missing, the fallback text has no
                    // placeholders and passes through unchanged.
                    sMessage = String.Format(sMessage, result);
                    VceMessageBox.ShowError(sMessage, AssemblyContext.GetResourceString("ProductName"));
                    break;
            }

            // Only the success and expired branches set this flag, so every error branch returns
            // after its message and Main exits.
            if (stayOpen)
            {
                Application.Run(new FormMain());
            }
        }

        // AddAssemblyResolveEvent defines a event for CurrentDomain.AssemblyResolve
        // This allows us to load component assemblies located in the parent
        // directory of the application base directory
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand,
                                                             Flags = System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
        private static void AddAssemblyResolveEvent()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returning null tells the runtime this handler could not resolve the name, and the
            // normal load failure follows.
            Assembly loadAssembly = null;
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            AssemblyName[] referencedAssemblies = currentAssembly.GetReferencedAssemblies();

            // Check to see if this is the assembly registered as referenced by executable
            AssemblyName foundAssembly = referencedAssemblies.FirstOrDefault(asm => asm.FullName == args.Name);
            // The reference match compares full display names, so version, culture and public key
            // token must all be equal.
            if ((foundAssembly != null) || args.Name.StartsWith("Brimeto.", StringComparison.Ordinal))
            {
                // APPBASE holds the application base directory, and the '..' segment steps to its
                // parent.
                string appBaseDirParent = AppDomain.CurrentDomain.GetData("APPBASE") as string;
                appBaseDirParent = System.IO.Path.Combine(appBaseDirParent, @"..");
                int commaIndex = args.Name.IndexOf(",");
                string simpleName = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;
                appBaseDirParent = System.IO.Path.Combine(appBaseDirParent, simpleName + ".dll");
                loadAssembly = Assembly.LoadFrom(appBaseDirParent);
            }
            return loadAssembly;
        }
    }
}
