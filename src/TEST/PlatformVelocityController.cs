/*
 * Packs the desired velocity and then the measured velocity as two 8-byte doubles, 16 bytes in all
 * from the offset. It reads them back in the same order and renders each as a tab-ended field with
 * two decimals.
 */
using System;

using UTILS;

namespace TEST
{
    // Only its slot in the log record: the controller's desired and measured velocity.
    public static class PlatformVelocityController
    {
        public static void Serialize(ref byte[] data, int offset)
        {
            BitDiddle.InsertValueIntoArray(data, offset    , _desiredVelocity);
            // The second value starts 8 bytes on because each double takes 8 bytes in BitDiddle:
            // with offset 20 it fills bytes 28 to 35.
            BitDiddle.InsertValueIntoArray(data, offset + 8, _measuredVelocity);
        }

        public static void Deserialize(byte[] data, int offset)
        {
            _desiredVelocity  = BitDiddle.ToDouble(data, offset    );
            _measuredVelocity = BitDiddle.ToDouble(data, offset + 8);
        }

        public static string Stringify()
        {
            UTILS.StringBuilder t = new UTILS.StringBuilder();

            t.AppendTabbedDouble(_desiredVelocity);
            t.AppendTabbedDouble(_measuredVelocity);

            return t.ToString();
        }

        static private double _desiredVelocity;
        static private double _measuredVelocity;
    }
}
