// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ControlLibrary
{
    /// <summary>
    /// The recent files, newest first. Tests reach it under Mono, where there is no WPF, through
    /// Settings.Default: so no field has a WPF type (the menu is kept as object, the click
    /// handlers as Delegate), and the ItemCollection members are extensions in MruMenu.
    /// </summary>
    public class MruManage
    {
        /// <summary>One recent file.</summary>
        public class MruItem
        {
            public string file;
        }

        private int _max = 10;
        internal readonly bool FullPath;
        internal readonly Dictionary<string, string> Icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Delegate> Clicks = new List<Delegate>();
        internal object Menu;

        /// <summary>fullPath: menu items show the whole path, else the file name.</summary>
        public MruManage(bool fullPath)
        {
            FullPath = fullPath;
        }

        public List<MruItem> List { get; } = new List<MruItem>();

        public int Count => List.Count;

        /// <summary>Raised by a menu item's click, with the file path as sender.</summary>
        public event RoutedEventHandler ClickEvent
        {
            add { Clicks.Add(value); }
            remove { Clicks.Remove(value); }
        }

        /// <summary>Keeps at most max files. The folder is not needed: the caller saves the list.</summary>
        public void Initialize(string folder, int max)
        {
            _max = max;
        }

        /// <summary>The icon (a pack URI) of the files with this extension.</summary>
        public void AddIcon(string ext, string packUri)
        {
            Icons[ext] = packUri;
        }

        /// <summary>Appends a file, as the saved list is read back in its order.</summary>
        public void Add(string file)
        {
            if (List.Count < _max && !List.Exists(m => string.Equals(m.file, file, StringComparison.OrdinalIgnoreCase)))
            {
                List.Add(new MruItem { file = file });
            }
        }

        /// <summary>Puts the file at the top and refills the menu given to SetMenu.</summary>
        public void Update(string file)
        {
            List.RemoveAll(m => string.Equals(m.file, file, StringComparison.OrdinalIgnoreCase));
            List.Insert(0, new MruItem { file = file });
            if (_max < List.Count)
            {
                List.RemoveRange(_max, List.Count - _max);
            }
            if (Menu != null)
            {
                MruMenu.Refill(this);
            }
        }

        internal string Header(string file)
        {
            return FullPath ? file : Path.GetFileName(file);
        }
    }
}
