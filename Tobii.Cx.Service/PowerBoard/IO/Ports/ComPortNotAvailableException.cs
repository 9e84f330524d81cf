/*
 * Thrown by ComPortManager.CreatePort for a missing or already registered port name. Its
 * constructors are internal.
 */
using System;

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    public class ComPortNotAvailableException : Exception
    {
        internal ComPortNotAvailableException()
            : base("Port name not available or already in use")
        {
        }

        internal ComPortNotAvailableException(string message)
            : base(message)
        {
        }
    }
}
