/*
 * Writes the current state as four little-endian bytes at the given offset and reads it back from
 * the same offset, so Serialize and Deserialize must be given the same offset. It also renders the
 * state as one tab-ended text field.
 */
using System;

using UTILS;

namespace TEST
{
    // Only its slot in the log record: the state machine's current state.
    public static class FSM
    {
        public static void Serialize(ref byte[] data, int offset)
        {
            BitDiddle.InsertValueIntoArray(data, offset, _currentState);
        }

        public static void Deserialize(byte[] data, int offset)
        {
            _currentState = BitDiddle.ToInt32(data, offset);
        }

        public static string Stringify()
        {
            UTILS.StringBuilder t = new UTILS.StringBuilder();

            t.AppendTabbedString(_currentState.ToString());

            return t.ToString();
        }

        static private int _currentState;
    }
}
