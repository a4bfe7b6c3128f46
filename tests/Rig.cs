/*
 * Starts the program once for all tests in the "rig" collection, with parallel runs off because
 * the tests share the program's static state, the sensor file and the port files. The sensor is a
 * text file that the analog input reads. Serial traffic is read from COM1.txt and COM3.txt
 * starting at an offset, so each check sees only what arrived after its action. Operator acts as a
 * telnet client on the loopback.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using TEST;
using WIFI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("rig")]
    public class RigCollection : ICollectionFixture<Rig>
    {
    }

    // The program's start on the stand-ins, in the test's working folder: the serial devices, the sensor at 50 mm,
    // then the program's own start-up.
    public sealed class Rig : IDisposable
    {
        private readonly Process _devices;

        public static string BellowsAtStart;

        public Rig()
        {
            // The sensor file is written first, so any read during start-up finds 50 mm.
            Sensor(50);
            // The port files are deleted so that their contents start with this run; File.Delete
            // does nothing when a file is absent.
            File.Delete("COM3.txt");
            File.Delete("COM1.txt");
            string root = AppContext.BaseDirectory;
            // Walks up from the build output folder to the folder that holds stubs/devices.
            while (!File.Exists(Path.Combine(root, "stubs", "devices")))
                root = Path.GetDirectoryName(root);
            _devices = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "stubs", "devices")) { RedirectStandardOutput = true });
            // Waits for two lines from the script before the program starts using the ports.
            _devices.StandardOutput.ReadLine();
            _devices.StandardOutput.ReadLine();

            Bluetooth.init();
            Log.Initialize();
            Bellows.Initialize();
            // The record is taken straight after Initialize, before any test changes it.
            BellowsAtStart = Bellows.Stringify();
            WiFi.Start_Network();
        }

        public void Dispose() => Process.Start("kill", _devices.Id.ToString()).WaitForExit();

        /// <summary>
        /// Stores mm as a fraction of 100 with a dot as the decimal separator: 50 gives "0.5".
        /// </summary>
        public static void Sensor(double mm) => File.WriteAllText("ANALOG_0", (mm / 100).ToString(CultureInfo.InvariantCulture));

        // What the port receives from the action on, once it is complete.
        public static string Received(string port, Action action, Func<string, bool> complete)
        {
            // The pause lets earlier output reach the file before the starting length is taken.
            Thread.Sleep(200);
            long start = new FileInfo(port + ".txt").Length;
            action();
            string text = "";
            // Polls every 100 ms up to 50 times, about 5 s, and returns whatever has arrived if
            // complete never holds.
            for (int i = 0; i < 50 && !complete(text); i++)
            {
                Thread.Sleep(100);
                // Opened again on each pass with ReadWrite sharing, since another process may
                // still be writing the file.
                using var file = new FileStream(port + ".txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                file.Position = start;
                text = new StreamReader(file).ReadToEnd();
            }
            return text;
        }
    }

    // An operator on the telnet shell.
    public sealed class Operator : IDisposable
    {
        private readonly TcpClient _client = new TcpClient("127.0.0.1", 23);
        private readonly NetworkStream _stream;

        public Operator()
        {
            _stream = _client.GetStream();
            _stream.ReadTimeout = 10000;
        }

        public static Operator LogIn(string user, string password)
        {
            var shell = new Operator();
            shell.Answer("Username: ");
            shell.Say(user, "Password: ");
            shell.Say(password);
            return shell;
        }

        // The shell's answer to the line, up to its next prompt or the end of the connection.
        public string Say(string line, string prompt = "> ")
        {
            _stream.Write(Encoding.ASCII.GetBytes(line + "\r\n"));
            return Answer(prompt);
        }

        public string Answer(string prompt)
        {
            var text = new StringBuilder();
            int b;
            // Stops once the text ends with the prompt or the stream ends; a read that waits more
            // than 10 s throws.
            while (!text.ToString().EndsWith(prompt) && (b = _stream.ReadByte()) >= 0)
                text.Append((char)b);
            return text.ToString();
        }

        public void Dispose() => _client.Dispose();
    }
}
