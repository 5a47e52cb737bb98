using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;
using Obnofen.Pospac.UI.Key;

namespace Tests
{
    public class KeyUtilityTests
    {
        const string Utility = "NGPS Key Utility: ";

        [SetUp]
        public void NoKey()
        {
            ClKeyDevice.Detach();
        }

        static void StartProgram()
        {
            // The utility runs in this process, so it sees the ClKeyDevice state set by the test.
            // Invoking with null arguments needs an entry point without parameters.
            Assembly.Load("POSPacKeyUtil").EntryPoint.Invoke(null, null);
        }

        static string[] Rows(FormMain form)
        {
            return Ui.Find<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
        }

        static string Text(Control form, string name)
        {
            return Ui.Find<Control>(form, name).Text;
        }

        [Test]
        public void StartSaysWhyTheKeyCantBeUsedAndExits()
        {
            List<string> texts = new List<string>();
            // The states run in order and are not detached between runs. Each Attach replaces the
            // module passwords, and the first state relies on SetUp having detached the key.
            Action[] keys =
            {
                () => { },
                () => ClKeyDevice.Attach(0, (int)SecurityKey.product_type.AV, ExpiryDate.MaxValue),
                () => ClKeyDevice.Attach(Keys.SerialNumber, (int)SecurityKey.product_type.AV, ExpiryDate.MaxValue),
                () => { Keys.AttachAv(); ClKeyDevice.WriteModule(4001, 5, 0x06, false, 8, 300); },
            };
            foreach (Action attach in keys)
            {
                attach();
                // Each state must produce exactly one box, answered with OK, before the program
                // exits.
                Ui.Run(StartProgram, Ui.Box("OK", texts));
            }
            CollectionAssert.AreEqual(new[]
            {
                Utility + "No security key was found. Attach the security key and start the program again.",
                Utility + "The security key has no serial number.",
                Utility + "The security key is blank.",
                Utility + "The security key cannot be read (error 15).",
            }, texts);
        }

        [Test]
        public void StartOpensTheKeyDialogWhenTheKeyIsGoodOrExpired()
        {
            List<string> texts = new List<string>();
            List<string> serialNumbers = new List<string>();
            Ui.Step dialog = Ui.On<FormMain>(f => { serialNumbers.Add(Text(f, "labelSerialNumber1")); Ui.Click(f, "Close"); });

            Keys.AttachAv();
            Ui.Run(StartProgram, dialog);
            // An expiry of yesterday must still open the dialog without any box.
            Keys.AttachAv(DateTime.Today.AddDays(-1));
            Ui.Run(StartProgram, dialog);
            // With no expiry written, reading the expiry date returns error 124. The program is
            // expected to warn about the product type and then still open the dialog.
            Keys.AttachAv(default(DateTime));
            Ui.Run(StartProgram, Ui.Box("OK", texts), dialog);

            CollectionAssert.AreEqual(new[] { "30157", "30157", "30157" }, serialNumbers);
            CollectionAssert.AreEqual(new[] { Utility + "The product type cannot be read from the security key." }, texts);
        }

        [Test]
        public void SummaryShowsTheKeyAndIsReadAgainWhenADeviceArrives()
        {
            DateTime expiry = DateTime.Today.AddDays(30);
            Keys.AttachAv(expiry);
            using (FormMain form = new FormMain())
            {
                Ui.Run(() => form.ShowDialog(), Ui.On<FormMain>(f =>
                {
                    Assert.AreEqual("30157", Text(f, "labelSerialNumber1"));
                    Assert.AreEqual("Product type:", Text(f, "labelProductLabel"));
                    Assert.AreEqual("Airborne (AV)", Text(f, "labelProduct"));
                    Assert.AreEqual("8.3", Text(f, "labelVersion"));
                    Assert.AreEqual(expiry.ToShortDateString(), Text(f, "labelExpiry"));
                    CollectionAssert.AreEqual(new[] { "10004367 Rapid Ortho Demo", "10004367-7 SAR Full" }, Rows(f));

                    // Detach leaves serial 0, no expiry and no module passwords. These are
                    // expected to show as "Blank", "None" and no rows.
                    ClKeyDevice.Detach();
                    Ui.DeviceChange();
                    Assert.AreEqual("Blank", Text(f, "labelSerialNumber1"));
                    Assert.AreEqual("None", Text(f, "labelExpiry"));
                    Assert.AreEqual(0, Rows(f).Length);
                    Ui.Click(f, "Close");
                }));
            }
        }

        [Test]
        public void StatusInPlaceOfProductType()
        {
            List<string> products = new List<string>();
            Ui.Step dialog = Ui.On<FormMain>(f =>
            {
                products.Add(Text(f, "labelProductLabel") + " " + Text(f, "labelProduct") + ", " + Rows(f)[0]);
                Ui.Click(f, "Close");
            });
            // ExpiryDate.MaxValue never expires, while yesterday's date does. Once expired, the
            // demo toolset's module fails its expiry test, so the row reads Expired instead of
            // Demo.
            foreach (DateTime expiry in new[] { ExpiryDate.MaxValue, DateTime.Today.AddDays(-1) })
            {
                Keys.AttachAv(expiry);
                using (FormMain form = new FormMain())
                {
                    form.ProductTypeVisible(false);
                    Ui.Run(() => form.ShowDialog(), dialog);
                }
            }
            CollectionAssert.AreEqual(new[] { "Status: Ok, 10004367 Rapid Ortho Demo", "Status: Expired, 10004367 Rapid Ortho Expired" }, products);
        }

