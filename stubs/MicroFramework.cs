// Stand-in for the .NET Micro Framework 4.2, the board's runtime: only the members that the program calls.
// Pins print their level to the console, analog channels read a number from a file of the channel's name
// in the working folder, and the volumes are the folders that GHI's PersistentStorage mounts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.SPOT
{
    public static class Debug
    {
        public static void Print(string text) => Console.WriteLine(text);
    }

    public class EventArgs
    {
    }
}

namespace Microsoft.SPOT.Hardware
{
    public static class Cpu
    {
        public enum Pin
        {
        }

        public enum AnalogChannel
        {
            ANALOG_0
        }
    }

    public static class SPI
    {
        public enum SPI_module
        {
            SPI2
        }
    }

    public class OutputPort
    {
        private readonly Cpu.Pin _pin;

        public OutputPort(Cpu.Pin pin, bool initialState)
        {
            _pin = pin;
            Write(initialState);
        }

        public void Write(bool state) => Console.WriteLine($"Pin {(int)_pin}: {(state ? "high" : "low")}");
    }

    public class AnalogInput
    {
        private readonly string _file;

        public AnalogInput(Cpu.AnalogChannel channel) => _file = channel.ToString();

        // The fraction of full scale that the file holds, 0 to 1.
        public double Read() => double.Parse(File.ReadAllText(_file), CultureInfo.InvariantCulture);
    }
}

namespace Microsoft.SPOT.IO
{
    public class VolumeInfo
    {
        private static readonly List<VolumeInfo> _volumes = new List<VolumeInfo>();
        private readonly string _root;

        internal VolumeInfo(string root) => _root = root;

        internal static void Add(string root) => _volumes.Add(new VolumeInfo(root));

        public static VolumeInfo[] GetVolumes() => _volumes.ToArray();

        public bool IsFormatted => Directory.Exists(_root);
    }
}

namespace Microsoft.SPOT.Net.NetworkInformation
{
    public class NetworkInterface
    {
        public string IPAddress { get; private set; } = "0.0.0.0";

        // The address is only kept: the stand-in's network is this machine's loopback, and no address is contacted.
        public void EnableStaticIP(string ipAddress, string subnetMask, string gatewayAddress) => IPAddress = ipAddress;
    }
}
