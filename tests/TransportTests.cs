/*
 * Exercises the toolkit's transport layer against the local device server from DeviceFixture and
 * against small listeners started inside single tests. Covered are HTTP request encoding, TLS
 * sockets, reply-body framing and retry, finding a moved device again by MAC or stored IPv6
 * address, USB, port-service, Dot4 and file connections, and raw print jobs. Most tests go through
 * ClientDevice["DynamicDeviceXML"] and read the serial number QS1234567 from the
 * ProductInformation page. Tests share the fixture's device and spool folder, and the `device`
 * collection keeps xUnit from running them in parallel with each other.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPProxy;
using Com.HP.App.HPToolkit.HPStreams;
using Xunit;

namespace Tests
{
    [Collection("device")]
    public class TransportTests
    {
        private readonly DeviceStandIn _device;

        /// <summary>
        /// xUnit builds a new instance for each test, so this environment variable is reset to the
        /// fixture's product page folder before every test runs.
        /// </summary>
        public TransportTests(DeviceFixture fixture)
        {
            _device = fixture.Device;
            Environment.SetEnvironmentVariable("HPPATUSG01_DIR", Path.Combine(DeviceStandIn.Products, "Quill100/hp/device"));
        }

        private static string SerialNumber(ClientDevice device)
        {
            string error;
            // The lookup reports failure through the out string, so asserting it is null first
            // makes a failed read show up here rather than as a null cast or
            // NullReferenceException.
            ProductInformation info = (ProductInformation)((DynamicData)device["DynamicDeviceXML"]).GetDynamicObject("ProductInformation", -1, out error);
            Assert.Null(error);
            return info.ProductSerialNumber;
        }

        [Fact]
        public void FormPostBodyIsUrlEncodedAsUtf8()
        {
            NameValueCollection values = new NameValueCollection();
            values["name"] = "Café Øst";
            values["note"] = "a&b=c";
            // The third argument makes this a POST, and the values become the form body.
            string request = new HttpRequest("/set", values, true).Request;
            Assert.StartsWith("POST /set HTTP/1.1\r\n", request);
            // Each value is turned into UTF-8 and percent-encoded, with spaces written as '+'. So
            // é becomes %C3%A9, Ø becomes %C3%98, and the & and = inside "a&b=c" become %26 and
            // %3D, which keeps them from splitting the pair.
            Assert.EndsWith("\r\n\r\nname=Caf%C3%A9+%C3%98st&note=a%26b%3Dc\r\n", request);
            // The 38 counts only the encoded body. That is name= (5), Caf%C3%A9 (9), + (1),
            // %C3%98st (8), & (1), note= (5) and a%26b%3Dc (9), without the trailing CRLF.
            Assert.Contains("CONTENT-LENGTH:38", request);
        }

        [Fact]
        public void SecureSocketStreamsExchangeBytesOverTls()
        {
            using (DeviceStandIn secure = new DeviceStandIn("--https --print-port 0"))
            {
                // A certificate that the user does not trust is refused.
                Assert.Throws<ConnectionException>(() => new IPSecureSocketStreams("127.0.0.1", 3000));
                secure.TrustCertificate();
                IPSecureSocketStreams stream = new IPSecureSocketStreams("127.0.0.1", 3000);
                byte[] request = Encoding.ASCII.GetBytes("GET /hp/device/alerts.xml HTTP/1.0\r\n\r\n");
                stream.Write(request, 0, request.Length);
                StringBuilder reply = new StringBuilder();
                byte[] buffer = new byte[1024];
                int count;
                // The loop stops only when Read returns 0, so the test relies on the server
                // closing the connection after its reply.
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    reply.Append(Encoding.ASCII.GetString(buffer, 0, count));
                // After the end of the data, the single-byte Read must report -1, following the
                // Stream convention.
                Assert.Equal(-1, stream.Read());
                stream.Close();
                Assert.StartsWith("HTTP/1.1 200", reply.ToString());
                Assert.Contains("<Alerts", reply.ToString());
            }
        }

        [Fact]
        public void RedirectToHttpsIsFollowedOverTls()
        {
            using (DeviceStandIn secure = new DeviceStandIn("--https --print-port 0"))
            {
                secure.TrustCertificate();
                // Reading the serial number over a TLS-only server shows that the device's
                // connection reaches the page over TLS.
                Assert.Equal("QS1234567", SerialNumber(secure.Device()));
            }
        }

        [Fact]
        public void ChunkedAndUnsizedBodiesAreRead()
        {
            string error;
            DynamicData data = (DynamicData)_device.Device()["DynamicDeviceXML"];
            byte[] chunked = data.GetRawData("/hp/device/ConsumableStatus.xml", -1, out error);
            // This page is served chunked and must match the file on disk byte for byte once the
            // chunks are joined.
            Assert.Equal(File.ReadAllBytes(Path.Combine(DeviceStandIn.Products, "Quill100/hp/device/ConsumableStatus.xml")), chunked);

            // A reply with neither Content-Length nor chunks ends when the device closes; its
            // bytes are kept as they came, and the status line's reason may hold spaces.
            byte[] body = { (byte)'n', (byte)'o', 0xC3, 0xA9, 0xFF, 0x00 };
            // The body includes 0xFF and 0x00, which are not valid UTF-8, so any text decoding on
            // the way would change the bytes and fail the comparison.
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 All Good\r\nContent-Type: text/plain\r\n\r\n").Concat(body).ToArray();
            ProxyReturnValue result = Exchange(reply);
            Assert.Same(ErrorCodesFromProxy.errOK, result.GetErrorCode());
            Assert.Equal(body, result.GetContent());
            Assert.Equal("All Good", result.GetProxyHTTPResponse().GetResponseCodeMessage());
            // A status line with no reason text gives an empty message rather than null.
            Assert.Equal("", new HttpResponse(new[] { "HTTP/1.1 200" }).GetResponseCodeMessage());

            // A first attempt that gets no answer is retried, and the retry's reply is returned.
            result = Exchange(new byte[0], reply);
            Assert.Same(ErrorCodesFromProxy.errOK, result.GetErrorCode());
            Assert.Equal(body, result.GetContent());
        }

        /// <summary>Sends one request through HttpProxy to a server that gives each connection the next reply.</summary>
        private static ProxyReturnValue Exchange(params byte[][] replies)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread server = new Thread(() =>
            {
                foreach (byte[] reply in replies)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        // A single read of up to 4096 bytes takes in the small request before
                        // replying. Disposing the client then closes the connection, which is the
                        // only end marker for an unsized reply.
                        stream.Read(new byte[4096], 0, 4096);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            });
            server.Start();
            // Each attempt of ProcessRequest opens a new connection, so an empty reply in the list
            // makes the server close that connection with no data, and the next accept serves the
            // retry.
            ProxyReturnValue result = new HttpProxy().ProcessRequest(
                new IPConnectionStreams("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port), new HttpRequest("/x").Request, 3000);
            // The server thread has finished its accepts once ProcessRequest returns the last
            // reply, so stopping the listener here ends the test's use of the port.
            listener.Stop();
            return result;
        }

        [Fact]
        public void DeviceIsFoundAgainByMacAddress()
        {
            string table = Path.Combine(_device.Spool, "sdi.txt");
            File.WriteAllText(table, "00-11-22-33-44-66 127.0.0.3\n00:11:22:33:44:55 127.0.0.1\n");
            Environment.SetEnvironmentVariable("HPZJCD01_TABLE", table);

            ClientDevice device = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.1", _device.Port, mac: "00:11:22:33:44:55");
            Assert.Equal("00:11:22:33:44:55", device.MacAddress);

            // The device moves: its address stops answering, and polling finds it again by its MAC.
            DynamicData data = (DynamicData)device["DynamicDeviceXML"];
            ManualResetEvent connected = new ManualResetEvent(false);
            data.DeviceConnected += delegate { connected.Set(); };
            device.SetAddress = "127.0.0.2";
            string error;
            Assert.Null(data.GetDynamicObject("ProductInformation", -1, out error));
            Assert.True(connected.WaitOne(10000));
            Assert.Equal("127.0.0.1", device.Address);
            // Both the device and its HTTP streams must take the recovered address, or later page
            // reads would still go to the dead one.
            Assert.Equal("127.0.0.1", ((ConnectionStreams)device["HTTPStreams"]).Address);
            Assert.Equal("QS1234567", SerialNumber(device));
            data.CleanUp();

            ClientDevice unknown = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.2", _device.Port, mac: "00:11:22:33:44:77");
            // MAC ...:77 is in no table line, so no new address is found and the given address is
            // kept.
            Assert.Equal("127.0.0.2", unknown.Address);
        }

        [Fact]
        public void DeviceThatAnswersAtItsAddressIsDiscoveredWithoutAMac()
        {
            ClientDevice device = _device.Device();
            Assert.True(new DiscoverDevice(device).Discover());
            // Discovery succeeds with null MAC arguments because the device answers at the given
            // address.
            Assert.True(new DiscoverDevice(device, "NETWORK", "127.0.0.1", null, null).Discover());
        }

        [Fact]
        public void DeviceIsFoundAgainThroughAStoredIPv6Address()
        {
            // A port name unique to this run keeps addresses stored by earlier runs from steering
            // the lookup.
            string portName = "ipv6-" + Guid.NewGuid().ToString("N");
            ClientDevice first = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.1", _device.Port, portName: portName);
            first.ModelInformation.IPv6Addresses = new[] { "::1" };

            // The second device uses the same port name at a non-answering address, so the IPv6
            // address stored through the first one is where it is expected to be found.
            ClientDevice moved = DeviceStandIn.Device("QUILL_200", "NETWORK", "127.0.0.2", _device.Port, mac: "00:11:22:33:44:55", portName: portName);
            Assert.Equal("::1", moved.Address);
            Assert.Equal("QS1234567", SerialNumber(moved));
        }

        [Theory]
        [InlineData("USB", "MFG:Example;MDL:Quill 200;")]
        [InlineData("COMPOSITE", "usb-quill-200")]
        [InlineData("HBDLL", "hb_quill->001122334455")]
        public void UsbAndPortServiceConnectionsReadTheDevicePages(string connection, string address)
        {
            ClientDevice device = DeviceStandIn.Device("QUILL_200", connection, address, _device.Port);
            Assert.True(device.IsDeviceConnected());
            Assert.Equal("QS1234567", SerialNumber(device));
        }

        [Fact]
        public void CompositeUsbByteReadEndsWhenTheChannelGivesNoData()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The channel name carries the listener's port. AcceptTcpClient only returns once the
            // constructor has connected, and closing at once leaves a channel that yields no data.
            CompositeStreams stream = new CompositeStreams("usb-quill-" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.AcceptTcpClient().Close();
            listener.Stop();
            Assert.Equal(-1, stream.Read());
            stream.Close();
        }

        [Fact]
        public void PortServiceHandsOnTheXmlOfAPort()
        {
            StringBuilder xml = new StringBuilder(4096);
            // A return of 0 means the port's XML was written into the builder.
            Assert.Equal(0, HBDLLStreamsInterface.UpdateXMLData("ProductInformation.xml", "hb_quill->001122334455", xml));
            Assert.Contains("<ProductSerialNumber>QS1234567</ProductSerialNumber>", xml.ToString());
            Assert.NotEqual(0, HBDLLStreamsInterface.IsDeviceConnected("hb_quill->001122334455"));
        }

        [Fact]
        public void FailedDot4OpenIsAConnectionException()
        {
            // The Dot4 connection is pointed at a port from DeviceStandIn.FreePort(), so opening
            // it fails.
            Dot4ConnectionStreams streams = new Dot4ConnectionStreams("MFG:Example;", DeviceStandIn.FreePort(), "EWS");
            Assert.Throws<ConnectionException>(() => streams.OpenConnection(-1, false));
            // A failed open must still leave the streams marked closed, so callers can tell no
            // connection exists.
            Assert.True(streams.IsConnectionClosed());
        }

        [Fact]
        public void FileDeviceReadsProductPagesAndWritesSetValuesLocally()
        {
            // A null connection kind with address "demo" gives a device that reads pages from the
            // product folder instead of from a socket.
            ClientDevice device = DeviceStandIn.Device("QUILL_100_DEMO", null, "demo", 0);
            Assert.True(device.IsDeviceConnected());
            Assert.Equal("QS1234567", SerialNumber(device));

            string error;
            DynamicData data = (DynamicData)device["DynamicDeviceXML"];
            // The random file name keeps runs from reading a settings file left behind by another
            // run.
            string name = "settings-" + Guid.NewGuid().ToString("N") + ".xml";
            Assert.True(data.SetDynamicXMLElements("/hp/device/set/" + name, new ProductInformation { HostName = "local" }, -1, out error));
            // Set values are written to a file of the same name under the common application data
            // folder, not sent to a device.
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MellaDor/ToolboxFX/SetXML", name);
            Assert.Contains("<HostName>local</HostName>", File.ReadAllText(saved));

            // A page that is not found leaves the connection closed; a later reopen finds the next.
            FileConnectionStreams files = new FileConnectionStreams("demo", DeviceStandIn.Products, device.InheritanceList);
            files.Path = "hp/device/missing.xml";
            files.OpenConnection(-1, false);
            Assert.True(files.IsConnectionClosed());
            files.Path = "hp/device/alerts.xml";
            files.ReOpenConnection(-1, false);
            Assert.False(files.IsConnectionClosed());
            files.CloseConnection();
        }

        private byte[] WaitForJob(int job)
        {
            string name = Path.Combine(_device.Spool, "job-" + job + ".prn");
            // Polls at most 100 times, 100 ms apart, which is about 10 seconds. If the job file
            // still does not exist, ReadAllBytes throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(name); i++)
                Thread.Sleep(100);
            return File.ReadAllBytes(name);
        }

        [Fact]
        public void FilesArePrintedOverTheNetworkAndDot4()
        {
            // The job is 30000 bytes of i*7 kept to one byte, so values wrap modulo 256. For
            // example, i=40 gives 280, which becomes 24.
            byte[] job = Enumerable.Range(0, 30000).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(_device.Spool, "job.bin");
            File.WriteAllBytes(file, job);
            // The server numbers job files in sequence, so counting those already present gives
            // the numbers the next two jobs must take.
            int jobs = Directory.GetFiles(_device.Spool, "job-*.prn").Length;

            // A null result means the job was sent. The file must then reappear in the spool byte
            // for byte.
            Assert.Null(new PrintStream("127.0.0.1", file).ProcessPrintStream("Network"));
            Assert.Equal(job, WaitForJob(jobs + 1));
            Assert.Null(new PrintStream("MFG:Example;MDL:Quill 200;", file).ProcessPrintStream("Direct"));
            Assert.Equal(job, WaitForJob(jobs + 2));

            // An unreachable printer ends the job without an exception.
            Assert.Null(new PrintStream("127.0.0.2", file).ProcessPrintStream("Network"));
        }
    }
}
