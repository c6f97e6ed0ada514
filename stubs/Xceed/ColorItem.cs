// Stand-in for Xceed.Wpf.Toolkit.ColorItem (Extended WPF Toolkit): a named colour of a colour picker's palette.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }
    }
}
