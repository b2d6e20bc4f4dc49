using System.IO;
using System.Reflection;

namespace BelneLia.Common.Library
{
    /// <summary>
    /// File locations of an assembly.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// Gets the file path of an assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The full path of the assembly's file.</returns>
        public static string Location(Assembly assembly)
        {
            return assembly.Location;
        }

        /// <summary>
        /// Gets the path of a file that lies beside an assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="name">The file name.</param>
        /// <returns>The full path of the file.</returns>
        public static string RelativeFile(Assembly assembly, string name)
        {
            return Path.Combine(Path.GetDirectoryName(Location(assembly)), name);
        }
    }
}
