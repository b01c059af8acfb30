/*
 * Passes a non-null reference through unchanged, and throws ArgumentNullException naming the
 * parameter value when it is null.
 */
using System;

namespace Google.Hpe.Utils
{
    public static class Require
    {
        public static T NotNull<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value;
        }
    }
}
