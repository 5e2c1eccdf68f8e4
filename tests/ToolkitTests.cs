/*
 * Exercises the device toolkit against the device process shared through DeviceFixture. It covers
 * finding models by product id, building ClientDevice from inherited definitions, reading pages as
 * typed objects, XML, data sets and raw bytes, and posting values back. It also covers XPath
 * queries, localized strings, polling events and small helpers. Posted values are read back from
 * the spool, so the tests check what reached the device. The test that stops a device starts its
 * own, leaving the shared one running.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPProxy;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPToolkit.HPXML;
using Xunit;

namespace Tests
{
    [Collection("device")]
    public class ToolkitTests
    {
        private readonly DeviceStandIn _device;

        public ToolkitTests(DeviceFixture fixture)
        {
            _device = fixture.Device;
        }

        private static DynamicData Data(ClientDevice device)
        {
            // The DynamicDeviceXML entry of the device holds its DynamicData.
            return (DynamicData)device["DynamicDeviceXML"];
        }

        [Fact]
        public void ModelFinderFindsTheModelOfAProductIdAndItsParents()
        {
            ModelFinder finder = new ModelFinder(DeviceStandIn.Products);
            // QUILL_200_PLUS resolves to model Quill200, whose parent is Quill100.
            Assert.Equal("Quill200", finder["QUILL_200_PLUS"].name);
            Assert.Equal("Quill100", finder.Parents["Quill200"]);
            Assert.Equal("FILE", finder["QUILL_100_DEMO"].connectionType);
            // An unknown product id gives null rather than throwing.
            Assert.Null(finder["UNKNOWN"]);

            // A model that only names its parent, and a list without models, are read too.
            string products = Path.Combine(Path.GetTempPath(), "products-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(products, "A"));
            Directory.CreateDirectory(Path.Combine(products, "B"));
            // Child names its parent through inherits, and B's empty DriverList adds no models but
            // must not stop the scan.
            File.WriteAllText(Path.Combine(products, "A/DriverList.xml"),
                "<DriverList><Model name=\"Base\" /><Model name=\"Child\" inherits=\"Base\"><Driver>CHILD</Driver></Model></DriverList>");
            File.WriteAllText(Path.Combine(products, "B/DriverList.xml"), "<DriverList />");
            finder = new ModelFinder(products);
            // The driver name CHILD is the product id that finds model Child.
            Assert.Equal("Child", finder["CHILD"].name);
            Assert.Equal("Base", finder.Parents["Child"]);
        }

        [Fact]
        public void ClientDeviceIsBuiltFromTheInheritedDefinition()
        {
            Hashtable info = new Hashtable();
            info["Site"] = "Lab 2";
            ClientDevice device = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.1", _device.Port, additionalInfo: info);

            Assert.Equal("Quill200", device[Device.DeviceModel]);
            Assert.Equal("Quill 200 series", device["modelText"]);
            // Entries of the model definition become keys of the device. useDeviceModel comes back
            // as a boolean, not as text.
            Assert.Equal(true, device["useDeviceModel"]);
            Assert.Equal(_device.Port.ToString(), device.Port);
            // Keys from additionalInfo are stored wrapped in $$, so Site becomes $$Site$$.
            Assert.Equal("Lab 2", device["$$Site$$"]);
            // Ordered from the device's own model to its parents.
            Assert.Equal(new ArrayList { "Quill200", "Quill100" }, device.InheritanceList);
            Assert.Equal("NETWORK", device.ConnectionType);
            Assert.IsType<IPConnectionStreams>(device["HTTPStreams"]);
            Assert.True(device.IsNetworkConnected());
            Assert.True(device.IsDeviceConnected());
            // The mac argument was empty, so this identifier is derived from what the device
            // reports.
            Assert.Equal("00_11_22_33_44_55", device.DeviceIdentifier);
            device.AddFriendlyName("Office printer");
            // Adding the same name twice keeps only one entry.
            device.AddFriendlyName("Office printer");
            Assert.Single(device.FriendlyNames);
            Assert.Contains("Model=Quill200, Address=127.0.0.1", device.ToString());

            // The DriverList's connection kind wins over the caller's.
            ClientDevice demo = DeviceStandIn.Device("QUILL_100_DEMO", "NETWORK", "127.0.0.1", _device.Port);
            Assert.Equal("FILE", demo.ConnectionType);
            Assert.IsType<FileConnectionStreams>(demo["HTTPStreams"]);

            device.CleanUp();
            // CleanUp releases the connection streams, so HTTPStreams is null afterwards.
            Assert.Null(device["HTTPStreams"]);
        }

        [Fact]
        public void DynamicDataReadsTypedObjectsFromTheDevice()
        {
            DynamicData data = Data(_device.Device());
            string error;
            ProductInformation info = (ProductInformation)data.GetDynamicObject("ProductInformation", -1, out error);
            Assert.Null(error);
            Assert.Equal("QS1234567", info.ProductSerialNumber);
            Assert.Equal(600, info.MaxPrintResolution);

            object tree = data.GetStaticTreeObject(-1, out error);
            Assert.Equal("Quill 200 Office", ((ProductInformation)tree).ProductName);
            // The static tree is read once, and later calls return the same object.
            Assert.Same(tree, data.GetStaticTreeObject(-1, out error));
            Assert.Null(error);
        }

        [Fact]
        public void DynamicDataReadsXmlDataSetsAndRawData()
        {
            DynamicData data = Data(_device.Device());
            string error;
            HPXmlDocument xml = data.GetDynamicXML("ConsumableStatus", -1, out error);
            Assert.Null(error);
            Hashtable cyan = xml.GetDataTable("Cyan");
            // Values come back as strings, keyed by dotted paths.
            Assert.Equal("15", cyan["Consumable.Cyan.Level"]);
            Assert.Equal("Low", cyan["Consumable.Cyan.State"]);
            // Magenta gives null, while Black has entries.
            Assert.Null(xml.GetDataTable("Magenta"));
            Assert.NotNull(xml.GetEntryEnumerator("Black"));

            DataSet set = data.GetDynamicDataSet("ConsumableStatus", -1, out error);
            // The page's two consumables become two rows of the Consumable table.
            Assert.Equal(2, set.Tables["Consumable"].Rows.Count);

            byte[] raw = data.GetRawData("/hp/device/alerts.xml", -1, out error);
            // A raw read reports success as OK in error, while the typed reads above leave error
            // null.
            Assert.Equal("OK", error);
            // The bytes arrive unchanged from the product's page file.
            Assert.Equal(File.ReadAllBytes(Path.Combine(DeviceStandIn.Products, "Quill100/hp/device/alerts.xml")), raw);
        }

        [Fact]
        public void DynamicDataReportsAnUnknownPageAndAnUnknownTarget()
        {
            DynamicData data = Data(_device.Device());
            string error;
            Assert.Null(data.GetRawData("/hp/device/missing.xml", -1, out error));
            // A failed HTTP read puts its status code, as text, into error.
            Assert.Equal("404", error);
            Assert.Null(data.GetDynamicObject("NoSuchPage", -1, out error));
            // A page name the toolkit cannot resolve gives 904 instead of an HTTP status.
            Assert.Equal("904", error);
        }

        [Fact]
        public void SetValuesArriveAtTheDevice()
        {
            ClientDevice device = _device.Device();
            DynamicData data = Data(device);
            string error;
            ProductInformation info = (ProductInformation)data.GetDynamicObject("ProductInformation", -1, out error);
            info.HostName = "front desk";

            // The typed object goes back as XML, carrying the changed host name.
            Assert.True(data.SetDynamicXMLElements("/hp/device/set/xml", info, -1, out error));
            Assert.Contains("<HostName>front desk</HostName>", _device.Posted("hp_device_set_xml"));

            Assert.True(data.SetDynamicElements("/hp/device/set/string", "a=1&b=2", -1, out error));
            // A plain string is posted exactly as given.
            Assert.Equal("a=1&b=2", _device.Posted("hp_device_set_string"));

            NameValueCollection values = new NameValueCollection();
            values["name"] = "Café & Co";
            Assert.True(data.SetDynamicElements("/hp/device/set/form", values, -1, out error));
            // Form-encoded as UTF-8: é becomes %C3%A9, spaces become +, and & becomes %26.
            Assert.Equal("name=Caf%C3%A9+%26+Co", _device.Posted("hp_device_set_form"));

            // The mapped values combine the object's fields with the device's own, such as its IP
            // address.
            NameValueCollection mapped = new ObjectToKeyValueMapper(info, device).Elements;
            Assert.Equal("600", mapped["resolution"]);
            Assert.True(data.SetDynamicElements("/hp/device/set/mapped", mapped, -1, out error));
            Assert.Contains("host_name=front+desk", _device.Posted("hp_device_set_mapped"));
            Assert.Contains("ip_address=127.0.0.1", _device.Posted("hp_device_set_mapped"));
        }

        [Fact]
        public void DynamicContentGetsAndPostsCgiRequests()
        {
            // DynamicContent works on the connection streams directly, without DynamicData.
            DynamicContent content = new DynamicContent((ConnectionStreams)_device.Device()["HTTPStreams"]);
            Assert.True(content.Update("/hp/device/alerts.xml", -1));
            Assert.Contains("Alerts", System.Text.Encoding.UTF8.GetString(content.DeviceContent));

            NameValueCollection values = new NameValueCollection();
            values["tray"] = "2";
            Assert.True(content.SetMultipleElements("/hp/device/set/cgi", values, -1));
            Assert.Equal("tray=2", _device.Posted("hp_device_set_cgi"));

            Assert.False(content.Update("/hp/device/missing.cgi", -1));
            // Error codes are shared instances, so the check is by reference.
            Assert.Same(ErrorCodesFromProxy.errHttp404, content.ProxyResponse.GetErrorCode());
        }

        [Fact]
        public void ModelInformationIsKeptByPortName()
        {
            // A unique port name, so nothing kept from another test or run is read.
            string portName = "persisted-" + Guid.NewGuid().ToString("N");
            ClientDevice device = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.1", _device.Port, portName: portName);
            Assert.Equal("Quill 200 Office", device.Model);
            Assert.Equal("QS1234567", device.ProductSerialNumber);
            Assert.Equal("20261201", device.FirmwareDatecode);
            device.ModelInformation.IPv6Addresses = new[] { "fe80::1", "fe80::2" };
            device.ModelInformation.MacAddress = "00:11:22:33:44:55";

            // A new instance for the same port, whose device no longer answers.
            ClientDevice later = DeviceStandIn.Device("QUILL_200", "FILE", "127.0.0.1", DeviceStandIn.FreePort(), portName: portName);
            Assert.Equal("QS1234567", later.ProductSerialNumber);
            Assert.Equal("20261201", later.FirmwareDatecode);
            Assert.Equal(new[] { "fe80::1", "fe80::2" }, later.IPv6Addresses);
            Assert.Equal("00:11:22:33:44:55", later.MacAddress);

            ClientDevice other = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.1", DeviceStandIn.FreePort());
            Assert.Equal("Quill 200 series", other.Model);
            // A fresh port name with no reachable device falls back to the family name and a
            // placeholder serial.
            Assert.Equal("########", other.ProductSerialNumber);
        }

        [Fact]
        public void DeviceGoingOfflineAndBackFiresEventsWhilePolling()
        {
            // A process of its own, so stopping it leaves the shared device running.
            using (DeviceStandIn device = new DeviceStandIn("--print-port 0"))
            {
                DynamicData data = Data(device.Device());
                ManualResetEvent disconnected = new ManualResetEvent(false);
                ManualResetEvent connected = new ManualResetEvent(false);
                data.DeviceDisconnected += delegate { disconnected.Set(); };
                data.DeviceConnected += delegate { connected.Set(); };
                string error;

                device.Stop();
                Assert.Null(data.GetDynamicObject("ProductInformation", -1, out error));
                Assert.Equal("904", error);
                // After Stop, the read fails with 904, and DeviceDisconnected must fire within
                // five seconds.
                Assert.True(disconnected.WaitOne(5000));
                Assert.False(data.DidDeviceConnect);

                data.SuspendPolling();
                device.Start();
                // While polling is suspended, the restarted device must go unnoticed for two
                // seconds.
                Assert.False(connected.WaitOne(2000));
                data.EnablePolling();
                // Once polling is enabled again, DeviceConnected must arrive within ten seconds.
                Assert.True(connected.WaitOne(10000));
                Assert.NotNull(data.GetDynamicObject("ProductInformation", -1, out error));
                data.CleanUp();
            }
        }

        [Fact]
        public void XPathQueriesReadNamedValuesOfAPage()
        {
            ClientDevice device = _device.Device();
            // Queries are looked up by name in the mapping file, and a name with no mapping throws
            // HPXMLException.
            DynamicXPathObject xpath = new DynamicXPathObject((ConnectionStreams)device["HTTPStreams"], null,
                Path.Combine(DeviceStandIn.Products, "Quill100/XPathMapping.txt"), device.InheritanceList);
            Assert.True(xpath.Update("ConsumableStatus", -1));
            Assert.Equal("80", xpath.QueryStringNS("BlackLevel"));
            // The NS variant and the plain variant are both checked against the same updated page.
            Assert.Equal(1, xpath.GetXPathNavigatorNS("BlackLevel").Count);
            Assert.Equal("Low", xpath.QueryString("CyanState"));
            Assert.Equal(2, xpath.GetXPathNavigator("Consumables").Count);
            Assert.Throws<HPXMLException>(() => xpath.QueryString("Unmapped"));
        }

        [Fact]
        public void StringFactoryFindsModelInheritedGlobalAndLocalizedStrings()
        {
            // An Accept-Language list: en-US first, then fr with a lower weight.
            StringFactory strings = new StringFactory("GlobalStrings", "en-US,fr;q=0.5");
            strings.StringFactoryDevice = _device.Device();
            // With a device set, strings of its model, such as model.family, are found as well as
            // global ones.
            Assert.Equal("Quill 200 series", strings.GetString("model.family"));
            Assert.Equal("Tray 1", strings.GetString("tray.name"));
            Assert.Equal("Ready", strings.GetString("status.ready"));
            // pages.found takes one argument, which is filled into its text.
            Assert.Equal("Found 3 pages", strings.GetString("pages.found", "3"));
            // An unknown key gives a message text instead of null.
            Assert.Equal("Key missing.key not found.", strings.GetString("missing.key"));
            Assert.Equal("ltr", strings.TextDirection);

            // fr-FR gives the French text, and ar-SA a right-to-left direction.
            Assert.Equal("Prêt", new StringFactory("GlobalStrings", "fr-FR").GetString("status.ready"));
            Assert.Equal("rtl", new StringFactory("GlobalStrings", "ar-SA").TextDirection);
            // Without a global strings name, app.name is still found.
            Assert.Equal("Device Toolkit", new StringFactory(null, "en-US").GetString("app.name"));

            // Entries that name no culture are passed over; with none left, en-US is used.
            Assert.Equal("fr-FR", new StringFactory("GlobalStrings", "*,fr;q=0.5").CurrentCulture.Name);
            Assert.Equal("en-US", new StringFactory("GlobalStrings", "*").CurrentCulture.Name);
            // zh-CHT gives the country tw.
            Assert.Equal("tw", new StringFactory("GlobalStrings", "zh-CHT").Country);
        }

        [Fact]
        public void ClientStringFactoryFindsModelAndGlobalStrings()
        {
            ClientStringFactory strings = new ClientStringFactory("GlobalStrings", "en-US");
            Assert.Equal("Device Toolkit", strings.GetString("app.name"));
            Assert.Equal("Device Toolkit", new ClientStringFactory(null, "en-US").GetString("app.name"));
            strings.StringFactoryDevice = _device.Device();
            Assert.Equal("Quill 200 series", strings.GetString("model.family"));
            // Arguments are filled in the same way as in StringFactory.
            Assert.Equal("Found 2 pages", strings.GetString("pages.found", "2"));
            Assert.Equal("Key missing.key not found.", strings.GetString("missing.key"));

            // An empty or unknown Accept-Language gives en-US.
            Assert.Equal("US", new ClientStringFactory(null, "").Country);
            Assert.Equal("Device Toolkit", new ClientStringFactory(null, "*").GetString("app.name"));
        }

        private class PollingClient : IFUSEvents
        {
            /// <summary>
            /// Polling state of each callback, in the order the callbacks arrive.
            /// </summary>
            public ArrayList States = new ArrayList();

            public void FUSCallBack(object sender, DevicePollingEventArgs e)
            {
                States.Add(e.PollingState);
            }
        }

        [Fact]
        public void FUSManagerTellsRegisteredClientsOnce()
        {
            FUSManager manager = new FUSManager();
            PollingClient client = new PollingClient();
            manager.Register(client);
            // Registering twice must still give one callback per change. After UnRegister the
            // third change is not seen, so only true and then false arrive.
            manager.Register(client);
            manager.EnableDevicePolling();
            manager.DisableDevicePolling();
            manager.UnRegister(client);
            manager.EnableDevicePolling();
            Assert.Equal(new ArrayList { true, false }, client.States);

            manager.ShutDown();
            // ShutDown marks the manager as disposed.
            Assert.True(manager.ModuleDisposed);
        }

        [Fact]
        public void AgeKeeperExpiresAfterTheMaximumAge()
        {
            AgeKeeper age = new AgeKeeper();
            Thread.Sleep(50);
            // After a 50 ms sleep the keeper is older than 20 ms and younger than a minute.
            Assert.True(age.IsExpired(20));
            Assert.False(age.IsExpired(60000));
            age.Touch();
            // Touch restarts the age near zero.
            Assert.True(age.GetAge() < 40);
        }

        [Fact]
        public void URLDecoderReversesTheFormEncoding()
        {
            string text = "Café & Co 100% \u2713";
            // Encoding and then decoding gives the text back, including %, &, é and a character
            // outside Latin-1.
            Assert.Equal(text, URLDecoder.Decode(UTF8Encoder.Encode(text)));
            // + decodes to a space, and %2B to a plus.
            Assert.Equal("a b+c", URLDecoder.Decode("a+b%2Bc"));
            // With ISO-8859-1, %E9 is the single byte for é.
            Assert.Equal("Café", URLDecoder.Decode("Caf%E9", "ISO-8859-1"));
        }

        [Fact]
        public void ExceptionsAreLoggedThroughDebugOutput()
        {
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // A trace listener captures what the exceptions log when they are constructed.
            Trace.Listeners.Add(listener);
            try
            {
                HPXMLException e = new HPXMLException("No mapping for {0}", "Toner");
                Assert.Equal("No mapping for Toner", e.Message);
                Assert.IsAssignableFrom<DevKitBaseException>(e);
                // Built only for what it logs, and never thrown: its message followed by the inner
                // exception's message on a new line.
                new DevKitBaseException(new IOException("disk"), "Saving {0}", "settings");
                listener.Flush();
                Assert.Contains("No mapping for Toner", log.ToString());
                Assert.Contains("Saving settings\nInner Exception: disk", log.ToString());
            }
            finally
            {
                // Removed even on failure, so later tests do not write into this log.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
