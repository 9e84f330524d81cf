/*
 * Emulates one mouse button click. SendMouseClickCommand holds a MouseClick and, when run, has it
 * call InputManager with its button. MouseClick also gives a localized label and a cached list of
 * three buttons: left, middle and right.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.Input;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input
{
    [Serializable]
    public class SendMouseClickCommand : Command
    {
        public SendMouseClickCommand()
        {
        }

        public SendMouseClickCommand(MouseClick mouseClick)
        {
            MouseClick = mouseClick;
        }

        public MouseClick MouseClick { get; set; }

        public override void ExecuteCommand()
        {
            // With no MouseClick set, which is the state after the parameterless constructor that
            // XmlSerializer uses, nothing is sent.
            if (MouseClick != null)
            {
                MouseClick.Send();
            }
        }

        public override string Description
        {
            get
            {
                var description = GetTranslation("CommandDescription_InputMouseClick");
                // Without a button, only the translated prefix is returned.
                if (MouseClick != null)
                {
                    description = description + " " + MouseClick.Translation;
                }
                return description;
            }
        }
    }

    [Serializable]
    public class MouseClick
    {
        private static List<MouseClick> _allMouseClicks;

        public MouseClick()
        {
        }

        public MouseClick(MouseButtons button)
        {
            MouseButton = button;
        }

        public MouseButtons MouseButton { get; set; }

        public string Translation
        {
            // The resource key is the prefix followed by the enum name, so MouseButtons.Right
            // looks up "MouseButton_Right".
            get { return Command.GetTranslation("MouseButton_" + MouseButton); }
        }

        public void Send()
        {
            InputManager.EmulateMouseClick(MouseButton);
        }

        public static List<MouseClick> AllMouseClicks
        {
            get
            {
                // The list is built once on the first read, and the same instance is returned
                // after that.
                if (_allMouseClicks == null)
                {
                    _allMouseClicks = new List<MouseClick>
                    {
                        new MouseClick(MouseButtons.Left),
                        new MouseClick(MouseButtons.Middle),
                        new MouseClick(MouseButtons.Right),
                    };
                }
                return _allMouseClicks;
            }
        }
    }
}
