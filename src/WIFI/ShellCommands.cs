/*
 * Hooks one handler onto the shell's command event and maps the first word, in any case, to a
 * bellows or log action, taking numbers from the words that follow. The handler marks the command
 * as handled up front and clears that flag for an unknown word or an unknown MOTOR argument, so
 * the caller can report it. A missing word or a word that is not a number throws out of the
 * handler.
 */
using System;

using TEST;

namespace WIFI
{
    // The operator's commands on the telnet shell.
    public static class ShellCommands
    {
        #region Binding

        public static void Bind(ShellCore Shell)
        {
            // Each call adds another handler, so binding the same shell twice would run every
            // command twice.
            Shell.OnCommandReceived += new ShellCore.CommandReceived(Shell_OnCommandReceived);
        }

        #endregion

        #region Commands

        private static void Shell_OnCommandReceived(ShellCore Shell, string[] Arguments, ref bool SuccessFull)
        {
            SuccessFull = true;

            switch (Arguments[0].ToUpper())
            {
                case "STATUS":
                    // No separator follows Direction; the tests show it as a padded 20-character
                    // word, giving "Extend To  Position Bellows position is 50.00 speed 1000".
                    Shell.TelnetServer.Print(Bellows.Direction + "Bellows position is " + Bellows.CurrentPosition.ToString("F2") + " speed " + Bellows.Speed.ToString(), false, false);
                    break;

                case "MOVE":
                    // MOVE needs four numbers, as in "MOVE 60 1 1 1000", and always passes false
                    // as the last argument; fewer words throw IndexOutOfRangeException.
                    Bellows.MoveToPosition(double.Parse(Arguments[1]), double.Parse(Arguments[2]), double.Parse(Arguments[3]), double.Parse(Arguments[4]), false);
                    break;

                case "SPEED":
                    Bellows.UpdateMotorSpeed(double.Parse(Arguments[1]));
                    break;

                case "STOP":
                    Bellows.Stop();
                    break;

                case "MOTOR":
                    // Only ON and OFF, in any case, are accepted; any other word leaves the
                    // command unhandled.
                    if (Arguments[1].ToUpper() == "ON")
                        Bellows.MotorOn();
                    else if (Arguments[1].ToUpper() == "OFF")
                        Bellows.MotorOff();
                    else
                        SuccessFull = false;
                    break;

                case "ASCENT":
                    Bellows.MaximumPositiveBuoyancy(double.Parse(Arguments[1]));
                    break;

                case "LOG":
                    SendLog();
                    break;

                default:
                    SuccessFull = false;
                    break;
            }
        }

        // Ends the recording and sends the log over Bluetooth, a line a record.
        private static void SendLog()
        {
            // Writing is closed before the same log is opened for reading, and the last Close ends
            // the reading; nothing here reopens the log for writing.
            Log.Close();
            Log.OpenForReading();

            while (!Log.EndOfFile())
            {
                Bluetooth.Send(Log.Read());
            }

            Log.Close();
        }

        #endregion
    }
}
