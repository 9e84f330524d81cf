using System.Linq;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Volume;
using Xunit;

namespace Tobii.Cx.HWConfigurationTool.InputListener.Tests
{
    public class InputListenerTests
    {
        [Fact]
        public void JoystickButtonsRunTheBoundCommandsInOrderOncePerPress()
        {
            var a = new IncreaseBacklightCommand();
            var c = new ToggleMuteCommand();
            Command[] commands = new ButtonSettings { AButtonCommand = a, CButtonCommand = c }.AllCommands;

            // Buttons 1 and 3 go down: A and C run; button 2 has no command; button 4 has no button.
            Assert.Equal(new Command[] { a, c }, InputListener.GetPressedCommands(commands, 0, 0xF).ToArray());
            // Held down, or released, they run nothing more.
            Assert.Empty(InputListener.GetPressedCommands(commands, 0x5, 0x5));
            Assert.Empty(InputListener.GetPressedCommands(commands, 0x5, 0x0));
            // Button 3 alone pressed again while 1 stays down: only C.
            Assert.Equal(new Command[] { c }, InputListener.GetPressedCommands(commands, 0x1, 0x5).ToArray());
        }
    }
}
