// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System.IO;
using System.Reflection;

namespace ControlLibrary
{
    public static class AssemblyData
    {
        /// <summary>
        /// The work folder: localPath when given (a packaged install), else "Data" beside the exe;
        /// created when missing.
        /// </summary>
        public static string GetFilePath(Assembly assembly, string localPath)
        {
            var path = string.IsNullOrEmpty(localPath)
                ? Path.Combine(Path.GetDirectoryName(assembly.Location), "Data")
                : localPath;
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
