using System.IO;
using System.Reflection;

namespace Tobii.Cx.HWConfigurationTool.Utils.TecSDK
{
    /// <summary>
    /// Finds assemblies installed in the global assembly cache.
    /// </summary>
    public static class AssemblyCache
    {
        /// <summary>
        /// The path of the highest version of the named assembly (a simple name, such as
        /// "Tobii.TecSDK.Client") in the global assembly cache. Throws FileNotFoundException when
        /// it is not there, FileLoadException or BadImageFormatException when it cannot be loaded.
        /// </summary>
        public static string QueryAssemblyInfo(string assemblyName)
        {
#pragma warning disable 618 // The one call that finds an assembly of the cache by its simple name.
            var assembly = Assembly.LoadWithPartialName(assemblyName);
#pragma warning restore 618
            if (assembly == null || !assembly.GlobalAssemblyCache)
            {
                throw new FileNotFoundException("The assembly is not in the global assembly cache.", assemblyName);
            }
            return assembly.Location;
        }
    }
}
