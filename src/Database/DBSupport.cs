using System.IO;

namespace BelneLia.Ethylene.Database
{
    /// <summary>
    /// Working files of the plant database.
    /// </summary>
    public static class DBSupport
    {
        /// <summary>
        /// Gets the path of a named file in the temporary folder.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <returns>The full path of the file.</returns>
        public static string TemporaryFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), name);
        }
    }
}
