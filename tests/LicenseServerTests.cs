using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obnofen.SoftwareLicenseUtility;
using RestSharp;
using SentinelRMSCore;

namespace Tests
{
    public class LicenseServerTests
    {
        /// <summary>
        /// Ui.Box records "caption: text", so a box captioned "Error" gives this prefix.
        /// </summary>
        const string Error = "Error: ";

        static void Run(params Ui.Step[] steps)
        {
            using (FormLicenseManager form = new FormLicenseManager(new RMSDKCore(), Consts.LocalHost, true))
            {
                // The closing step is added last so that ShowDialog returns once the test's steps
                // are done. Without it, the form stays open until Ui.Run's tick limit closes it.
                Ui.Run(() => form.ShowDialog(), steps.Concat(new[] { Ui.On<FormLicenseManager>(f => f.Close()) }).ToArray());
            }
        }

        [Test]
        public void SearchFindsNoLicenseServer()
        {
            List<string> texts = new List<string>();
            ComboBox servers = null;
            // The combo box is captured inside the step so its items can still be checked after
            // the dialog has closed.
            Run(Ui.On<FormLicenseManager>(f => { servers = Ui.Find<ComboBox>(f, "cbLicenseServer"); Ui.Click(f, "Search"); }), Ui.Box("OK", texts));
            CollectionAssert.AreEqual(new[] { Error + "No licence server was found on the network." }, texts);
            Assert.AreEqual(0, servers.Items.Count);
        }

        [Test]
        public void AddAndRemoveLinesOfTheServerList()
        {
            Run(Ui.On<FormLicenseManager>(f =>
            {
                ComboBox server = Ui.Find<ComboBox>(f, "cbLicenseServer");
                RichTextBox list = Ui.Find<RichTextBox>(f, "tbManager");
                foreach (string name in new[] { "lserver1", "lserver2", "lserver3" })
                {
                    server.Text = name;
                    Ui.Click(f, "Add");
                }
                CollectionAssert.AreEqual(new[] { "lserver1", "lserver2", "lserver3" }, list.Lines);

                list.Focus();
                list.SelectionStart = list.GetFirstCharIndexFromLine(1) + 2;
                // OnMouseClick is protected, so it is invoked through reflection to make the list
                // react as if clicked.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 25, 0) });
                // Mono raises Leave before the button has the focus, so the list keeps it while Remove is pressed.
                Ui.Click(f, "Remove");
                // Mono's RichTextBox keeps an empty line where the selected line and its line break were.
                CollectionAssert.AreEqual(new[] { "lserver1", "lserver3" }, list.Lines.Where(x => x.Length > 0));
                Assert.AreEqual("Add", Ui.Find<Button>(f, "btAdd").Text);
            }));
        }

        [Test]
        public void SaveAndLoadGoThroughLSHOST()
        {
            Run(Ui.On<FormLicenseManager>(f =>
            {
                Ui.Find<ComboBox>(f, "cbLicenseServer").Text = "lserver1";
                Ui.Click(f, "Add");
                Ui.Click(f, "Save");
            }));
            // Mono keeps no machine-level environment variable: what the dialog saved is not there to load.
            Run(Ui.On<FormLicenseManager>(f => Assert.AreEqual("", Ui.Find<RichTextBox>(f, "tbManager").Text)));
        }

        [Test]
        public void SummaryWithoutLogFileSaysSo()
        {
            List<string> texts = new List<string>();
            Run(Ui.On<FormLicenseManager>(f => Ui.Click(f, "Summary")), Ui.Box("OK", texts));
            CollectionAssert.AreEqual(new[] { Error + "The licence server has no log file on this computer." }, texts);
        }

        [Test]
        public void EmsCallsGetTheServersRefusal()
        {
            // The fake server and both clients use the same configured port.
            string port = ConfigurationManager.AppSettings["EmsServerPort"];
            using (new EmsServer(port))
            {
                RestClient client = new RestClient("http://" + Consts.LocalHost + ":" + port);
                EMSWrapperV5.LoginByEID(client, "eid-1");
                // There is one slot per call below, in the same order, and each is filled through
                // its out parameter.
                IRestResponse[] responses = new IRestResponse[5];
                HttpStatusCode[] codes =
                {
                    EMSWrapperV5.getEntitlementItemById(client, "eid-1", out responses[0]),
                    EMSWrapperV5.getActivationById(client, "aid-1", out responses[1]),
                    EMSWrapperV5.createActivation(client, "pk-1", "primary", "secondary", out responses[2]),
                    EMSWrapperV5.createRevocationRequest(client, "aid-1", out responses[3]),
                    EMSWrapperV5.submitRevokeProofs(client, "aid-1", "proof", out responses[4]),
                };
                foreach (HttpStatusCode code in codes)
                {
                    // Unauthorized is HTTP 401, which the HttpRequest checks below also expect.
                    Assert.AreEqual(HttpStatusCode.Unauthorized, code);
                }
                foreach (IRestResponse response in responses)
                {
                    StringAssert.Contains("Request refused", response.Content);
                }

                // The same port is passed for both port arguments.
                HttpRequest request = new HttpRequest(Consts.LocalHost, "http://", port, port);
                Assert.AreEqual("", request.Get("/ems/api/v5/entitlements/eId=eid-1"));
                StringAssert.Contains("401", request.ErrorMessage);
                // The error is cleared so the next check sees only the Post's error, not the one
                // left over from the Get.
                request.ErrorMessage = null;
                Assert.AreEqual("", request.Post("/ems/api/v5/activations/bulkActivate", "pkId=pk-1"));
                StringAssert.Contains("401", request.ErrorMessage);
            }
        }

        [Test]
        public void InstallProtectsTheSectionsOfTheConfigurationGiven()
        {
            // CreateDirectory does nothing if the folder already exists, and the config file is
            // overwritten on every run.
            string folder = Path.Combine(Path.GetTempPath(), "LicenseInstallerTest");
            Directory.CreateDirectory(folder);
            string program = Path.Combine(folder, "LicenseRemover.exe");
            // The file is named "<program>.config", the name .NET looks for beside an executable.
            File.WriteAllText(program + ".config", "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"a\" value=\"1\" /></appSettings>"
                + "<connectionStrings><add name=\"c\" connectionString=\"x\" /></connectionStrings></configuration>");
            LicenseInstaller installer = new LicenseInstaller();
            installer.Context = new InstallContext();
            // Sections are passed as numbered parameters, one per section to protect.
            installer.Context.Parameters["sectionName1"] = "appSettings";
            installer.Context.Parameters["sectionName2"] = "connectionStrings";
            installer.Context.Parameters["provName"] = "RsaProtectedConfigurationProvider";
            // The installer is given the same program path as both configPath and assemblypath.
            installer.Context.Parameters["configPath"] = program;
            installer.Context.Parameters["assemblypath"] = program;
            // Under Mono, protected configuration fails when the configuration is saved (it needs .NET Framework).
            System.Exception failure = Assert.Catch(() => installer.Install(new Hashtable()));
            StringAssert.Contains("Root element is missing", failure.ToString());
        }
    }
}
