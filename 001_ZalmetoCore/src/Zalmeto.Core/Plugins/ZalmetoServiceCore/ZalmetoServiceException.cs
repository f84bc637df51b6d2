/*
 * An exception type for service errors, offering the standard empty, message-only and
 * message-plus-inner constructors.
 */
using System;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoServiceException : Exception
    {
        public ZalmetoServiceException()
        {
        }

        public ZalmetoServiceException(string message)
            : base(message)
        {
        }

        public ZalmetoServiceException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
