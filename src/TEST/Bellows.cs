/*
 * Drives a bellows actuator through a motor controller on COM3 and a valve on an output pin,
 * keeping all state in static fields guarded by one lock. Initialize must run first: it opens the
 * port, sends motor-off and units-mode commands, and reads a starting position. MoveToPosition
 * picks a direction from the sign of the distance to the target, and the caller then polls
 * CheckPosition until the move stops itself, as MaximumPositiveBuoyancy does. UpdateMotorSpeed,
 * Extend and Retract run at a speed with no target. Serialize, Deserialize and Stringify carry the
 * same state to and from a fixed byte layout and tab-separated text.
 */
using System;
using System.Text;
using System.Threading;

using Microsoft.SPOT;
using Microsoft.SPOT.IO;
using Microsoft.SPOT.Hardware;

using GHI.Premium.Hardware;
using GHI.Premium.IO;
using GHI.Premium.Net;

using System.IO.Ports;

using UTILS;

using Cpu = Microsoft.SPOT.Hardware.Cpu;

namespace TEST
{
    public static class Bellows
    {
        enum Location
        {
            InTransit = 0,
            AtDesired = 1,
            UndershotDesired = 2,
            OvershotDesired = 3,
        };

        /// <summary>
        /// Values let Math.Sign of a distance cast straight to a member: +1 is ExtendToPosition, 0
        /// is None and -1 is RetractToPosition. The ±2 members mark speed-only moves, which
        /// CheckPosition ignores.
        /// </summary>
        enum Movement
        {
            Extend = 2,
            ExtendToPosition = 1,
            None = 0,
            RetractToPosition = -1,
            Retract = -2
        };

        #region Constructor

        public static void Initialize(double retractLimit = 36.0, double extendLimit = 70.0)
        {
            // Created first because the properties and operations below lock on it.
            _aLock = new object();

            // The pin starts high, the same level closeValve writes, so the valve begins closed.
            _valve = new OutputPort((Cpu.Pin)70, true);

            _uart = new SerialPort("COM3", 19200);
            _uart.Open();

            InitElmo();

            // Reused by Move for every jog command, so the whole frame must fit in 64 bytes.
            _cmdBuffer = new byte[64];

            _aPositionSensor = new PositionSensor();

            _extendLimit = extendLimit;
            _retractLimit = retractLimit;

            _speedIn_CPS = 0;
            _movement = Movement.None;

            // Get the initial position
            _aPositionSensor.GetPosition(out _currentPositionIn_MM);
        }

        static private void InitElmo()
        {
            closeValve();

            _uart.Write(_elmoMotorOff, 0, _elmoMotorOff.Length);
            _uart.Write(_elmoSetUnitsMode, 0, _elmoSetUnitsMode.Length);
        }

        #endregion

        #region Properties

        static private double ExtendLimit
        {
            get { lock (_aLock) { return _extendLimit; } }
            set { lock (_aLock) { _extendLimit = value; } }
        }

        static private double RetractLimit
        {
            get { lock (_aLock) { return _retractLimit; } }
            set { lock (_aLock) { _retractLimit = value; } }
        }

        public static double CurrentPosition
        {
            get { lock (_aLock) { return _currentPositionIn_MM; } }
            set { lock (_aLock) { _currentPositionIn_MM = value; } }
        }

        public static int Speed
        {
            get { lock (_aLock) { return _speedIn_CPS; } }
            set { lock (_aLock) { _speedIn_CPS = value; } }
        }

        /// <summary>
        /// Strict bounds: a reading exactly on either edge of the window set by MoveToPosition
        /// counts as outside.
        /// </summary>
        public static bool AtDesiredPosition()
        {
            return _currentPositionIn_MM > _lowerPositionLimit && _currentPositionIn_MM < _upperPositionLimit;
        }

        /// <summary>
        /// The labels for the five movements are padded to one width, so status lines printed one
        /// after another stay aligned.
        /// </summary>
        public static string Direction
        {
            get
            {
                lock (_aLock)
                {
                    switch (_movement)
                    {
                        case Movement.Extend:
                            return "Extending           ";

                        case Movement.ExtendToPosition:
                            return "Extend To  Position ";

                        case Movement.RetractToPosition:
                            return "Retract To Position ";

                        case Movement.Retract:
                            return "Retracting          ";

                        case Movement.None:
                            return "Stopped             ";

                        default:
                            return "WTF ";
                    }
                }
            }
        }

