using System.Reflection;
using System.Runtime.CompilerServices;
using Tobii.Internal.BuildInfo;

[assembly: AssemblyVersion(VersionInfo.BuildName)]

// The tests drive the service in-process (ServiceLogic.Stop) and check its internal rules.
[assembly: InternalsVisibleTo("TobiiCxService.Tests")]
[assembly: InternalsVisibleTo("Tobii.Cx.Client.Tests")]
[assembly: InternalsVisibleTo("ButtonCommands.Tests")]
[assembly: InternalsVisibleTo("HWConfigurationTool.Tests")]
