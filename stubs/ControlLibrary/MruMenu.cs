// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
    /// <summary>
    /// The WPF side of MruManage, as extensions so that MruManage itself names no WPF type.
    /// </summary>
    public static class MruMenu
    {
        /// <summary>Remembers the menu (refilled by MruManage.Update(string)) and fills it.</summary>
        public static void SetMenu(this MruManage mru, ItemCollection items)
        {
            mru.Menu = items;
            mru.Update(items);
        }

        /// <summary>Fills the items with one MenuItem per recent file.</summary>
        public static void Update(this MruManage mru, ItemCollection items)
        {
            items.Clear();
            foreach (var entry in mru.List)
            {
                var file = entry.file;
                var item = new MenuItem { Header = mru.Header(file) };
                if (mru.Icons.TryGetValue(System.IO.Path.GetExtension(file), out var uri))
                {
                    item.Icon = new Image { Source = new BitmapImage(new Uri(uri)), Width = 16, Height = 16 };
                }
                item.Click += (s, e) =>
                {
                    foreach (RoutedEventHandler handler in mru.Clicks)
                    {
                        handler(file, e);
                    }
                };
                items.Add(item);
            }
        }

        internal static void Refill(MruManage mru)
        {
            mru.Update((ItemCollection)mru.Menu);
        }
    }
}
