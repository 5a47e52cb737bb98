using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;
using Obnofen.Pospac.Key.Toolsets;
using Option = Obnofen.Pospac.Engine.Invoke.SecurityKey.Option;

namespace Tests
{
    public class KeyLibraryTests
    {
        /// <summary>
        /// ClKeyDevice is static, so a key attached in one test would still be there in the next.
        /// Detach also clears every module password, because it re-attaches with zeros before
        /// marking the key absent.
        /// </summary>
        [SetUp]
        public void NoKey()
        {
            ClKeyDevice.Detach();
        }

        static string Describe(ToolsetCollection toolsets)
        {
            return string.Join("; ", toolsets.Select(x => x.PartNumber + " " + x.Name + (x.DemoStatus ? " demo" : "")));
        }

        static ToolsetCollection ReadToolsets()
        {
            using (SecurityKey key = new SecurityKey())
            {
                key.InspectKey();
                return ToolsetManager.ReadToolsets(key, new CustomerType(CustomerType.Customer.Unknown));
            }
        }

        [Test]
        public void ToolsetsAreReadFromTheOptionsOnTheKey()
        {
            // The expected list shows the key that AttachAv writes: one demo toolset and one full
            // one.
            Keys.AttachAv();
            Assert.AreEqual("10004367 Rapid Ortho demo; 10004367-7 SAR", Describe(ReadToolsets()));

            ClKeyDevice.Attach(Keys.SerialNumber, (int)SecurityKey.product_type.FM, ExpiryDate.MaxValue);
            // Options are a bit field, and each feature checks its own bit. For example, 0x4D is
            // binary 1001101, which sets bits 0, 2, 3 and 6 of module 5.
            ClKeyDevice.WriteModule(Keys.SerialNumber, 5, 0x4D, false, 8, 300);
            ClKeyDevice.WriteModule(Keys.SerialNumber, 4, 0, false, 8, 300);
            // Module 3 is the only module written with the demo flag, and the expected list marks
            // exactly one toolset as demo.
            ClKeyDevice.WriteModule(Keys.SerialNumber, 3, 0x01, true, 8, 300);
            Assert.AreEqual("10004367-8 Lidar demo; 10004367-9 GNSS-Inertial SmartBase; 10004367-22 TAT", Describe(ReadToolsets()));
        }

        [Test]
        public void NoToolsetsWithoutKeyOrWithBlankKey()
        {
            // With no key, every read returns the not-found error 1. A key with a serial number
            // but no module passwords returns error 11 for each module. Both must give an empty
            // collection rather than throw.
            Assert.AreEqual(0, ReadToolsets().Count);
            ClKeyDevice.Attach(Keys.SerialNumber, (int)SecurityKey.product_type.AV, ExpiryDate.MaxValue);
            Assert.AreEqual(0, ReadToolsets().Count);
        }

        [Test]
        public void OptionsComeFromToolsets()
        {
            IToolsetOptionsMap map = new ToolsetManager(SecurityKey.product_type.LV, new CustomerType(CustomerType.Customer.Standalone)).ToolsetOptionsMap;
            // The fourth argument marks the -9 toolset as demo. Its demo status is expected to
            // reach POSPac_MMS only, not FMLiteMapper.
            OptionStateCollection options = map.GetOptions(new ToolsetCollection(new Toolset("10004369-9", "", "", true), new Toolset("10004369-8", "", "")));
            CollectionAssert.AreEquivalent(new[] { Option.LV, Option.ADVANCED, Option.INS, Option.MAP }, options.Select(x => x.Option));
            Assert.IsTrue(options.DemoStatus((int)SecurityKey.Module.POSPac_MMS));
            Assert.IsFalse(options.DemoStatus((int)SecurityKey.Module.FMLiteMapper));
            Assert.AreEqual("10004369-8 Lidar; 10004369-9 GNSS-Inertial SmartBase demo", Describe(map.Toolsets(options)));
        }

