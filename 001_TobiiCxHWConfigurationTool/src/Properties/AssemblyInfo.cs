using System.Runtime.CompilerServices;

// The tests check the page models' rules (internal models and OnViewClosing) without WPF.
[assembly: InternalsVisibleTo("HWConfigurationTool.Tests")]
