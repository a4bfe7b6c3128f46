/*
 * Starts the devices, the log and the network, opens the log, then loops forever once a second:
 * limit check, position check, log record.
 */
using System;
using System.Threading;

using WIFI;

namespace TEST
{
    public static class Program
    {
        public static void Main()
        {
            Bluetooth.init();
            Log.Initialize();
            Bellows.Initialize();
            WiFi.Start_Network();
            Log.OpenForWriting();

            while (true)
            {
                Bellows.CheckLimits();
                Bellows.CheckPosition();
                Log.Write();

                Thread.Sleep(1000);
            }
        }
    }
}
