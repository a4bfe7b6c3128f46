/*
 * Sends UTF-8 text out COM1 at 115200 baud. init must open the port, with a one-second read
 * timeout and both buffers emptied, before Send is used.
 */
using System;
using System.Text;

using Microsoft.SPOT;
using Microsoft.SPOT.IO;
using Microsoft.SPOT.Hardware;

using GHI.Premium.Hardware;
using GHI.Premium.IO;
using GHI.Premium.Net;


using Cpu = Microsoft.SPOT.Hardware.Cpu;
namespace TEST
{
    class Bluetooth
    {
        static System.IO.Ports.SerialPort ConsolePort = new System.IO.Ports.SerialPort("COM1", 115200);
        static byte[] sendBytes = new byte[512];
        static int numBytesToSend = 0;


        public static void init()
        {
            ConsolePort.ReadTimeout = 1000;
            ConsolePort.Open();
            ConsolePort.DiscardInBuffer();
            ConsolePort.DiscardOutBuffer();
        }
        /// <summary>
        /// The port write uses the full encoded array, while sendBytes keeps only its first 512
        /// bytes.
        /// </summary>
        public static void Send(String sendString)
        {
            byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            Array.Clear(sendBytes, 0, sendBytes.Length);
            Array.Copy(stringBytes, sendBytes, System.Math.Min(stringBytes.Length, sendBytes.Length));
            numBytesToSend = stringBytes.Length;
            ConsolePort.Write(stringBytes, 0, numBytesToSend);

        }
    }
}
