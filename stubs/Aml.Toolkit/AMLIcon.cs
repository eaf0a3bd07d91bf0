// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its icons of CAEX element kinds.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Aml.Toolkit
{
    /// <summary>
    /// The icon of a kind of CAEX element (named by its tag): a rounded square in the kind's colour
    /// with the kind's initials, drawn as a vector image.
    /// </summary>
    public class AMLIcon
    {
        private static readonly Dictionary<string, (string Initials, Color Colour)> Kinds = new()
        {
            ["InstanceHierarchy"] = ("IH", Colors.SteelBlue),
            ["SystemUnitClassLib"] = ("SU", Colors.DarkOrange),
            ["RoleClassLib"] = ("RC", Colors.SeaGreen),
            ["InterfaceClassLib"] = ("IC", Colors.Goldenrod),
            ["AttributeTypeLib"] = ("AT", Colors.SlateBlue),
            ["ExternalReference"] = ("EX", Colors.DimGray),
        };

        private ImageSource _rawImageSource;

        public AMLIcon(string caexTagName)
        {
            CAEXTagName = caexTagName;
        }

        public string CAEXTagName { get; }

        /// <summary>
        /// The image as drawn, not adapted to a theme.
        /// </summary>
        public ImageSource RawImageSource => _rawImageSource ??= Draw();

        private ImageSource Draw()
        {
            var (initials, colour) = Kinds.TryGetValue(CAEXTagName ?? string.Empty, out var kind)
                ? kind
                : (new string((CAEXTagName ?? "?").Where(char.IsUpper).Take(2).ToArray()), Colors.Gray);
            var text = new FormattedText(initials, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 8, Brushes.White, 1.0);
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(colour), null, new RectangleGeometry(new Rect(0, 0, 16, 16), 3, 3)));
            drawing.Children.Add(new GeometryDrawing(Brushes.White, null, text.BuildGeometry(new Point((16 - text.Width) / 2, (16 - text.Height) / 2))));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
