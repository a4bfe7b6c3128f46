/*
 * Brings up an SPI-attached wireless module with a fixed static address, joins one named network,
 * and runs an authenticated telnet shell once an address is assigned. Start_Network opens the
 * module, registers the two event handlers, makes the module the networking stack and then joins.
 * The address-changed handler sets the clock over NTP and starts the shell the first time only. A
 * dropped shell session restarts the shell after a short delay.
 */
using System;
using System.Threading;

using Microsoft.SPOT;
using Microsoft.SPOT.IO;
using Microsoft.SPOT.Net;
using Microsoft.SPOT.Net.NetworkInformation;
using Microsoft.SPOT.Hardware;

using GHI.Premium.Hardware;
using GHI.Premium.Net;


using Math = System.Math;
using Cpu = Microsoft.SPOT.Hardware.Cpu;

namespace WIFI
{
    public static class WiFi
    {
        #region Initialization Methods

        public static void Start_Network()
        {
            _wifi = new WiFiRS9110(
            SPI.SPI_module.SPI2,
            (Cpu.Pin)10,
            (Cpu.Pin)18,
            (Cpu.Pin)20,
            4000
            );

            if (!_wifi.IsOpen) _wifi.Open();

            _wifi.NetworkInterface.EnableStaticIP("203.0.113.58", "255.255.254.0", "203.0.113.1");

            _wifi.NetworkAddressChanged += new NetworkInterfaceExtension.NetworkAddressChangedEventHandler(wifi_NetworkAddressChanged);
            _wifi.WirelessConnectivityChanged += new WiFiRS9110.WirelessConnectivityChangedEventHandler(wifi_WirelessConnectivityChanged);

            // Makes this module the active networking stack before the join.
            NetworkInterfaceExtension.AssignNetworkingStackTo(_wifi);

            JoinNetwork();
         }

        private static void JoinNetwork()
        {
           // Join Network
        try
        {
            // Scans for a single network name, and the first match is joined with an empty
            // passphrase.
            WiFiNetworkInfo[] AvailableNetworks = _wifi.Scan("OBVAREX WiFi");

            if (AvailableNetworks != null && AvailableNetworks.Length > 0) // WiFi Network Found
                {
                _wifi.Join(AvailableNetworks[0], "");
                if (_useDebug)
                    {
                    Debug.Print("***Joined to OBVAREX WiFi...");
                    }
                }
            else
                {
                if (_useDebug)
                    {
                    Debug.Print("***OBVAREX WiFi was not found");
                    }
                }
            }
        catch (Exception ex)
            {
            // Scan and join failures are caught here, so Start_Network returns even when no
            // network was joined; they are printed only when _useDebug is set.
            if (_useDebug)
                    {
                    Debug.Print("!!! Exception : " + ex.Message);
                    }
            }
        }

        /// <summary>
        /// Runs on every address change, so the clock is re-synced each time, while _serverStarted
        /// keeps the shell from being created twice.
        /// </summary>
        private static void wifi_NetworkAddressChanged(object sender, Microsoft.SPOT.EventArgs e)
        {
            NTP.Time("us.pool.ntp.org", -420);   // PDT is -7 Hours or -420 Minutes

            if (!_serverStarted)
                RunServer();
        }

        private static void wifi_WirelessConnectivityChanged(object sender, WiFiRS9110.WirelessConnectivityEventArgs e)
        {
            string ip = _wifi.NetworkInterface.IPAddress;

            int j = e.NetworkInformation.RSSI;
        }

        /// <summary>
        /// Each session must pass Auth_OnAuthorize, and the available commands come from
        /// ShellCommands.Bind.
        /// </summary>
        private static void RunServer()
        {
            ShellCore Shell = new ShellCore(new IntegratedSocket("", 23));

            Shell.OnDisconnected += new ShellCore.ConnectionStateChange(Shell_OnDisconnected);              // Optional

            Auth auth = new Auth(Shell);                                                                    // Basic Authentication

            auth.OnAuthorize += new Auth.IsAuthorized(Auth_OnAuthorize);                                    // Username/PW checking

            ShellCommands.Bind(Shell);                                                                      // Add the commands

            Shell.Start();                                                                                  // Start the server on all available interfaces

            _serverStarted = true;
        }

        static private void Shell_OnDisconnected(ShellCore Shell, string RemoteAddress, DateTime Time)
        {
            Thread.Sleep(1000);      // a little delay is usually needed for re-starting the Shell. For example, from Close to Connect mode.

            Shell.Start();
        }

        /// <summary>
        /// Accepts exactly two fixed username and password pairs, compared case-sensitively. Any
        /// other attempt prints a message to the client and is refused.
        /// </summary>
        private static bool Auth_OnAuthorize(ShellCore Shell, string Username, string Password, string RemoteAddress)
        {
            if ((Username == "operator_a") && (Password == "<PASSWORD_1>")) 
                return true;
            else if ((Username == "operator_b") && (Password == "<PASSWORD_2>"))
                return true;
            else
            {
                Shell.TelnetServer.Print("Answer correctly or you will be assimilated! :-)", false, false);

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Off, so the join and exception messages in JoinNetwork are not printed.
        /// </summary>
        private static bool _useDebug = false;
        /// <summary>
        /// Set only after Shell.Start and read by the address-changed handler.
        /// </summary>
        private static bool _serverStarted = false;

        static private WiFiRS9110 _wifi;
    }
}
