/*
 * Declares an exception type with no members of its own; its constructors forward an optional
 * message and inner exception to the matching base Exception constructors.
 */
using System;

namespace DBWedgeLib.Exceptions
{
    public class End2EndException : Exception
    {
        public End2EndException()
        {
        }

        public End2EndException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught cause as InnerException, so its stack trace is preserved.
        /// </summary>
        public End2EndException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