        [Test]
        public void ProductTypeFromPartNumbersAndOptionsWithItsName()
        {
            Assert.AreEqual(SecurityKey.product_type.FM, new ProductType(new[] { "10004368-9", "10004367-22" }).Value);
            Assert.AreEqual(SecurityKey.product_type.LV, new ProductType(new[] { "10004368-3" }).Value);
            Assert.AreEqual(ProductType.Default, new ProductType(new[] { "10004369-6" }));
            // When both FM and LV options are present, FM is expected to win.
            Assert.AreEqual(SecurityKey.product_type.FM, new ProductType(new OptionStateCollection(Option.FM, Option.LV)).Value);
            Assert.AreEqual(SecurityKey.product_type.AV, new ProductType(new OptionStateCollection(Option.SARFull)).Value);

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ProductType));
            Assert.AreEqual("Land (LV)", converter.ConvertToString(SecurityKey.product_type.LV));
            Assert.AreEqual("Unknown", converter.ConvertToString(SecurityKey.product_type.PRODUCT_TYPE_ERROR));
            Assert.AreEqual(SecurityKey.product_type.MV, converter.ConvertFrom("Marine (MV)"));
            Assert.AreEqual((int)SecurityKey.product_type.LV, converter.ConvertTo(new ProductType(SecurityKey.product_type.LV), typeof(int)));
        }

        [Test]
        public void PartAndSerialNumbersAreParsed()
        {
            // The trailing -C marks a network licence, and such a part number is expected to count
            // as a Standalone customer.
            PartNumber network = new PartNumber("10004369-9-C");
            Assert.AreEqual("10004369", network.Number);
            Assert.AreEqual("9", network.DashNumber);
            Assert.IsTrue(network.IsNetworkLicense);
            Assert.AreEqual(CustomerType.Customer.Standalone, new CustomerType(network).Value);
            Assert.AreEqual(CustomerType.Customer.Direct, new CustomerType(new PartNumber("12345678-2")).Value);
            Assert.AreEqual("10004370", new PartNumber(new CustomerType(CustomerType.Customer.Partner)).Number);

            // The value is the number before the dash, and the full text is everything before the
            // semicolon. For "8-10; 3" that gives 8 and "8-10".
            SerialNumber bundle = new SerialNumber("8-10; 3");
            Assert.AreEqual(8, bundle.Value);
            Assert.AreEqual("8-10", bundle.FullText);
            // Text after the number without a semicolon makes the value 0. TryParse still accepts
            // a leading space and a "; n" suffix.
            Assert.AreEqual(0, new SerialNumber("30157 x").Value);
            int serialNumber;
            Assert.IsTrue(SerialNumber.TryParse(" 30157; 1", out serialNumber));
            Assert.AreEqual(30157, serialNumber);
        }

        [Test]
        public void CheckAnswersFromTheKeyUntilADeviceChanges()
        {
            using (MonitorSecurityKey monitor = new MonitorSecurityKey())
            using (SecurityKey key = new SecurityKey())
            {
                // SecurityKey keeps its answers until the monitor sees this message. Sending it
                // first makes the check read the key detached by SetUp.
                Message deviceChange = Message.Create(System.IntPtr.Zero, 0x0219, System.IntPtr.Zero, System.IntPtr.Zero);
                monitor.PreFilterMessage(ref deviceChange);
                Assert.IsFalse(key.Check(Option.SARFull));
                StringAssert.Contains("not found", key.ErrorMessage(Option.SARFull));

                Keys.AttachAv();
                // Attaching a key alone must not change a kept answer.
                Assert.IsFalse(key.Check(Option.SARFull), "the answer is kept until a device changes");
                monitor.PreFilterMessage(ref deviceChange);
                Assert.IsTrue(key.Check(Option.SARFull));
                Assert.AreEqual("", key.ErrorMessage(Option.SARFull));
                Assert.IsFalse(key.Check(Option.DSS_Full));
                StringAssert.Contains("not licensed", key.ErrorMessage(Option.DSS_Full));
            }
        }

        [Test]
        public void WrongOrEmptyUpgradeCodeIsRefused()
        {
            Keys.AttachAv();
            using (SecurityKey key = new SecurityKey())
            {
                // An empty code, a well-formed base 64 code that is not valid, and text that is
                // not base 64 must all return 115. Each must leave the version at "1.0" with no
                // toolsets.
                foreach (string code in new[] { "", "AAECAwQFBgcICQoLDA0ODxAREhMUFRYX", "not base 64" })
                {
                    LicenseKeyCode licenseCode = new LicenseKeyCode(code);
                    Assert.IsFalse(licenseCode.IsValid);
                    Assert.AreEqual(115, licenseCode.UpgradeKey(key));
                    Assert.AreEqual("1.0", licenseCode.Version);
                    Assert.AreEqual(0, licenseCode.Toolsets.Count);
                }
            }
        }
    }
}
