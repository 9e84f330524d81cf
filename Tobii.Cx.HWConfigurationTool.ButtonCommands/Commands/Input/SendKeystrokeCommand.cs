/*
 * Emulates a single key press for a button. SendKeystrokeCommand holds one Keystroke and, when
 * run, asks it to send its key through InputManager. Keystroke wraps a Windows Forms Keys value
 * and gives its localized name, using the key's enum name as the resource key. It also exposes a
 * lazily built shared list of 91 keys. Both classes keep public parameterless constructors and
 * public read-write properties so that XmlSerializer can recreate them from saved XML.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.HWConfigurationTool.Utils.Input;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input
{
    [Serializable]
    public class SendKeystrokeCommand : Command
    {
        /// <summary>
        /// XmlSerializer needs this constructor: it builds the object this way and then sets
        /// Keystroke from the XML, so Keystroke stays null until that happens.
        /// </summary>
        public SendKeystrokeCommand()
        {
            
        }

        public SendKeystrokeCommand(Keystroke keystroke)
        {
            Keystroke = keystroke;
        }

        public Keystroke Keystroke { get; set; }

        public override void ExecuteCommand()
        {
            // A command with no key assigned does nothing here, but Command.Execute still logs it
            // and may play the sound.
            if (Keystroke != null)
            {
                Keystroke.Send();
            }
        }

        public override string Description
        {
            get
            {
                var description = GetTranslation("CommandDescription_InputKeystroke");
                // Without a key, the description is just the translated prefix, with no trailing
                // space.
                if (Keystroke != null)
                {
                    // The result is the prefix and the key's translated name, for example that of
                    // F5, joined by one space.
                    description = description + " " + Keystroke.Translation;
                }
                return description;
            }
        }
    }

    /// <summary>
    /// Pairs one Keys value with its localized label and with the call that emulates pressing it.
    /// </summary>
    [Serializable]
    public class Keystroke
    {
        /// <summary>
        /// Built on the first read of AllKeystrokes and then kept for the process lifetime; every
        /// caller gets this same list instance, so any change made through it is seen by all later
        /// readers.
        /// </summary>
        private static List<Keystroke> _allKeystrokes;

        public Keystroke()
        {
        }

        public Keystroke(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; set; }

        public string Translation
        {
            // The key's enum name is the resource key: Keys.D1 looks up "D1" and Keys.NumPad0
            // looks up "NumPad0". For Keys members that share a value, such as PageUp and Prior,
            // Enum.ToString may return either name.
            get { return Command.GetTranslation(Key.ToString()); }
        }

        public void Send()
        {
            InputManager.EmulateKeyStroke(Key);
        }

        public static List<Keystroke> AllKeystrokes
        {
            get
            {
                // The list is created once; later reads skip this block and return the cached
                // list.
                if (_allKeystrokes == null)
                {
                    // Holds 26 letters, 10 top-row digits, F1 to F24, numeric keypad 0 to 9 with
                    // its four operators, and 17 navigation and editing keys, 91 entries in all;
                    // Shift, Ctrl and Alt are not included.
                    _allKeystrokes = new List<Keystroke>
                    {
                        new Keystroke(Keys.A),
                        new Keystroke(Keys.B),
                        new Keystroke(Keys.C),
                        new Keystroke(Keys.D),
                        new Keystroke(Keys.E),
                        new Keystroke(Keys.F),
                        new Keystroke(Keys.G),
                        new Keystroke(Keys.H),
                        new Keystroke(Keys.I),
                        new Keystroke(Keys.J),
                        new Keystroke(Keys.K),
                        new Keystroke(Keys.L),
                        new Keystroke(Keys.M),
                        new Keystroke(Keys.N),
                        new Keystroke(Keys.O),
                        new Keystroke(Keys.P),
                        new Keystroke(Keys.Q),
                        new Keystroke(Keys.R),
                        new Keystroke(Keys.S),
                        new Keystroke(Keys.T),
                        new Keystroke(Keys.U),
                        new Keystroke(Keys.V),
                        new Keystroke(Keys.W),
                        new Keystroke(Keys.X),
                        new Keystroke(Keys.Y),
                        new Keystroke(Keys.Z),
                        
                        new Keystroke(Keys.D0),
                        new Keystroke(Keys.D1),
                        new Keystroke(Keys.D2),
                        new Keystroke(Keys.D3),
                        new Keystroke(Keys.D4),
                        new Keystroke(Keys.D5),
                        new Keystroke(Keys.D6),
                        new Keystroke(Keys.D7),
                        new Keystroke(Keys.D8),
                        new Keystroke(Keys.D9),

                        new Keystroke(Keys.F1),
                        new Keystroke(Keys.F2),
                        new Keystroke(Keys.F3),
                        new Keystroke(Keys.F4),
                        new Keystroke(Keys.F5),
                        new Keystroke(Keys.F6),
                        new Keystroke(Keys.F7),
                        new Keystroke(Keys.F8),
                        new Keystroke(Keys.F9),
                        new Keystroke(Keys.F10),
                        new Keystroke(Keys.F11),
                        new Keystroke(Keys.F12),
                        new Keystroke(Keys.F13),
                        new Keystroke(Keys.F14),
                        new Keystroke(Keys.F15),
                        new Keystroke(Keys.F16),
                        new Keystroke(Keys.F17),
                        new Keystroke(Keys.F18),
                        new Keystroke(Keys.F19),
                        new Keystroke(Keys.F20),
                        new Keystroke(Keys.F21),
                        new Keystroke(Keys.F22),
                        new Keystroke(Keys.F23),
                        new Keystroke(Keys.F24),

                        new Keystroke(Keys.NumPad0),
                        new Keystroke(Keys.NumPad1),
                        new Keystroke(Keys.NumPad2),
                        new Keystroke(Keys.NumPad3),
                        new Keystroke(Keys.NumPad4),
                        new Keystroke(Keys.NumPad5),
                        new Keystroke(Keys.NumPad6),
                        new Keystroke(Keys.NumPad7),
                        new Keystroke(Keys.NumPad8),
                        new Keystroke(Keys.NumPad9),
                        new Keystroke(Keys.Add),
                        new Keystroke(Keys.Subtract),
                        new Keystroke(Keys.Multiply), 
                        new Keystroke(Keys.Divide),

                        new Keystroke(Keys.Insert),
                        new Keystroke(Keys.Delete),
                        new Keystroke(Keys.Home),
                        new Keystroke(Keys.End),
                        new Keystroke(Keys.PageUp),
                        new Keystroke(Keys.PageDown),
                        new Keystroke(Keys.Left),
                        new Keystroke(Keys.Right),
                        new Keystroke(Keys.Up),
                        new Keystroke(Keys.Down),
                        new Keystroke(Keys.Enter),
                        new Keystroke(Keys.Space),
                        new Keystroke(Keys.Escape),
                        new Keystroke(Keys.Back),
                        new Keystroke(Keys.Tab),
                        new Keystroke(Keys.Pause),
                        new Keystroke(Keys.CapsLock)
                    };    
                }
                // Keystroke does not override Equals, so a Keystroke read back from XML is a
                // different object from every entry here, even when its Key matches.
                return _allKeystrokes;
            }
        }
    }
}
