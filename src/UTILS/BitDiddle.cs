/*
 * Packs numbers and flags into a byte buffer and reads them back, so fixed-offset record slots can
 * be filled and parsed. Every multi-byte value goes through one shared loop for writing and one
 * for reading.
 */
using System;

namespace UTILS
{
    // Values in little-endian order: doubles and longs in 8 bytes, ints in 4, bools in 1.
    public static class BitDiddle
    {
        #region Insert

        public static void InsertValueIntoArray(byte[] data, int offset, double value)
        {
            Insert(data, offset, (ulong)BitConverter.DoubleToInt64Bits(value), 8);
        }

        public static void InsertValueIntoArray(byte[] data, int offset, int value)
        {
            // A negative int keeps its two's-complement bits: -1 becomes four bytes of 255.
            Insert(data, offset, (uint)value, 4);
        }

        public static void InsertValueIntoArray(byte[] data, int offset, ulong value)
        {
            Insert(data, offset, value, 8);
        }

        public static void InsertValueIntoArray(byte[] data, int offset, bool value)
        {
            data[offset] = (byte)(value ? 1 : 0);
        }

        #endregion

        #region Extract

        public static double ToDouble(byte[] data, int offset)
        {
            return BitConverter.Int64BitsToDouble((long)Extract(data, offset, 8));
        }

        public static int ToInt32(byte[] data, int offset)
        {
            // Casting the 4-byte result back to int restores the sign: four bytes of 255 give -1
            // again.
            return (int)Extract(data, offset, 4);
        }

        public static long ToInt64(byte[] data, int offset)
        {
            return (long)Extract(data, offset, 8);
        }

        public static bool ToBoolean(byte[] data, int offset)
        {
            return data[offset] != 0;
        }

        #endregion

        #region Helpers

        private static void Insert(byte[] data, int offset, ulong value, int width)
        {
            for (int i = 0; i < width; i++)
            {
                // Byte i takes bits 8i to 8i+7, so 0x0102 with width 4 is written as 02 01 00 00.
                // An index past the array's end throws after the earlier bytes are already
                // written.
                data[offset + i] = (byte)(value >> (8 * i));
            }
        }

        private static ulong Extract(byte[] data, int offset, int width)
        {
            ulong value = 0;

            for (int i = 0; i < width; i++)
            {
                value |= (ulong)data[offset + i] << (8 * i);
            }

            return value;
        }

        #endregion
    }
}