        #endregion

        #region Operational Methods

        /// <summary>
        /// The two limit arguments are tolerances, not positions: desired 50 with 1 and 2 gives a
        /// stop window of (49, 52). The direction comes from the cached CurrentPosition, so it is
        /// only as fresh as the last sensor read. Example: cached 45 gives delta 5, sign 1, so
        /// ExtendToPosition and Extend(velocity). A delta of exactly 0 stops instead.
        /// </summary>
        public static void MoveToPosition(double desired, double lowerPositionLimit, double upperPositionLimit, double velocity, bool damn_it)
        {
            _force = damn_it;
            lock (_aLock)
            {
                _desiredPosition_MM = desired;
                _lowerPositionLimit = desired - lowerPositionLimit;
                _upperPositionLimit = desired + upperPositionLimit;

                _deltaPosition_MM = _desiredPosition_MM - CurrentPosition;

                _movement = (Movement)System.Math.Sign(_deltaPosition_MM);

                switch (_movement)
                {
                    case Movement.ExtendToPosition:
                        _movement = Movement.ExtendToPosition;
                        Extend(velocity);
                        break;

                    case Movement.None:
                        Stop();
                        break;

                    case Movement.RetractToPosition:
                        _movement = Movement.RetractToPosition;
                        Retract(velocity);
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshes the position from the sensor. Unless a forced move is active, it asserts that
        /// the position lies strictly between the retract and extend limits given to Initialize.
        /// </summary>
        static public void CheckLimits()
        {
            lock (_aLock)
            {
                _aPositionSensor.GetPosition(out _currentPositionIn_MM);

                if (!_force)
                    Assert.IsTrue(_retractLimit < _currentPositionIn_MM && _currentPositionIn_MM < _extendLimit);
            }
        }

        /// <summary>
        /// Acts only during a to-position move. It stops when the reading enters the window, or
        /// when the sign of the remaining distance no longer matches the direction, which covers
        /// both overshoot and an exact hit. Example: retracting (-1) toward 40, a reading of 39.5
        /// leaves +0.5, sign 1, so the motor stops. Stopping also clears _force, so CheckLimits
        /// asserts again.
        /// </summary>
        static public void CheckPosition()
        {
            lock (_aLock)
            {
                if ((_movement == Movement.ExtendToPosition) || (_movement == Movement.RetractToPosition))
                {
                    _aPositionSensor.GetPosition(out _currentPositionIn_MM);

                    if (AtDesiredPosition() || System.Math.Sign(_desiredPosition_MM - _currentPositionIn_MM) != (int)_movement)
                    {
                        Stop();
                        _force = false;
                    }
                }
            }
        }

        /// <summary>
        /// Forces a move to pos with a 1 mm tolerance on each side at velocity 20000. It then
        /// blocks the calling thread, polling once a second until the movement is None. The
        /// do-while runs at least one check and print.
        /// </summary>
        static public void MaximumPositiveBuoyancy(double pos)
        {
            MoveToPosition(pos, 1.0, 1.0, 20000, /* force */ true);

            do
            {
                CheckPosition();
                Debug.Print("Emergency Ascent " + Direction + "Bellows position is " + CurrentPosition.ToString("F2"));
                Thread.Sleep(1000);
            } while (_movement != Movement.None);
        }

        /// <summary>
        /// Truncates the speed to int, and its sign picks the valve state and the movement:
        /// positive closes the valve and extends, negative opens it and retracts, and zero closes
        /// it. Move is sent in every case, so zero sends a jog velocity of 0 rather than the stop
        /// command.
        /// </summary>
        static public void UpdateMotorSpeed(double speed)
        {
            Speed = (int)speed;

            if (Speed > 0)
            {
                closeValve();
                _movement = Movement.Extend;
            }
            else if (Speed < 0)
            {
                openValve();
                _movement = Movement.Retract;
            }
            else
            {
                closeValve();
                _movement = Movement.None;
            }

            Move(Speed);
        }

        /// <summary>
        /// Leaves _movement unchanged; MoveToPosition sets it before calling.
        /// </summary>
        public static void Extend(double speed)
        {
            Speed = (int)speed;
            closeValve();
            Move(Speed);
        }

        /// <summary>
        /// Takes a magnitude and negates it after truncation, so Retract(300.7) sends -300.
        /// </summary>
        public static void Retract(double speed)
        {
            Speed = -(int)speed;
            openValve();
            Move(Speed);
        }

        public static void MotorOn()
        {
            closeValve();
            _uart.Write(_elmoMotorOn, 0, _elmoMotorOn.Length);
        }

        public static void MotorOff()
        {
            closeValve();
            _uart.Write(_elmoMotorOff, 0, _elmoMotorOff.Length);
        }

        /// <summary>
        /// Sends the stop command and then motor-off, and marks the movement None so CheckPosition
        /// and MaximumPositiveBuoyancy treat the move as over.
        /// </summary>
        public static void Stop()
        {
            closeValve();

            _uart.Write(_elmoStop, 0, _elmoStop.Length);
            MotorOff();

            _movement = Movement.None;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds one motor-on, jog-velocity and begin frame. The prefix fills bytes 0 to 7 and the
        /// digits start at byte 8. The suffix starts at 8 plus the count IntegerToByteArray
        /// returns: with a return of 4, the suffix starts at 12 and 16 bytes are written.
        /// </summary>
        static void Move(int speed)
        {
            Tools.Fill(ref _cmdBuffer, 0, _cmdBuffer.Length, (byte)' ');

            Tools.Copy(_elmoMoveCommand, 0, ref _cmdBuffer, 0, _elmoMoveCommand.Length);

            int cmdStart = _elmoMoveCommand.Length + 1;
            int cmdEnd = cmdStart + NumberConversions.IntegerToByteArray(ref _cmdBuffer, _elmoMoveCommand.Length, speed);
            int bufEnd = cmdEnd - 1;

            Tools.Copy(_elmoSemicolonBegin, 0, ref _cmdBuffer, bufEnd, _elmoSemicolonBegin.Length);
            bufEnd += _elmoSemicolonBegin.Length;

            _uart.Write(_cmdBuffer, 0, bufEnd);
        }

        /// <summary>
        /// The valve output is low when open and high when closed. _valvePosition mirrors the pin
        /// so Serialize and Stringify can report it.
        /// </summary>
        static private void openValve() { _valvePosition = false; _valve.Write(_valvePosition); }
        static private void closeValve() { _valvePosition = true; _valve.Write(_valvePosition); }

        #endregion

        /// <summary>
        /// Creates the lock lazily so logging works before Initialize. Layout from offset: seven
        /// doubles at 0 to 48 in 8-byte steps, speed at 56, movement as Int32 at 60 and the valve
        /// flag at 64. Deserialize reads the same offsets, and Log gives this block bytes 256 to
        /// 383.
        /// </summary>
        public static void Serialize(ref byte[] data, int offset)
        {
            if (_aLock == null)
                _aLock = new object();

            lock (_aLock)
            {
                BitDiddle.InsertValueIntoArray(data,  offset     , _currentPositionIn_MM);
                BitDiddle.InsertValueIntoArray(data,  offset +  8, _desiredPosition_MM);
                BitDiddle.InsertValueIntoArray(data,  offset + 16, _deltaPosition_MM);
                BitDiddle.InsertValueIntoArray(data,  offset + 24, _extendLimit);
                BitDiddle.InsertValueIntoArray(data,  offset + 32, _retractLimit);
                BitDiddle.InsertValueIntoArray(data,  offset + 40, _lowerPositionLimit);
                BitDiddle.InsertValueIntoArray(data,  offset + 48, _upperPositionLimit);
                
                BitDiddle.InsertValueIntoArray(data,  offset + 56, _speedIn_CPS);
                BitDiddle.InsertValueIntoArray(data,  offset + 60, (Int32)_movement);
                BitDiddle.InsertValueIntoArray(data,  offset + 64, _valvePosition);
            }
        }

        /// <summary>
        /// Overwrites the live fields, including position and movement, with a stored record. It
        /// writes nothing to the port or the valve.
        /// </summary>
        public static void Deserialize(byte[] data, int offset)
        {
            if (_aLock == null)
                _aLock = new object();

            lock (_aLock)
            {
                _currentPositionIn_MM = BitDiddle.ToDouble(data,  offset     );
                _desiredPosition_MM   = BitDiddle.ToDouble(data,  offset +  8);
                _deltaPosition_MM     = BitDiddle.ToDouble(data,  offset + 16);
                _extendLimit          = BitDiddle.ToDouble(data,  offset + 24);
                _retractLimit         = BitDiddle.ToDouble(data,  offset + 32);
                _lowerPositionLimit   = BitDiddle.ToDouble(data,  offset + 40);
                _upperPositionLimit   = BitDiddle.ToDouble(data,  offset + 48);
                
                _speedIn_CPS          = BitDiddle.ToInt32(data,   offset + 56);
                // The cast does not check the value; an unknown number reaches the default branch
                // in Stringify.
                _movement = (Movement)BitDiddle.ToInt32(data,     offset + 60);
                _valvePosition        = BitDiddle.ToBoolean(data, offset + 64);
            }
        }

        /// <summary>
        /// Emits the fields in Serialize order as tab-separated text, with the speed as a double,
        /// then the movement label, then the valve as Closed for true and Open for false.
        /// </summary>
        public static string Stringify()
        {
            UTILS.StringBuilder t = new UTILS.StringBuilder();

            t.AppendTabbedDouble(_currentPositionIn_MM);
            t.AppendTabbedDouble(_desiredPosition_MM);
            t.AppendTabbedDouble(_deltaPosition_MM);
            t.AppendTabbedDouble(_extendLimit);
            t.AppendTabbedDouble(_retractLimit);
            t.AppendTabbedDouble(_lowerPositionLimit);
            t.AppendTabbedDouble(_upperPositionLimit);
            t.AppendTabbedDouble(_speedIn_CPS);

            switch (_movement)
            {
                case Movement.ExtendToPosition:
                    t.AppendTabbedString("Extending to Position");
                    break;

                case Movement.Extend:
                    t.AppendTabbedString("Extending");
                    break;

                case Movement.None:
                    t.AppendTabbedString("None");
                    break;

                case Movement.Retract:
                    t.AppendTabbedString("Retracting");
                    break;

                case Movement.RetractToPosition:
                    t.AppendTabbedString("Retracting To Position");
                    break;

                default:
                    Assert.IsTrue(false, "Unexpected Movement Value");
                    break;
            }

            t.AppendTabbedString(_valvePosition ? "Closed" : "Open");

            return t.ToString();
        }

        readonly static private byte[] _elmoMotorOn = Encoding.UTF8.GetBytes("MO=1;");
        readonly static private byte[] _elmoMotorOff = Encoding.UTF8.GetBytes("MO=0;");

        readonly static private byte[] _elmoSetUnitsMode = Encoding.UTF8.GetBytes("UM=2;"); // Set units to cnts/sec for motion

        readonly static private byte[] _elmoJogVelocity = Encoding.UTF8.GetBytes("JV=");
        readonly static private byte[] _elmoJogVelocityZero = Encoding.UTF8.GetBytes("JV=0;");
        readonly static private byte[] _elmoBegin = Encoding.UTF8.GetBytes("BG;");

        /// <summary>
        /// Ends the velocity argument and starts motion in the same write.
        /// </summary>
        readonly static private byte[] _elmoSemicolonBegin = Encoding.UTF8.GetBytes(";BG;");
        readonly static private byte[] _elmoStop = Encoding.UTF8.GetBytes("ST;");
        /// <summary>
        /// Motor-on and the jog-velocity prefix together, so every Move also enables the motor.
        /// </summary>
        readonly static private byte[] _elmoMoveCommand = Encoding.UTF8.GetBytes("MO=1;JV=");

        private static object _aLock;

        static private SerialPort _uart;
        static private byte[] _cmdBuffer;
        static private OutputPort _valve;

        static private PositionSensor _aPositionSensor;

        static private double _currentPositionIn_MM;
        static private double _desiredPosition_MM;
        static private double _deltaPosition_MM;
        static private double _extendLimit;
        static private double _retractLimit;
        static private double _lowerPositionLimit;
        static private double _upperPositionLimit;

        static private int _speedIn_CPS;

        static private Movement _movement;

        static private bool _valvePosition;
        /// <summary>
        /// Set by MoveToPosition and cleared when CheckPosition stops a to-position move. While it
        /// is true, CheckLimits skips its assertion.
        /// </summary>
        static private bool _force;
    }
}
