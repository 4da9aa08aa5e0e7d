/*
 * Declares an exception type with the three usual constructors and no members beyond those it gets
 * from Exception.
 */
using System;

namespace DBWedgeLib.Exceptions
{
    public class End2EndException : Exception
    {
        public End2EndException()
        {
        }

        public End2EndException(string message) : base(message)
        {
        }

        public End2EndException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }
}
