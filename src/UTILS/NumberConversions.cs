using System;

namespace UTILS
{
    public static class NumberConversions
    {
        // Writes the value's decimal digits as ASCII at the offset, '-' first when negative,
        // and returns how many characters it wrote.
        public static int IntegerToByteArray(ref byte[] buffer, int offset, int value)
        {
            string digits = value.ToString();

            for (int i = 0; i < digits.Length; i++)
            {
                buffer[offset + i] = (byte)digits[i];
            }

            return digits.Length;
        }
    }
}
