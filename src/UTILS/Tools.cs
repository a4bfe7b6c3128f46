/*
 * Small array and string helpers written out by hand. Fill covers a range by index, Copy defers to
 * Array.Copy, and Replace rebuilds the string around each match.
 */
using System;

namespace UTILS
{
    public static class Tools
    {
        #region Array Methods

        public static void Fill(ref byte[] buffer, int offset, int count, byte value)
        {
            // Fills indexes offset to offset+count-1; a count of zero or less writes nothing.
            for (int i = offset; i < offset + count; i++)
            {
                buffer[i] = value;
            }
        }

        public static void Copy(byte[] source, int sourceOffset, ref byte[] destination, int destinationOffset, int count)
        {
            Array.Copy(source, sourceOffset, destination, destinationOffset, count);
        }

        #endregion

        #region String Methods

        // The board's string has no Replace.
        public static string Replace(string text, string oldValue, string newValue)
        {
            int index = text.IndexOf(oldValue);

            while (index >= 0)
            {
                text = text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
                // The search resumes just past the inserted text, so a replacement containing
                // oldValue is not replaced again: replacing "a" with "aa" in "aa" gives "aaaa".
                index = text.IndexOf(oldValue, index + newValue.Length);
            }

            return text;
        }

        #endregion
    }
}
