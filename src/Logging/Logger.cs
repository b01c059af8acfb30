/*
 * Writes warnings to standard error, tagged with the full name of the type that created the
 * logger.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Google.Play.Games.Logging
{
    public sealed class Logger
    {
        private readonly Type _type;

        private Logger(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Gives the logger of the type whose static initializer calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger ForEnclosingType()
        {
            // Frame 1 is the caller; NoInlining keeps this method's own frame on the stack, so
            // frame 1 stays the caller.
            return new Logger(new StackFrame(1, false).GetMethod().DeclaringType);
        }

        public void Warn(string message)
        {
            Console.Error.WriteLine($"WARN {_type.FullName}: {message}");
        }
    }
}
