/*
 * Records fixed 512-byte snapshots of the controller state to a file on the SD card and plays them
 * back as text. Initialize mounts the card. OpenForWriting names a new file from the clock, Write
 * appends one record per call, and Close flushes and releases whichever handle is open.
 * OpenForReading reopens the file named by the last OpenForWriting, and each Read deserializes one
 * record back into PlatformVelocityController, Bellows and FSM before stringifying them, so replay
 * replaces their live state.
 */
using System;
using System.IO;

using Microsoft.SPOT;
using Microsoft.SPOT.IO;
using Microsoft.SPOT.Hardware;

using GHI.Premium.Hardware;
using GHI.Premium.IO;
using GHI.Premium.Net;
using Cpu = Microsoft.SPOT.Hardware.Cpu;

using UTILS;

namespace TEST
{
    public static class Log
    {
        public enum LogState
        {
            Closed,
            OpenForWriting,
            OpenForReading
        };

        static void Mount_SD_Card()
        {
            _sdCard = new PersistentStorage("SD");
            _sdCard.MountFileSystem();

            // Only the first volume is checked, and an unformatted card makes Initialize throw.
            _volInfo = VolumeInfo.GetVolumes()[0];

            if (!_volInfo.IsFormatted)
                throw new Exception("SD Card Not Formatted");
        }
        public static void Initialize()
        {
            _logState = LogState.Closed;
            
            _buffer = new byte[512];

            Mount_SD_Card();
        }
        public static void OpenForWriting()
        {
            string logFileName = "\\SD\\log_" + DateTime.Now.ToString();

            logFileName = Tools.Replace(logFileName, " ", "_");
            logFileName = Tools.Replace(logFileName, "/", "_");
            logFileName = Tools.Replace(logFileName, ":", "" );

            // Substring drops the leading backslash and the last two characters before the
            // extension is added.
            _logFileName = logFileName.Substring(1, logFileName.Length - 3) + ".bin";

            Debug.Print(_logFileName);

            // Append mode adds to an existing file of the same name instead of replacing it.
            _writeHandle = new FileStream(_logFileName, FileMode.Append, FileAccess.Write);
            
            _logState = LogState.OpenForWriting;
        }
        public static void OpenForReading()
        {
            _readHandle = new FileStream(_logFileName, FileMode.Open, FileAccess.Read);

            // Only whole records count: a 1300-byte file gives 1300 - 276 = 1024, so two records
            // are read and the partial tail is ignored.
            _size = _readHandle.Length - (_readHandle.Length % _buffer.Length); _bytesRead = 0; _msg = new StringBuilder(" ");

            _logState = LogState.OpenForReading;
        }
        public static void Close()
        {
            _logState = LogState.Closed;

            if (_writeHandle != null)
            {
                _writeHandle.Flush();
                _writeHandle.Close();
                _writeHandle = null;
            }

            if (_readHandle != null)
            {
                _readHandle.Close();
                _readHandle = null;
            }
        }

        
        public static void Write()
        {
            if (_logState == LogState.OpenForWriting)
            {
                // The tick count goes at the start and the state blocks sit at 16, 256 and 384.
                // The space fill marks the unused bytes between them.
                ulong ticks = (ulong)DateTime.Now.Ticks;
                Tools.Fill(ref _buffer, 0, _buffer.Length, (byte)' ' );

                              BitDiddle.InsertValueIntoArray(_buffer,  0, ticks);
                PlatformVelocityController.    Serialize(ref _buffer, 16);
                          Bellows.             Serialize(ref _buffer, 256);
                          FSM.                 Serialize(ref _buffer, 384);

                _writeHandle.Write(_buffer, 0, _buffer.Length);
                _writeHandle.Flush();
            }
        }

        public static string Read()
        {
            // Returns null unless the log is open for reading.
            if (_logState == LogState.OpenForReading)
            {
                _msg.Clear();

                _readHandle.Read(_buffer, 0, _buffer.Length);
                // Advances by a full record whatever Read returned, matching the whole-record size
                // that EndOfFile compares against.
                _bytesRead += _buffer.Length;

                Int64 ticks = BitDiddle.ToInt64(_buffer, 0);
                DateTime time = new DateTime(ticks);

                PlatformVelocityController.Deserialize(_buffer, 16);
                          Bellows.Deserialize(_buffer, 256);
                          FSM.    Deserialize(_buffer, 384);
                
                _msg.AppendTabbedString(time.ToString());
                _msg.Append(PlatformVelocityController.Stringify());
                _msg.Append(Bellows.Stringify()); 
                _msg.Append(FSM.Stringify());
                _msg.Append("\r\n");
                
                return _msg.ToString();
            }
            else
                return null;
        }

        public static bool EndOfFile()
        {
            return (_bytesRead >= _size);
        }

        /// <summary>
        /// True in either open mode.
        /// </summary>
        public static bool Open()
        {
            return _logState != LogState.Closed;
        }

#region private static members
        private static PersistentStorage _sdCard;
        
        private static VolumeInfo     _volInfo;
        private static FileStream    _writeHandle, _readHandle;
        private static byte[]        _buffer;
        private static StringBuilder _msg;
        
        private static long _size, _bytesRead;
        private static string _logFileName;
        private static LogState _logState;

        #endregion
    }
}
