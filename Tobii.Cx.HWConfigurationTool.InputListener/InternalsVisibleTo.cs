using System.Runtime.CompilerServices;

// The tests check the listeners' rule that maps the joystick buttons to the bound commands.
[assembly: InternalsVisibleTo("InputListener.Tests")]
