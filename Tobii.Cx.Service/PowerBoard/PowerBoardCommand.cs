/*
 * Binds a command string from PowerBoardHelper to a port and writes it when executed. Setting
 * commands also hold preset arguments that go ahead of the caller's values; action commands hold
 * none. Each execute method writes only when the port is open and silently does nothing otherwise.
 */
using System;
using Tobii.Cx.Common;
using Tobii.Cx.Service.PowerBoard.IO.Ports;

namespace Tobii.Cx.Service.PowerBoard
{
    internal class PowerBoardCommand : IPowerBoardCommand
    {
        private readonly IPowerBoardPort _port;
        private readonly string _command;
        private readonly int[] _arguments;

        internal PowerBoardCommand(PowerBoardSetting setting, IPowerBoardPort port)
        {
            _command = PowerBoardHelper.GetCommandForSetting(setting);
            // Left null for action commands, which the second constructor builds; Execute then
            // sends the caller's arguments alone.
            _arguments = PowerBoardHelper.GetArgumentsForSetting(setting);
            _port = port;
        }

        internal PowerBoardCommand(PowerBoardAction action, IPowerBoardPort port)
        {
            _command = PowerBoardHelper.GetCommandForAction(action);
            _port = port;
        }

        public void Execute(params int[] args)
        {
            if (_port.IsOpen)
            {
                // With no preset arguments the caller's array is passed on as it is.
                int[] allArgs = args;
                if (_arguments != null && _arguments.Length > 0)
                {
                    // Presets come first: presets {3} with args {1} give {3, 1}; with no args,
                    // only the presets are sent.
                    allArgs = new int[_arguments.Length + args.Length];
                    Array.Copy(_arguments, 0, allArgs, 0, _arguments.Length);
                    Array.Copy(args, 0, allArgs, _arguments.Length, args.Length);
                }
                _port.Write(_command, allArgs);
            }
        }

        public void ExecuteFirmwareUpgrade(int lineNumber, string content)
        {
            if (_port.IsOpen)
            {
                _port.WriteFirmwareUpgrade(_command, lineNumber, content);
            }
        }

        public void ExecuteSetSerialCommand(string serial)
        {
            if (_port.IsOpen)
            {
                _port.WriteSerialNumber(_command, serial);
            }
        }
    }
}
