// Stand-in for GHI's premium libraries on the board: the SD card (PersistentStorage) is the working folder,
// and the RS9110 WiFi module's radio is this machine's loopback. Only the members that the program calls.
using System.IO;
using Microsoft.SPOT.Hardware;
using Microsoft.SPOT.IO;
using Microsoft.SPOT.Net.NetworkInformation;

namespace GHI.Premium.Hardware
{
}

namespace GHI.Premium.IO
{
    public class PersistentStorage
    {
        public PersistentStorage(string deviceId)
        {
        }

        public void MountFileSystem() => VolumeInfo.Add(Directory.GetCurrentDirectory());
    }
}

namespace GHI.Premium.Net
{
    public class WiFiNetworkInfo
    {
        public string SSID;
        public int RSSI;
    }

    public class NetworkInterfaceExtension
    {
        public delegate void NetworkAddressChangedEventHandler(object sender, Microsoft.SPOT.EventArgs e);

        // The networking stack of this machine serves every interface: nothing to assign.
        public static void AssignNetworkingStackTo(NetworkInterfaceExtension networkInterface)
        {
        }
    }

    public class WiFiRS9110 : NetworkInterfaceExtension
    {
        public class WirelessConnectivityEventArgs : Microsoft.SPOT.EventArgs
        {
            public WiFiNetworkInfo NetworkInformation;
        }

        public delegate void WirelessConnectivityChangedEventHandler(object sender, WirelessConnectivityEventArgs e);

        public event NetworkAddressChangedEventHandler NetworkAddressChanged;
        public event WirelessConnectivityChangedEventHandler WirelessConnectivityChanged;

        public WiFiRS9110(SPI.SPI_module spi, Cpu.Pin chipSelect, Cpu.Pin externalInterrupt, Cpu.Pin reset, int clockKHz)
        {
        }

        public bool IsOpen { get; private set; }

        public NetworkInterface NetworkInterface { get; } = new NetworkInterface();

        public void Open() => IsOpen = true;

        public WiFiNetworkInfo[] Scan(string ssid) => new[] { new WiFiNetworkInfo { SSID = ssid } };

        // Joined at once; the module then reports the link and, once it has its address, the address.
        public void Join(WiFiNetworkInfo network, string passphrase)
        {
            WirelessConnectivityChanged?.Invoke(this, new WirelessConnectivityEventArgs { NetworkInformation = network });
            NetworkAddressChanged?.Invoke(this, new Microsoft.SPOT.EventArgs());
        }
    }
}
