using System;
using System.Globalization;
using System.Reflection;
namespace Tobii.Internal.BuildInfo
{
	internal static class VersionInfo
	{
		public const string Major = "1";
		public const string Minor = "6";
		public const string Release = "1";
		public const string Build = "21";
		public const string Prefix = "";
		public const string Postfix = "";
		public const string BuildDate = "2013-08-12";
		public const string BuildTime = "13:47";
		public const string RevisionNumber = "117290";
		public const string ChangeList = "117290";
		public const string Platform = "x86";
		public const string Configuration = "Release";
		public const string DeveloperBuildRevision = "65534";
		public const string BuildName = "1.6.1.21";
		public static string BuildNumber
		{
			get
			{
				// Literals repeat Major, Minor and Release, giving "1.6.1"; editing those
				// constants leaves this unchanged.
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", new object[]
				{
					"1",
					"6",
					"1"
				});
			}
		}
		public static string AssemblyVersion
		{
			get
			{
				return VersionInfo.BuildNumber;
			}
		}
		public static string FullBuildNumber
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", new object[]
				{
					VersionInfo.BuildNumber,
					"21"
				});
			}
		}
		public static bool IsDeveloperBuild
		{
			get
			{
				// Compares literal copies of Build and DeveloperBuildRevision, so this is always
				// false until those literals are edited.
				return "21".Equals("65534");
			}
		}
		public static string Version
		{
			get
			{
				return VersionInfo.BuildNumber;
			}
		}
	}
}
