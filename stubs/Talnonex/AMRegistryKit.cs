// Stand-in for the host's Talnonex.RegistryKit library.
using System.IO;

namespace Talnonex.RegistryKit
{
    public static class AMRegistryKit
    {
        /// <summary>The folder the host keeps its tools in (its own), ending with a path separator.</summary>
        public static string GetFolderExe(string exeName)
        {
            return Path.GetDirectoryName(typeof(AMRegistryKit).Assembly.Location) + Path.DirectorySeparatorChar;
        }
    }
}
