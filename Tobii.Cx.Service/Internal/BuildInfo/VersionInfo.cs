/*
 * Holds the build's version constants and composes version strings from them with the invariant
 * culture, so the result does not vary with the machine's locale.
 */
namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Globalization;
    using System.Reflection;

    static class VersionInfo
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

        /// <summary>
        /// With the constants shown, BuildNumber is "1.6.1", and AssemblyVersion and Version return
        /// this same string.
        /// </summary>
        public static string BuildNumber { get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); } }
        public static string AssemblyVersion { get { return BuildNumber; } }
        public static string FullBuildNumber { get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); } }
        /// <summary>
        /// Compares the strings by value; with Build "21" and DeveloperBuildRevision "65534" this
        /// is false.
        /// </summary>
        public static bool IsDeveloperBuild { get { return Build.Equals(DeveloperBuildRevision); } }

        public static String Version { get { return BuildNumber; } }
    }

}
