/*
 * Holds build identifiers as string constants and builds dotted version strings from them.
 * BuildNumber joins Major, Minor and Release, and AssemblyVersion, Version and FullBuildNumber are
 * all derived from it.
 */
using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    /// <summary>
    /// Build info.
    /// </summary>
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
            // The invariant culture keeps the output the same under any current culture; with
            // these constants the result is "1.6.1".
            get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // Compares the two string constants exactly; with Build "21" and
            // DeveloperBuildRevision "65534", this returns false.
            get { return Build.Equals( DeveloperBuildRevision ); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }
}
