/*
 * A plain UI element that carries a text string and a colour, with no behaviour of its own.
 */
using System.Windows;
using System.Windows.Media;

namespace VelneZo
{
    public class ColorCellExt : UIElement
    {
        public string Text;
        public Color Color;
    }
}
