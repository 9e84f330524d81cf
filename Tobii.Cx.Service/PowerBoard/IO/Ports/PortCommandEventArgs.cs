/*
 * Event data that carries one port command to event handlers.
 */
namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;

    internal class PortCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly, so the command is fixed once the constructor sets it.
        /// </summary>
        private readonly PortCommand _command;

        public PortCommandEventArgs(PortCommand cmd)
        {
            _command = cmd;
        }

        public PortCommand Command
        {
            get { return _command; }
        }
    }
}
