/*
 * Types a stored string into the active application through SendKeys.SendWait, which waits until
 * the keystrokes are processed.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input
{
    [Serializable]
    public class SendText : Command
    {
        public SendText()
        {
            
        }

        public SendText(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override void ExecuteCommand()
        {
            SendKeys.SendWait(EscapeText(Text));
        }

        private static string EscapeText(string text)
        {
            // SendKeys treats + ^ % ~ ( ) { } [ ] as special, so each one is wrapped in braces to
            // be typed literally: "a+(b)" becomes "a{+}{(}b{)}". Text must not be null, because
            // Regex.Replace throws on null input.
            return Regex.Replace(text, "(?<char>[\\(\\)\\{\\}\\[\\]\\+\\^\\%\\~])", "{${char}}");
        }

        public override string Description
        {
            get { return GetTranslation("CommandDescription_InputText") + " " + Text; }
        }
    }
}
