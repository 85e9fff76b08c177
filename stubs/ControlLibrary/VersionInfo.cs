// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>What the About dialog shows; the caller fills the texts and the icon.</summary>
    public class VersionInfo
    {
        public VersionInfo(Assembly assembly)
        {
            Version = assembly.GetName().Version;
            Title = assembly.GetName().Name;
        }

        public Version Version { get; }
        public string VersionStr => Version.ToString();
        public string Title { get; set; }
        public string VectorUrl { get; set; }
        public string Copyright { get; set; }
        public ImageSource IconImage { get; set; }
    }
}
