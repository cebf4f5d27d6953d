// Stand-in for the Aspose.Cells library (paid licence, not available): workbook, sheets, saving.
// The workbook is kept in memory; NPOI reads .xls (HSSF) / .xlsx (XSSF) files into it and writes it
// back in the format asked at Save; CSV is written directly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Cells
{
    public enum SaveFormat { CSV, Excel97To2003, Xlsx }

    public enum TxtValueQuoteType { Normal, Always }

    public class TxtSaveOptions
    {
        public char Separator { get; set; } = ',';
        public Encoding Encoding { get; set; } = new UTF8Encoding(false);
        public TxtValueQuoteType QuoteType { get; set; }
    }

    public class Workbook : IDisposable
    {
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>();

        /// <summary>A new workbook holds one empty sheet, "Sheet1".</summary>
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
            Worksheets.Add();
        }

        /// <summary>Reads an .xls or .xlsx file (the format is taken from the content).</summary>
        public Workbook(string file)
        {
            Worksheets = new WorksheetCollection(this);
            FileName = file;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                NpoiBridge.Load(this, stream);
            }
        }

        public string FileName { get; set; }

        public WorksheetCollection Worksheets { get; }

        public Style CreateStyle() => new Style();

        /// <summary>Returns one shared, never-changed copy per distinct style.</summary>
        internal Style Intern(Style style)
        {
            if (style == null)
            {
                return null;
            }
            var key = style.Key();
            lock (styles)
            {
                if (!styles.TryGetValue(key, out var shared))
                {
                    styles[key] = shared = style.Clone();
                }
                return shared;
            }
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.CSV)
            {
                SaveText(stream, new TxtSaveOptions());
            }
            else
            {
                NpoiBridge.Save(this, stream, saveFormat == SaveFormat.Xlsx);
            }
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Save(stream, saveFormat);
            }
        }

        /// <summary>Writes the first sheet as delimited text.</summary>
        public void Save(string fileName, TxtSaveOptions options)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                SaveText(stream, options);
            }
        }

        private void SaveText(Stream stream, TxtSaveOptions options)
        {
            var writer = new StreamWriter(stream, options.Encoding ?? new UTF8Encoding(false), 65536, true);
            using (writer)
            {
                if (Worksheets.Count == 0)
                {
                    return;
                }
                var cells = Worksheets[0].Cells;
                int maxRow = cells.MaxDataRow, maxCol = cells.MaxDataColumn;
                string sep = options.Separator.ToString();
                for (int r = 0; r <= maxRow; r++)
                {
                    for (int c = 0; c <= maxCol; c++)
                    {
                        if (c > 0)
                        {
                            writer.Write(sep);
                        }
                        var text = cells.Find(r, c)?.StringValue ?? "";
                        bool quote = options.QuoteType == TxtValueQuoteType.Always
                            || text.IndexOfAny(new[] { options.Separator, '"', '\r', '\n' }) >= 0;
                        writer.Write(quote ? "\"" + text.Replace("\"", "\"\"") + "\"" : text);
                    }
                    writer.Write("\r\n");
                }
            }
        }

        public void Dispose()
        {
            Worksheets.Clear();
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();
        private readonly Workbook workbook;

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count => sheets.Count;

        public Worksheet this[int index] => sheets[index];

        /// <summary>Sheet names compare case-insensitively, as in Excel; null when there is none.</summary>
        public Worksheet this[string name] => sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds a sheet named "SheetN" and returns its index.</summary>
        public int Add()
        {
            int n = sheets.Count + 1;
            while (this["Sheet" + n] != null)
            {
                n++;
            }
            Add("Sheet" + n);
            return sheets.Count - 1;
        }

        public Worksheet Add(string sheetName)
        {
            if (this[sheetName] != null)
            {
                throw new ArgumentException("A worksheet named '" + sheetName + "' already exists.");
            }
            var sheet = new Worksheet(workbook, sheetName);
            sheets.Add(sheet);
            return sheet;
        }

        public void Clear() => sheets.Clear();

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet : IDisposable
    {
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Cells = new Cells(this);
            Comments = new CommentCollection();
        }

        public Workbook Workbook { get; }

        public string Name { get; set; }

        public Cells Cells { get; }

        public CommentCollection Comments { get; }

        /// <summary>Sets every used column to the width of its longest text.</summary>
        public void AutoFitColumns() => Fit(cell => true);

        /// <summary>Sets the column to the width of its longest text between the two rows.</summary>
        public void AutoFitColumn(int columnIndex, int firstRow, int lastRow)
            => Fit(cell => cell.Column == columnIndex && cell.Row >= firstRow && cell.Row <= lastRow);

        /// <summary>
        /// Widths are estimated from character counts here, with wide characters counting two and
        /// the sum scaled by font size / 10, then raised by one and capped at 255, whereas
        /// Aspose.Cells measures the rendered text in the cell's font; for example "Ab中" in a
        /// size-10 font counts 4 and its column gets width 5.
        /// </summary>
        private void Fit(Func<Cell, bool> which)
        {
            var widths = new Dictionary<int, double>();
            foreach (var cell in Cells.All.Where(which))
            {
                var font = cell.EffectiveStyle?.Font;
                var width = TextWidth(cell.StringValue, font == null ? 0 : font.Size);
                if (width > 0 && (!widths.TryGetValue(cell.Column, out var w) || w < width))
                {
                    widths[cell.Column] = width;
                }
            }
            foreach (var item in widths)
            {
                Cells.SetColumnWidth(item.Key, Math.Min(255, item.Value + 1));
            }
        }

        /// <summary>Estimated width in characters: wide (CJK) characters count two, scaled by font size.</summary>
        private static double TextWidth(string text, double fontSize)
        {
            double widest = 0;
            foreach (var line in text.Split('\n'))
            {
                widest = Math.Max(widest, line.Sum(ch => ch >= 0x2E80 ? 2.0 : 1.0));
            }
            return widest * (fontSize > 0 ? fontSize / 10 : 1);
        }

        /// <summary>Nothing to release: the sheet stays part of its workbook.</summary>
        public void Dispose()
        {
        }
    }
}
