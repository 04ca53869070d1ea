/*
 * Argument checks that throw an exception built by Failed, which first logs it as a warning with
 * the current stack trace; each check returns quietly when its condition holds.
 */
using System;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Properties;

namespace ScrumTable.Common
{
    /// <summary>
    /// Checks the arguments of a call and throws (after logging it) where one does not hold.
    /// </summary>
    public static class PreCondition
    {
        public static void AssertNotNull(object toCheck, string name)
        {
            if (toCheck == null)
            {
                throw Failed(new ArgumentNullException(name));
            }
        }

        public static void AssertNotNullOrEmpty(string toCheck, string name)
        {
            if (string.IsNullOrEmpty(toCheck))
            {
                throw Failed(new ArgumentNullOrEmptyException(name));
            }
        }

        public static void AssertTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw Failed(new ArgumentException(message));
            }
        }

        /// <summary>
        /// Asserts lower &lt; value &lt; upper.
        /// </summary>
        public static void AssertInRange(int lower, int upper, int value, string name)
        {
            // Both bounds are exclusive: with lower 0 and upper 10, values 1 to 9 pass while 0 and
            // 10 throw.
            if (value <= lower)
            {
                throw Failed(new ArgumentOutOfRangeException(name, value, string.Format(Resources.ExcArgOutOfRangeLower, name, lower)));
            }
            if (value >= upper)
            {
                throw Failed(new ArgumentOutOfRangeException(name, value, string.Format(Resources.ExcArgOutOfRangeUpper, name, upper)));
            }
        }

        private static Exception Failed(Exception toThrow)
        {
            // Environment.StackTrace is read because the exception has not been thrown yet and has
            // no stack trace of its own.
            Logger<Logger>.Warn(string.Format(Resources.LogPreConditionAssertionFailed, toThrow.Message, toThrow.GetType(), Environment.StackTrace, toThrow.Message));
            // Returned, not thrown, so callers write throw Failed(...) and the throw stands in the
            // checking method.
            return toThrow;
        }
    }
}
