using System;
using System.Globalization;
using System.Reflection;

namespace Tobii.Internal.BuildInfo
{
    /// <summary>
    /// Returns build-time information.
    /// </summary>
    internal static class VersionInfo
    {
        /// <summary>
        /// Build-time constants; as const values they are compiled into any assembly that reads
        /// them, so changes need those assemblies rebuilt too.
        /// </summary>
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

        /// <summary>
        /// Gets the build base made of the major, minor and release numbers.
        /// </summary>
        /// <value>The build base.</value>
        public static string BuildNumber
        {
            // Invariant culture keeps the dots regardless of locale, e.g. "1.6.1".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            // Deliberately excludes the build part, so the assembly version stays the same across
            // builds of one release.
            get { return BuildNumber; }
        }

        /// <summary>
        /// Gets the build base followed by the build number.
        /// </summary>
        /// <value>The full build number.</value>
        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        /// <summary>
        /// Returns true if this is a developer build.
        /// </summary>
        /// <value><c>true</c> if this is a developer build; otherwise, <c>false</c>.</value>
        public static bool IsDeveloperBuild
        {
            // Plain string comparison; true only when Build equals DeveloperBuildRevision, here
            // "21" against "65534", so false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        /// <summary>
        /// Gets a version string suitable for presenting to the user.
        /// </summary>
        /// <value>The version string.</value>
        public static string Version
        {
            // The user-facing version omits the build part, e.g. "1.6.1".
            get { return BuildNumber; }
        }
    }
}
