// Stand-in for the Aspose.Cells library (paid licence, not available): cell styles.
// A Style is a plain value object; it becomes an NPOI cell style only when the workbook is saved.
using System.Drawing;

namespace Aspose.Cells
{
    public enum BackgroundType { None, Solid }

    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder }

    public enum CellBorderType { None, Thin }

    public class Font
    {
        public string Name { get; set; }
        /// <summary>Size in points; 0 means the workbook default.</summary>
        public double Size { get; set; }
        public Color Color { get; set; }
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
        public Color Color { get; set; }
    }

    public class BorderCollection
    {
        internal readonly Border[] Items = { new Border(), new Border(), new Border(), new Border() };

        public Border this[BorderType borderType] => Items[(int)borderType];
    }

    public class Style
    {
        public Color ForegroundColor { get; set; }
        public BackgroundType Pattern { get; set; }
        public BorderCollection Borders { get; private set; } = new BorderCollection();
        public Font Font { get; private set; } = new Font();
        /// <summary>Custom number format, e.g. "@" or "yyyy-MM-dd"; null means General.</summary>
        public string Custom { get; set; }

        internal Style Clone()
        {
            var s = new Style { ForegroundColor = ForegroundColor, Pattern = Pattern, Custom = Custom };
            s.Font.Name = Font.Name;
            s.Font.Size = Font.Size;
            s.Font.Color = Font.Color;
            for (int i = 0; i < 4; i++)
            {
                s.Borders.Items[i].LineStyle = Borders.Items[i].LineStyle;
                s.Borders.Items[i].Color = Borders.Items[i].Color;
            }
            return s;
        }

        /// <summary>Identifies equal styles, so cells share one snapshot and one NPOI style.</summary>
        internal string Key()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(ForegroundColor.ToArgb()).Append('|').Append(Pattern).Append('|').Append(Custom).Append('|')
              .Append(Font.Name).Append('|').Append(Font.Size).Append('|').Append(Font.Color.ToArgb());
            foreach (var b in Borders.Items)
            {
                sb.Append('|').Append(b.LineStyle).Append(',').Append(b.Color.ToArgb());
            }
            return sb.ToString();
        }
    }

    /// <summary>Which parts of a style Cells.ApplyStyle applies.</summary>
    public class StyleFlag
    {
        public bool All { get; set; }
        public bool NumberFormat { get; set; }
    }

    public class CellsFactory
    {
        public Style CreateStyle() => new Style();
    }
}
