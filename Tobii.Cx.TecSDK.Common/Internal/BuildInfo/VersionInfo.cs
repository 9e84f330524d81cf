/*
 * Holds fixed build constants and derives version strings from them: BuildNumber joins Major,
 * Minor and Release with dots, AssemblyVersion and Version return that same string, and
 * FullBuildNumber appends Build as a fourth part.
 */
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
				// InvariantCulture keeps the result locale-independent; here it yields "1.6.1".
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
			}
		}
		public static string AssemblyVersion
		{
			get
			{
				return BuildNumber;
			}
		}
		public static string FullBuildNumber
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
			}
		}
		public static bool IsDeveloperBuild
		{
			get
			{
				// Plain string comparison, so with Build "21" and DeveloperBuildRevision "65534"
				// this returns false.
				return Build.Equals(DeveloperBuildRevision);
			}
		}
		public static string Version
		{
			get
			{
				return BuildNumber;
			}
		}
	}
}