        [Test]
        public void CopyPutsTheSummaryOnTheClipboard()
        {
            Keys.AttachAv();
            using (FormMain form = new FormMain())
            {
                Ui.Run(() => form.ShowDialog(), Ui.On<FormMain>(f => { Ui.Click(f, "Copy"); Ui.Click(f, "Close"); }));
            }
            string summary = Clipboard.GetText();
            StringAssert.Contains("Serial Number  : 30157", summary);
            StringAssert.Contains("Product Type   : Airborne (AV)", summary);
            // Each column is padded to 15 characters. For example, "10004367" (8) takes 7 spaces
            // and "Demo" (4) takes 11.
            StringAssert.Contains("10004367       Demo           Rapid Ortho", summary);
            StringAssert.Contains("10004367-7     Full           SAR", summary);
        }

        [Test]
        public void UpgradeRefusesAWrongCodeAndClosesAfterTheThirdFailure()
        {
            List<string> texts = new List<string>();
            Keys.AttachAv();
            Ui.Step enterWrongCode = Ui.On<FormMain>(f =>
            {
                Assert.IsTrue(Ui.Find<Panel>(f, "panel1").Visible);
                Ui.Click(f, "Upgrade...");
                Button next = Ui.Find<Button>(f, "buttonUpgrade");
                Assert.AreEqual("Next", next.Text);
                Assert.IsFalse(next.Enabled);
                // Next stays disabled until a code is typed. These are the characters of a code
                // refused in KeyLibraryTests, split into dashed groups of four.
                Ui.Find<TextBox>(f, "textBoxUpgradeCode").Text = "AAEC-AwQF-BgcI-CQoL-DA0O-DxAR-EhMU-FRYX";
                Assert.IsTrue(next.Enabled);
                next.PerformClick();
            });
            using (FormMain form = new FormMain())
            {
                // Each wrong code must be followed by one OK box. After the third, the form must
                // close by itself.
                Ui.Run(() => form.ShowDialog(), enterWrongCode, Ui.Box("OK", texts), enterWrongCode, Ui.Box("OK", texts), enterWrongCode, Ui.Box("OK", texts));
                Assert.IsFalse(form.Visible);
            }
            Assert.AreEqual(3, texts.Count);
            Assert.IsTrue(texts.All(x => x == "Upgrade Failed: The upgrade code is not valid."));
        }

        [Test]
        public void MessageBoxAnswersWithTheButtonPressed()
        {
            List<string> texts = new List<string>();
            List<int> widths = new List<int>();
            DialogResult[] results = null;
            Ui.Run(() => results = new[]
            {
                VceMessageBox.Show("Abort, retry or ignore?", "Buttons", MessageBoxButtons.AbortRetryIgnore),
                VceMessageBox.Show("OK or cancel?", "Buttons", MessageBoxButtons.OKCancel),
                VceMessageBox.Show("Retry or cancel?", "Buttons", MessageBoxButtons.RetryCancel),
                VceMessageBox.Show("Yes or no?", "Buttons", MessageBoxButtons.YesNo),
                VceMessageBox.Show("Yes, no or cancel?", "Buttons", MessageBoxButtons.YesNoCancel),
                VceMessageBox.ShowError("Error text"),
                VceMessageBox.ShowWarning("Warning text"),
                VceMessageBox.ShowQuestion("Question text"),
                VceMessageBox.ShowInformation("Information text " + new string('x', 200)),
            },
            Ui.Box("Ignore", texts), Ui.Box("Cancel", texts), Ui.Box("Retry", texts), Ui.Box("No", texts), Ui.Box("Yes", texts),
            Ui.Box("OK", texts), Ui.On<Form>(f => { widths.Add(f.ClientSize.Width); Ui.Click(f, "OK"); }),
            Ui.Box("Yes", texts), Ui.On<Form>(f => { widths.Add(f.ClientSize.Width); Ui.Click(f, "OK"); }));

            CollectionAssert.AreEqual(new[] { DialogResult.Ignore, DialogResult.Cancel, DialogResult.Retry, DialogResult.No, DialogResult.Yes,
                DialogResult.OK, DialogResult.OK, DialogResult.Yes, DialogResult.OK }, results);
            // The first five boxes record their button questions. Of the four typed boxes, only
            // the error and the question are answered through texts. The warning and the
            // information boxes are measured instead.
            CollectionAssert.AreEqual(new[] { "Error: Error text", "Question: Question text" }, texts.Skip(5));
            // widths[0] is the short warning box and widths[1] the information box with 200 extra
            // characters.
            Assert.Greater(widths[1], widths[0] + 500, "the box is sized to its text");
        }
    }
}
