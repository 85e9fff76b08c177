// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Windows.Media;

namespace ControlLibrary
{
    public static class ColorCheck
    {
        /// <summary>Black text on light colours, white on dark ones (Rec. 601 luma).</summary>
        public static Color chooseTextColor(Color back)
        {
            var luma = 0.299 * back.R + 0.587 * back.G + 0.114 * back.B;
            return 128 <= luma ? Colors.Black : Colors.White;
        }

        /// <summary>Parses "#RRGGBB" (or "#AARRGGBB") or a colour name; false leaves color as it was.</summary>
        public static bool Convert(string text, ref Color color)
        {
            try
            {
                if (ColorConverter.ConvertFromString(text) is Color c)
                {
                    color = c;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    /// <summary>A named colour of the settings dialog's list.</summary>
    public class ColorData
    {
        public ColorData(Color code, string name)
        {
            Code = code;
            Name = name;
        }

        public Color Code { get; }
        public string Name { get; }

        // The colour list shows the name.
        public override string ToString() => Name;
    }
}
