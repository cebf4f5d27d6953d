/*
 * Wraps an Aspose.Cells workbook that writes one export sheet. Init must run first, because it
 * creates the workbook and the single named sheet. The optional AddHeadStyle and AddCellStyle come
 * next, then SetHeadValue and SetDataValue for each cell, and Save writes the file. CSV output
 * turns on a text mode in which DateTime values are stored as preformatted strings. In that mode
 * Save writes comma-separated, always-quoted UTF-8. The component owns the workbook and releases
 * it in Dispose.
 */
using Aspose.Cells;
using Allevik.FrameWorkCore.ExceptionEx;
using System;
using System.Drawing;
using System.Text;

namespace Allevik.FrameWorkCore.FileEx.Export.Component
{
    public class AsposeCellsComponent:IDisposable
    {
        private Workbook workbook;
        private Style headStyle;
        private Style cellStyle;
        private Worksheet currWorksheet;
        private AsposeCellsOptions options { get; set; }
        private bool IsSetHeader { get; set; }
        private bool textFormat;
        private SaveFormat format;

        /// <summary>
        /// The getter creates default options on first read, with IsAutoFitColumns false, so Save
        /// never sees null. Assigning null resets to the defaults at the next read.
        /// </summary>
        public AsposeCellsOptions Options
        {
            get
            {
                if (options == null)
                {
                    options = new AsposeCellsOptions
                    {
                    };
                }
                return options;
            }
            set
            {
                options = value;
            }
        }

        public void SetOptions(AsposeCellsOptions options)
        {
            this.Options = options;
        }


        /// <summary>
        /// 写css的方式
        /// </summary>
        public void AddHeadStyle()
        {
            // Requires Init first, because workbook is null before it. Only the left border is
            // given a line and colour.
            headStyle = workbook.CreateStyle();
            headStyle.ForegroundColor = Color.LightGreen;
            headStyle.Pattern = BackgroundType.Solid;
            headStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            headStyle.Borders[BorderType.LeftBorder].Color = Color.Black;
        }

        /// <summary>
        /// 写css的方式
        /// </summary>
        public void AddCellStyle()
        {
            // Requires Init. All four borders are thin; the solid pattern is set with no colour.
            cellStyle = workbook.CreateStyle();
            cellStyle.Pattern = BackgroundType.Solid;
            cellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            cellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            cellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            cellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
        }

        public void Init(string sheetName, SaveFormat format)
        {
           
            workbook = new Workbook();
            workbook.Worksheets.Clear();//清除默认Sheet1  
            currWorksheet = workbook.Worksheets.Add(sheetName);//如果不手动添加sheet会默认创建Sheet1
            this.format = format;
            // Only CSV turns on text mode. Every other format is later saved natively with the
            // SaveFormat stored here.
            if (format == SaveFormat.CSV)
            {
                textFormat = true;
            }
           
        }

        public void SetHeadValue(int i, int j, ExportColumnInfo c)
        {
            // Only the first header call in the component's lifetime sets a row height, of 20. The
            // header row is whichever row is passed first.
            SetHeader(i);
            currWorksheet.Cells[i, j].PutValue(c.ColumnName);
            if (headStyle != null)
            {
                currWorksheet.Cells[i, j].SetStyle(headStyle);
            }
        }

        private void SetHeader(int i)
        {
            if (IsSetHeader)
            {
                return;
            }
            currWorksheet.Cells.SetRowHeight(i, 20);
            IsSetHeader = true;;
        }

        public string GetDataStringValue(int i,int j)
        {
            return currWorksheet.Cells[i, j].StringValue;
        }

        public void SetDataValue(int i, int j, ExportColumnInfo c,object data)
        {
            Cell currCell = currWorksheet.Cells[i, j];
            // Null data leaves the cell empty and unstyled, and no date format is applied.
            if (data == null)
            {
                return;
            }
            currCell.PutValue(data);
            if (cellStyle != null)
            {
                currCell.SetStyle(cellStyle);
            }
            // The custom format is applied to any non-null value, not only DateTime. It is set on
            // the cell's current style so that the cellStyle applied above is kept.
            if (c.DateFormat != null)
            {
                // The style is read back, changed and then applied to the cell again.
                Style style = currCell.GetStyle();
                if(style == null)
                {
                    style = currCell.Worksheet.Workbook.CreateStyle();
                    currCell.SetStyle(style);
                }
                style.Custom = c.DateFormat;
                currCell.SetStyle(style);
                // In CSV mode a DateTime is overwritten with its text formatted by DateFormat, so
                // the file holds that text. An invalid format makes ToString throw, and the error
                // is rethrown as a BusinessException naming the column and the format.
                if (textFormat && data != null && data is DateTime)
                {
                    try
                    {
                        currCell.PutValue(((DateTime)data).ToString(c.DateFormat));
                    }
                    catch (Exception ex)
                    {
                        throw new BusinessException(string.Format("{0}日期格式[{1}]转换有误", c.ColumnName, c.DateFormat));
                    }
                }
            }
           
        }

        public void Save(string filePath)
        {
            // Columns are auto-fitted only when the option is enabled; the default is false.
            if (Options.IsAutoFitColumns)
            {
                currWorksheet.AutoFitColumns();
            }
            if (textFormat)
            {
                TxtSaveOptions options = new TxtSaveOptions();
                options.Separator = ',';
                // UTF8Encoding(true) writes a byte order mark, and QuoteType Always wraps every
                // value in quotes.
                options.Encoding = new UTF8Encoding(true);
                options.QuoteType = TxtValueQuoteType.Always;
                workbook.Save(filePath, options);
            }
            else
            {
                // Non-CSV output uses the SaveFormat that was given to Init.
                workbook.Save(filePath, format);
            }
         
        }

       

        public void Dispose()
        {
            // Null-conditional, so disposing before Init does nothing.
            workbook?.Dispose();
        }
    }

    public class AsposeCellsOptions
    {
        public bool IsAutoFitColumns { get; set; }
    }
}
