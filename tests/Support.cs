/*
 * Shared helpers for the tests. Ui queues Windows Forms work to one background STA thread and
 * provides timers that drive modal forms from inside their message loops. DeviceStandIn starts
 * device.py with python3 on a free loopback port, and it builds ClientDevice objects that point at
 * it. DeviceFixture keeps one such process for every class in the device collection. The assembly
 * attribute makes the tests run one at a time, and they share the UI thread, the current directory
 * and Console.Out.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Com.HP.App.HPTools;
using Com.HP.App.HPToolkit.HPDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs Windows Forms code on one long-lived STA thread.</summary>
    public static class Ui
    {
        /// <summary>
        /// Work for the UI thread, taken one item at a time, so actions from different Run calls
        /// never overlap.
        /// </summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            // Runs for the life of the process. GetConsumingEnumerable waits whenever the queue is
            // empty.
            Thread thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); });
            // Background, so it does not keep the process alive after the tests end.
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment, and that has to be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The exception is caught on the UI thread so the thread survives for later runs. It
            // is handed back here through error.
            Work.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            // Fails the test after 90 seconds if the action has not finished, for example when a
            // timer never finds its form.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(90)), "the forms did not finish");
            if (error != null)
                throw new Exception("UI thread: " + error.Message, error);
        }

        /// <summary>Calls step on every tick of a timer until it returns true.</summary>
        public static System.Windows.Forms.Timer Every(Func<bool> step)
        {
            // A Forms timer ticks on the thread that created it, inside that thread's message
            // loop. It must therefore be created inside Run, and the step may then touch forms.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            // The timer is only stopped here. The caller's using block disposes it.
            timer.Tick += delegate { if (step()) timer.Stop(); };
            timer.Start();
            return timer;
        }

        public static T Open<T>() where T : Form
        {
            // Hidden forms are passed over, so a form counts only once it is shown.
            foreach (Form form in Application.OpenForms)
                if (form is T && form.Visible)
                    return (T)form;
            return null;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls. A name that no control has throws, and that fails the
            // test.
            return (T)parent.Controls.Find(name, true)[0];
        }
    }

    /// <summary>The device stand-in (stubs/device/device.py) on a free port.</summary>
    public class DeviceStandIn : IDisposable
    {
        private Process _process;
        private readonly string _options;
        /// <summary>
        /// Path of the certificate copy made by TrustCertificate, which Dispose deletes.
        /// </summary>
        private string _trusted;

        public DeviceStandIn(string options)
        {
            // Port and spool are chosen once, so Stop and then Start brings the process back on
            // the same port with the same spool.
            Port = FreePort();
            Spool = Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid().ToString("N"));
            _options = options;
            Start();
        }

        public int Port { get; private set; }
        public string Spool { get; private set; }

        public static string Root
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string Products
        {
            get { return (string)Preferences.GetValue("ProductsDirectory"); }
        }

        public void Start()
        {
            // Found relative to the test binaries' folder, four levels up.
            string script = Path.GetFullPath(Path.Combine(Root, "../../../../stubs/device/device.py"));
            ProcessStartInfo info = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --pages \"{2}\" --spool \"{3}\" {4}",
                script, Port, Path.Combine(Products, "Quill100"), Spool, _options));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            // Blocks until the process writes its first line, and requires that line to begin with
            // device ready.
            Assert.StartsWith("device ready", _process.StandardOutput.ReadLine());
        }

        public void Stop()
        {
            // Waiting for exit after Kill lets a later Start on the same port follow cleanly.
            _process.Kill();
            _process.WaitForExit();
        }

        public void Dispose()
        {
            // Skips the kill when Stop has already ended the process.
            if (!_process.HasExited)
                Stop();
            if (_trusted != null)
                File.Delete(_trusted);
        }

        /// <summary>
        /// Adds the TLS certificate of an --https stand-in to the user's trusted roots until Dispose:
        /// Mono's TLS reads them from this folder, each named by its OpenSSL subject hash.
        /// </summary>
        public void TrustCertificate()
        {
            string cert = Path.Combine(Spool, "cert.pem");
            // openssl prints only the subject hash, on the first line of its output.
            ProcessStartInfo info = new ProcessStartInfo("openssl", "x509 -hash -noout -in \"" + cert + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            string hash = Process.Start(info).StandardOutput.ReadLine();
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono/new-certs/Trust");
            Directory.CreateDirectory(trust);
            _trusted = Path.Combine(trust, hash + ".0");
            File.Copy(cert, _trusted, true);
        }

        public string Posted(string name)
        {
            return File.ReadAllText(Path.Combine(Path.Combine(Spool, "post"), name));
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // process to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A ClientDevice as a program builds it: its model found by product id.</summary>
        public static ClientDevice Device(string productId, string connection, string address, int port,
            string[] ipv6Addresses = null, string mac = "", string portName = null, Hashtable additionalInfo = null)
        {
            // Reads the product definitions again on each call.
            ModelFinder finder = new ModelFinder(Products);
            // Without a port name, each device gets a new random one, so nothing kept by port name
            // carries over between devices.
            return new ClientDevice(finder[productId], portName ?? "port-" + Guid.NewGuid().ToString("N"), address, port,
                ipv6Addresses, mac, Products, connection, finder.Parents, additionalInfo);
        }

        public ClientDevice Device(string productId = "QUILL_200", string connection = "NETWORK")
        {
            return Device(productId, connection, "127.0.0.1", Port);
        }
    }

    /// <summary>One device stand-in (with the print sink on 9100) shared by the toolkit tests.</summary>
    public class DeviceFixture : IDisposable
    {
        public DeviceFixture()
        {
            Device = new DeviceStandIn("--ipv6 --chunked /hp/device/ConsumableStatus.xml");
        }

        public DeviceStandIn Device { get; private set; }

        public void Dispose()
        {
            Device.Dispose();
        }
    }

    /// <summary>
    /// Classes marked with Collection("device") receive this fixture in their constructor and share
    /// one instance of it.
    /// </summary>
    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
