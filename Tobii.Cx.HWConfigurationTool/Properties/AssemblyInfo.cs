using System.Reflection;
using System.Runtime.CompilerServices;
using Tobii.Internal.BuildInfo;

[assembly: AssemblyVersion(VersionInfo.BuildName)]

// The tests check the page models' rules (internal models and OnViewClosing) without WPF.
[assembly: InternalsVisibleTo("HWConfigurationTool.Tests")]
