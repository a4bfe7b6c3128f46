/*
 * Throws a plain Exception when a condition is false, with the given message or a default one.
 */
using System;

namespace UTILS
{
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            IsTrue(condition, "Assertion failed");
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
                throw new Exception(message);
        }
    }
}
