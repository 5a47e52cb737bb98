using System;
using System.Windows.Forms;
using Obnofen.SoftwareLicenseUtility;
using SentinelRMSCore;

// Example: opens the licence-server dialog as its host program would, with the Sentinel RMS client
// (here its stand-in) and the server log view enabled.
static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new FormLicenseManager(new RMSDKCore(), Consts.LocalHost, true));
    }
}
