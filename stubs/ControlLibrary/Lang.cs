// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System.Globalization;
using System.Threading;

namespace ControlLibrary
{
    public static class Lang
    {
        /// <summary>
        /// Sets the UI culture of this thread and of threads started later; "" means the
        /// system's installed UI culture.
        /// </summary>
        public static CultureInfo SetCultureInfo(string name)
        {
            var culture = string.IsNullOrEmpty(name) ? CultureInfo.InstalledUICulture : new CultureInfo(name);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            return culture;
        }
    }
}
