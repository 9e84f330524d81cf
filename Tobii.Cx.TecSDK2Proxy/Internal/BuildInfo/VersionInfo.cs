using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
internal static class VersionInfo
{
	/// <summary>
	/// The change list the version is based on.
	/// </summary>
	public const string ChangeList = "117290";
	
	/// <summary>
	/// The revision number for this build.
	/// </summary>
	public const string RevisionNumber	= "117290";
		
	/// <summary>
	/// Major version.
	/// </summary>
	public const string Major = "1";
	
	/// <summary>
	/// Minor version.
	/// </summary>
	public const string Minor = "6";
	
	/// <summary>
	/// Release version.
	/// </summary>
	public const string Release = "1";
	
	/// <summary>
	/// Build number.
	/// </summary>
	public const string Build = "21";
	
	/// <summary>
	/// Build Prefix.
	/// </summary>
	public const string Prefix = "";
	
	/// <summary>
	/// Build Postfix.
	/// </summary>
	public const string Postfix = "";
	
	/// <summary>
	/// Date of the build.
	/// </summary>
	public const string BuildDate = "2013-08-12";
	
	/// <summary>
	/// Time of the build.
	/// </summary>
	public const string BuildTime = "13:47";
	
	/// <summary>
	/// Build name.
	/// </summary>
	public const string BuildName = Major + "." + Minor + "." + Release + "." + Build;
	
	/// <summary>
	/// Platform (eg. x86).
	/// </summary>
	public const string Platform = "x86";
	
	/// <summary>
	/// Build configuration, e.g. debug or release.
	/// </summary>
	public const string Configuration = "Release";

	/// <summary>
	/// Build number used for local developer builds.
	/// </summary>
	public const string DeveloperBuildRevision = "65534";

	/// <summary>
	/// Major.Minor.Release
	/// </summary>
	public static string BuildNumber 
	{ 
		// Culture-invariant so the dotted string is the same on every locale, e.g. "1.6.1".
		get 
		{ 
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); 
		} 
	}
	
	/// <summary>
	/// The assembly version for this build.
	/// </summary>
	public static string AssemblyVersion
	{ 
		get 
		{ 
			// Three parts only; the build number is left out of the assembly version.
			return BuildNumber; 
		} 
	}
	
	/// <summary>
	/// Major.Minor.Release.Build
	/// </summary>
	public static string FullBuildNumber
	{
		get
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
		}
	}
	
	/// <summary>
	/// True if this is a local developer build.
	/// </summary>
	public static bool IsDeveloperBuild
	{
		get
		{
			// A plain string comparison, so only a Build of exactly "65534" counts as a developer
			// build; "21" here gives false.
			return (Build.Equals(DeveloperBuildRevision));
		}
	}
	
	/// <summary>
	/// Returns the version.
	/// </summary>
	public static string Version
	{
		get
		{
			// Same three-part value as BuildNumber, without Build.
			return BuildNumber;
		}
	}
}

}
