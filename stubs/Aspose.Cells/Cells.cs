// Stand-in for the Aspose.Cells library (paid licence, not available): cells, values, comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    public class Cells
    {
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        /// <summary>Merged areas as {firstRow, firstColumn, totalRows, totalColumns}.</summary>
        internal readonly List<int[]> Merges = new List<int[]>();
        /// <summary>Style of cells that have none of their own (set by ApplyStyle).</summary>
        internal Style DefaultStyle;
        private int[] max;

        internal Cells(Worksheet worksheet)
        {
            Worksheet = worksheet;
        }

        internal Worksheet Worksheet { get; }

        internal IEnumerable<Cell> All => cells.Values;

        private static long Key(int row, int column) => ((long)row << 20) | (uint)column;

        /// <summary>The cell at the position; it is created when first reached.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                if (row < 0 || column < 0)
                {
                    throw new ArgumentOutOfRangeException(row < 0 ? nameof(row) : nameof(column));
                }
                if (!cells.TryGetValue(Key(row, column), out var cell))
                {
                    cells[Key(row, column)] = cell = new Cell(this, row, column);
                    // A new cell holds no value, so of the cached bounds only MaxColumn can grow;
                    // reading blank cells in a loop then keeps the cache instead of rescanning.
                    if (max != null && column > max[2])
                    {
                        max[2] = column;
                    }
                }
                return cell;
            }
        }

        internal Cell Find(int row, int column) => cells.TryGetValue(Key(row, column), out var cell) ? cell : null;

        internal void Changed() => max = null;

        private int[] Max()
        {
            if (max == null)
            {
                var withData = cells.Values.Where(c => c.Value != null).ToList();
                max = new[]
                {
                    withData.Count == 0 ? -1 : withData.Max(c => c.Row),
                    withData.Count == 0 ? -1 : withData.Max(c => c.Column),
                    cells.Count == 0 ? -1 : cells.Values.Max(c => c.Column)
                };
            }
            return max;
        }

        /// <summary>Last row index holding a value, -1 when there is none.</summary>
        public int MaxDataRow => Max()[0];

        /// <summary>Last column index holding a value, -1 when there is none.</summary>
        public int MaxDataColumn => Max()[1];

        /// <summary>Last column index of any cell, with or without a value.</summary>
        public int MaxColumn => Max()[2];

        /// <summary>Height in points.</summary>
        public void SetRowHeight(int row, double height) => RowHeights[row] = height;

        /// <summary>Width in characters.</summary>
        public void SetColumnWidth(int column, double width) => ColumnWidths[column] = width;

        internal double GetColumnWidth(int column) => ColumnWidths.TryGetValue(column, out var w) ? w : 8.43;

        public int GetColumnWidthPixel(int column) => (int)(GetColumnWidth(column) * 7 + 5);

        public void SetColumnWidthPixel(int column, int pixels) => SetColumnWidth(column, Math.Max(0, (pixels - 5) / 7.0));

        /// <summary>Applies the style to the whole sheet: every cell and every cell made later.</summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            if (!flag.All && !flag.NumberFormat)
            {
                return;
            }
            var book = Worksheet.Workbook;
            Func<Style, Style> apply = old =>
            {
                if (flag.All)
                {
                    return book.Intern(style);
                }
                var s = (old ?? new Style()).Clone();
                s.Custom = style.Custom;
                return book.Intern(s);
            };
            DefaultStyle = apply(DefaultStyle);
            foreach (var cell in cells.Values.Where(c => c.OwnStyle != null))
            {
                cell.OwnStyle = apply(cell.OwnStyle);
            }
        }

        /// <summary>Removes the column; cells, widths, comments and merges right of it move left.</summary>
        public void DeleteColumn(int columnIndex)
        {
            var moved = cells.Values.Where(c => c.Column >= columnIndex).ToList();
            foreach (var cell in moved)
            {
                cells.Remove(Key(cell.Row, cell.Column));
            }
            foreach (var cell in moved.Where(c => c.Column > columnIndex))
            {
                cell.Column--;
                cells[Key(cell.Row, cell.Column)] = cell;
            }
            foreach (var column in ColumnWidths.Keys.Where(c => c >= columnIndex).OrderBy(c => c).ToList())
            {
                if (column > columnIndex)
                {
                    ColumnWidths[column - 1] = ColumnWidths[column];
                }
                ColumnWidths.Remove(column);
            }
            var comments = Worksheet.Comments.Items;
            comments.RemoveAll(c => c.Column == columnIndex);
            comments.Where(c => c.Column > columnIndex).ToList().ForEach(c => c.Column--);
            foreach (var m in Merges)
            {
                if (m[1] > columnIndex)
                {
                    m[1]--;
                }
                else if (m[1] + m[3] > columnIndex)
                {
                    m[3]--;
                }
            }
            Merges.RemoveAll(m => m[3] == 0);
            Changed();
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
            => Merges.Add(new[] { firstRow, firstColumn, totalRows, totalColumns });
    }

    public class Cell
    {
        internal const string DefaultDateFormat = "yyyy-mm-dd hh:mm:ss";
        private static readonly DataFormatter Formatter = new DataFormatter(CultureInfo.InvariantCulture);
        private readonly Cells owner;
        /// <summary>null, string, bool, DateTime or a number (kept in its own type).</summary>
        internal object Value;
        /// <summary>Display text read from a file; dropped when a value is put.</summary>
        internal string Text;
        internal Style OwnStyle;

        internal Cell(Cells owner, int row, int column)
        {
            this.owner = owner;
            Row = row;
            Column = column;
        }

        internal int Row { get; }

        internal int Column { get; set; }

        internal Style EffectiveStyle => OwnStyle ?? owner.DefaultStyle;

        public Worksheet Worksheet => owner.Worksheet;

        public void PutValue(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    Value = null;
                    break;
                case string _:
                case bool _:
                case DateTime _:
                    Value = value;
                    break;
                case DateTimeOffset dto:
                    Value = dto.DateTime;
                    break;
                default:
                    var code = Type.GetTypeCode(value.GetType());
                    Value = code >= TypeCode.SByte && code <= TypeCode.Decimal && !(value is Enum) ? value : value.ToString();
                    break;
            }
            Text = null;
            owner.Changed();
        }

        public void PutValue(string stringValue, bool isConverted) => PutValue(stringValue, isConverted, true);

        /// <summary>
        /// With isConverted, text that reads as a date in the cell's own format, a number, a date or a
        /// boolean is stored as that; with setStyle a converted date gets a date format if it has none.
        /// </summary>
        public void PutValue(string stringValue, bool isConverted, bool setStyle)
        {
            object value = stringValue;
            var custom = EffectiveStyle?.Custom;
            if (isConverted && !string.IsNullOrWhiteSpace(stringValue))
            {
                if (custom != null && DateTime.TryParseExact(stringValue, custom, CultureInfo.CurrentCulture, DateTimeStyles.None, out var exact))
                {
                    value = exact;
                }
                else if (decimal.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    value = number;
                }
                else if (DateTime.TryParse(stringValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                {
                    value = date;
                }
                else if (bool.TryParse(stringValue, out var flag))
                {
                    value = flag;
                }
            }
            PutValue(value);
            if (setStyle && value is DateTime && custom == null)
            {
                var style = GetStyle();
                style.Custom = DefaultDateFormat;
                SetStyle(style);
            }
        }

        /// <summary>Gives the cell a copy of the style; later changes to the style do not reach it.</summary>
        public void SetStyle(Style style) => OwnStyle = owner.Worksheet.Workbook.Intern(style);

        /// <summary>A copy of the cell's style; change it and pass it to SetStyle to apply it.</summary>
        public Style GetStyle() => (EffectiveStyle ?? new Style()).Clone();

        /// <summary>The value as shown: numbers and dates through the cell's number format.</summary>
        public string StringValue
        {
            get
            {
                if (Text != null)
                {
                    return Text;
                }
                var custom = EffectiveStyle?.Custom;
                switch (Value)
                {
                    case null:
                        return "";
                    case string s:
                        return s;
                    case bool b:
                        return b ? "TRUE" : "FALSE";
                    case DateTime d:
                        return d.Year < 1900 ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Format(d.ToOADate(), custom ?? DefaultDateFormat);
                    case decimal m when custom == null:
                        return m.ToString("0.############################", CultureInfo.InvariantCulture);
                    default:
                        var number = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                        return custom == null ? number.ToString(CultureInfo.InvariantCulture) : Format(number, custom);
                }
            }
        }

        private static string Format(double value, string format)
        {
            lock (Formatter)
            {
                return Formatter.FormatRawCellContents(value, -1, format);
            }
        }
    }

    public class Comment
    {
        internal int Row;
        internal int Column;

        public string Note { get; set; }
    }

    public class CommentCollection
    {
        internal readonly List<Comment> Items = new List<Comment>();

        /// <summary>Adds a comment to the cell (or finds the one it has) and returns its index.</summary>
        public int Add(int row, int column)
        {
            int index = Items.FindIndex(c => c.Row == row && c.Column == column);
            if (index < 0)
            {
                Items.Add(new Comment { Row = row, Column = column });
                index = Items.Count - 1;
            }
            return index;
        }

        public Comment this[int index] => Items[index];
    }
}
