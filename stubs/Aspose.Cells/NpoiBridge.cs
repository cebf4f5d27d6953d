// Stand-in for the Aspose.Cells library (paid licence, not available): reading and writing
// .xls (NPOI HSSF) and .xlsx (NPOI XSSF) files for the in-memory workbook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    internal static class NpoiBridge
    {
        /// <summary>Reads every sheet's values and shown texts.</summary>
        internal static void Load(Workbook workbook, Stream stream)
        {
            var formatter = new DataFormatter(CultureInfo.InvariantCulture);
            using (var book = WorkbookFactory.Create(stream))
            {
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    var sheet = book.GetSheetAt(i);
                    var target = workbook.Worksheets.Add(sheet.SheetName);
                    // Only cell values and their shown texts are read; the file's styles, column
                    // widths, row heights, merged areas and comments are dropped, unlike
                    // Aspose.Cells, which loads them.
                    foreach (IRow row in sheet)
                    {
                        foreach (var c in row.Cells)
                        {
                            // A formula cell keeps only its cached result, so the formula itself
                            // is lost, where Aspose.Cells keeps the formula.
                            var type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                            object value;
                            string text;
                            if (type == CellType.String)
                            {
                                value = text = c.StringCellValue;
                            }
                            else if (type == CellType.Numeric)
                            {
                                double number = c.NumericCellValue;
                                value = DateUtil.IsCellDateFormatted(c) ? (object)DateUtil.GetJavaDate(number) : number;
                                text = formatter.FormatRawCellContents(number, c.CellStyle.DataFormat, c.CellStyle.GetDataFormatString());
                            }
                            else if (type == CellType.Boolean)
                            {
                                value = c.BooleanCellValue;
                                text = c.BooleanCellValue ? "TRUE" : "FALSE";
                            }
                            else
                            {
                                // Blank and error cells are skipped, so no Cell is made for them
                                // and error values are not loaded as Aspose.Cells would.
                                continue;
                            }
                            var cell = target.Cells[c.RowIndex, c.ColumnIndex];
                            cell.PutValue(value);
                            cell.Text = text;
                        }
                    }
                }
            }
        }

        internal static void Save(Workbook workbook, Stream stream, bool xlsx)
        {
            var writer = new Writer(xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook());
            var book = writer.Book;
            var helper = book.GetCreationHelper();
            foreach (var ws in workbook.Worksheets)
            {
                var sheet = book.CreateSheet(ws.Name);
                var cells = ws.Cells;
                if (cells.DefaultStyle != null)
                {
                    var columnStyle = writer.GetStyle(cells.DefaultStyle, false);
                    // The sheet-wide style reaches only the first 256 columns here, while
                    // Aspose.Cells applies it to the whole sheet.
                    for (int c = 0; c < 256; c++)
                    {
                        sheet.SetDefaultColumnStyle(c, columnStyle);
                    }
                }
                foreach (var width in cells.ColumnWidths)
                {
                    sheet.SetColumnWidth(width.Key, (int)Math.Min(255 * 256, width.Value * 256));
                }
                foreach (var cell in cells.All)
                {
                    var c = Row(sheet, cell.Row).CreateCell(cell.Column);
                    var value = cell.Value;
                    if (value is DateTime d && d.Year < 1900)
                    {
                        value = cell.StringValue;
                    }
                    switch (value)
                    {
                        case null:
                            break;
                        case string s:
                            c.SetCellValue(s);
                            break;
                        case bool b:
                            c.SetCellValue(b);
                            break;
                        case DateTime date:
                            c.SetCellValue(date);
                            break;
                        default:
                            c.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                            break;
                    }
                    if (cell.EffectiveStyle != null || value is DateTime)
                    {
                        c.CellStyle = writer.GetStyle(cell.EffectiveStyle ?? new Style(), value is DateTime);
                    }
                }
                foreach (var height in cells.RowHeights)
                {
                    Row(sheet, height.Key).HeightInPoints = (float)height.Value;
                }
                foreach (var m in cells.Merges.Where(m => m[2] * m[3] > 1))
                {
                    sheet.AddMergedRegion(new CellRangeAddress(m[0], m[0] + m[2] - 1, m[1], m[1] + m[3] - 1));
                }
                if (ws.Comments.Items.Count > 0)
                {
                    var drawing = sheet.CreateDrawingPatriarch();
                    foreach (var note in ws.Comments.Items)
                    {
                        var anchor = helper.CreateClientAnchor();
                        anchor.Col1 = note.Column + 1;
                        anchor.Row1 = note.Row;
                        anchor.Col2 = note.Column + 4;
                        anchor.Row2 = note.Row + 4;
                        var comment = drawing.CreateCellComment(anchor);
                        comment.String = helper.CreateRichTextString(note.Note ?? "");
                        var row = Row(sheet, note.Row);
                        (row.GetCell(note.Column) ?? row.CreateCell(note.Column)).CellComment = comment;
                    }
                }
            }
            book.Write(stream, true);
            book.Close();
        }

        private static IRow Row(ISheet sheet, int index) => sheet.GetRow(index) ?? sheet.CreateRow(index);

        private class Writer
        {
            internal readonly IWorkbook Book;
            private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            /// <summary>Next .xls palette slot to take for a colour the palette lacks (0x3F down to 0x08).</summary>
            private short nextSlot = 0x3F;
            private readonly HashSet<short> usedSlots = new HashSet<short>();

            internal Writer(IWorkbook book)
            {
                Book = book;
            }

            /// <summary>One NPOI style per distinct style; a date without a number format gets a default one.</summary>
            internal ICellStyle GetStyle(Style style, bool isDate)
            {
                string format = style.Custom ?? (isDate ? Cell.DefaultDateFormat : null);
                string key = style.Key() + "|" + format;
                if (styles.TryGetValue(key, out var result))
                {
                    return result;
                }
                result = Book.CreateCellStyle();
                var xs = result as XSSFCellStyle;
                if (format != null)
                {
                    result.DataFormat = Book.CreateDataFormat().GetFormat(format);
                }
                // Only solid fills are written; other fill patterns are dropped, unlike
                // Aspose.Cells.
                if (style.Pattern == BackgroundType.Solid && !style.ForegroundColor.IsEmpty)
                {
                    Paint(style.ForegroundColor, i => result.FillForegroundColor = i, x => xs.SetFillForegroundColor(x));
                    result.FillPattern = FillPattern.SolidForeground;
                }
                var top = style.Borders[BorderType.TopBorder];
                result.BorderTop = Line(top);
                Paint(top.Color, i => result.TopBorderColor = i, x => xs.SetTopBorderColor(x));
                var bottom = style.Borders[BorderType.BottomBorder];
                result.BorderBottom = Line(bottom);
                Paint(bottom.Color, i => result.BottomBorderColor = i, x => xs.SetBottomBorderColor(x));
                var left = style.Borders[BorderType.LeftBorder];
                result.BorderLeft = Line(left);
                Paint(left.Color, i => result.LeftBorderColor = i, x => xs.SetLeftBorderColor(x));
                var right = style.Borders[BorderType.RightBorder];
                result.BorderRight = Line(right);
                Paint(right.Color, i => result.RightBorderColor = i, x => xs.SetRightBorderColor(x));
                var font = style.Font;
                if (font.Name != null || font.Size > 0 || !font.Color.IsEmpty)
                {
                    var f = Book.CreateFont();
                    if (font.Name != null)
                    {
                        f.FontName = font.Name;
                    }
                    if (font.Size > 0)
                    {
                        f.FontHeightInPoints = font.Size;
                    }
                    if (!font.Color.IsEmpty)
                    {
                        Paint(font.Color, i => f.Color = i, x => ((XSSFFont)f).SetColor(x));
                    }
                    result.SetFont(f);
                }
                return styles[key] = result;
            }

            /// <summary>
            /// Every border line style other than thin is written as no border, unlike
            /// Aspose.Cells, which writes each line style it supports.
            /// </summary>
            private static BorderStyle Line(Border border) => border.LineStyle == CellBorderType.Thin ? BorderStyle.Thin : BorderStyle.None;

            /// <summary>
            /// .xlsx takes the exact RGB colour; .xls takes a palette index, the colour being put in a
            /// free palette slot when the palette lacks it. An empty colour is black.
            /// </summary>
            private void Paint(Color color, Action<short> indexed, Action<XSSFColor> rgb)
            {
                if (color.IsEmpty)
                {
                    indexed(HSSFColor.Black.Index);
                }
                else if (Book is XSSFWorkbook)
                {
                    rgb(new XSSFColor(new[] { color.R, color.G, color.B }));
                }
                else
                {
                    var palette = ((HSSFWorkbook)Book).GetCustomPalette();
                    var found = palette.FindColor(color.R, color.G, color.B);
                    while (found == null && usedSlots.Contains(nextSlot))
                    {
                        nextSlot--;
                    }
                    if (found == null && nextSlot >= 0x08)
                    {
                        palette.SetColorAtIndex(nextSlot, color.R, color.G, color.B);
                        found = palette.GetColor(nextSlot);
                    }
                    found = found ?? palette.FindSimilarColor(color.R, color.G, color.B);
                    usedSlots.Add(found.Indexed);
                    indexed(found.Indexed);
                }
            }
        }
    }
}
