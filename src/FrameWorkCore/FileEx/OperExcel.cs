/*
 * Builds spreadsheet workbooks with Aspose.Cells from DataSets, DataTables, typed DTO lists,
 * Hashtable rows and import settings, and reads workbooks back into string-typed DataTables.
 * Export paths write a styled header in row 0 and data from row 1. For each cell they pick a
 * number, a date with a custom display format, or text, and they split or reject data at
 * per-format row limits. Import-template builders add a type hint in row 1 and a header comment,
 * reserving columns for excluded fields and deleting them right to left at the end. Error-file
 * builders add an error column, save locally, upload, and schedule local deletion.
 */
using Aspose.Cells;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using AllevikCls = Allevik.FrameWorkCore.WebUI.C;
using UdfCls = Allevik.FrameWorkCore.WebUI.UDF;
using Allevik.FrameWorkCore.WebUI.UDF;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.JsonEx;
using System.ComponentModel.DataAnnotations;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using System.Text.RegularExpressions;
using System.Text;
using Allevik.Framework.Core.StandardLib.WebUI;
using static Allevik.Framework.AllevikContexts;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.Localization;
using Allevik.Framework.Threading;
using Allevik.Framework.Core.StandardLib.Log;
using Allevik.FrameWorkCore.Utility;
using static Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// Excel导出类
    /// </summary>
    public class OperExcel
    {
        /// <summary>
        /// Writes every table of ds to its own sheet and saves the workbook to stream in the
        /// Excel97To2003 format. Header names go in row 0 and each value's ToString() text from row
        /// 1 down. A null ds returns at once and nothing is written to the stream.
        /// </summary>
        public static void ExportDataSetForHttpDownload(DataSet ds, string fileName, Stream stream)
        {
            if (ds == null)
            {
                return;
            }
            // All tables are checked before any workbook is built, so a single table over 65535
            // rows throws and nothing reaches the stream. 65535 data rows plus the header row fill
            // the 65536 rows that an .xls sheet holds.
            foreach (DataTable one in ds.Tables)
            {
                //检测行数不能超过65535
                if (one.Rows.Count > 65535)
                {
                    throw new Exception(AllevikCls.R("DataTable记录数大于") + 65535);
                }
            }

            using (Workbook wb = new Workbook())
            {
                //增加table数量个sheet
                for (int a = 0; a < ds.Tables.Count - 1; a++)
                {
                    // A new Workbook already holds one sheet, so this adds Tables.Count - 1 more
                    // and sheet k then matches table k; three tables add two sheets. An empty
                    // DataSet gives -1 here, the loop never runs, and the saved file has a single
                    // empty sheet.
                    wb.Worksheets.Add();
                }
                //写数据
                for (int k = 0; k < ds.Tables.Count; k++)
                {
                    using (Worksheet sheet = wb.Worksheets[k])
                    {
                        //设置sheet名称
                        sheet.Name = SubSheetName(ds.Tables[k].TableName);

                        // Rownumber walks down the sheet and Cellnumber across it; both start at
                        // the top-left cell (0, 0), where the header row begins.
                        int Rownumber = 0, Cellnumber = 0;
                        int columnNum = ds.Tables[k].Columns.Count;
                        int rowNum = ds.Tables[k].Rows.Count;
                        //生成列头
                        for (int i = 0; i < columnNum; i++)
                        {
                            // Column names go into row 0, one per column, in the table's column
                            // order.
                            sheet.Cells[Rownumber, Cellnumber].PutValue(ds.Tables[k].Columns[i].ColumnName);
                            Cellnumber++;
                        }
                        //设置行头样式
                        Style style = new CellsFactory().CreateStyle();
                        style.Font.Name = "Arial";
                        style.Font.Size = 10;
                        StyleFlag flag = new StyleFlag();
                        sheet.Cells.ApplyStyle(style, flag);
                        Rownumber++;
                        //生成行
                        for (int i = 0; i < rowNum; i++)
                        {
                            Cellnumber = 0;
                            for (int j = 0; j < columnNum; j++)
                            {
                                // Every value is written through ToString(), so numbers and dates
                                // land as text, DBNull becomes an empty string, and no type-based
                                // formatting is applied by this method.
                                sheet.Cells[Rownumber, Cellnumber].PutValue(ds.Tables[k].Rows[i][j].ToString());
                                Cellnumber++;
                            }
                            Rownumber++;
                        }
                        // Widths are fitted only after all rows are in, so they cover the data as
                        // well as the header.
                        sheet.AutoFitColumns();
                    }
                }

                // Only the .xls format is produced by this method, which is why the 65535 limit
                // above does not depend on a format argument.
                wb.Save(stream, SaveFormat.Excel97To2003);
            }
        }

        /// <summary>
        /// Writes one DataTable to the stream as .xls and, instead of rejecting large tables,
        /// spreads the rows over as many sheets as needed, each with its own copy of the header and
        /// up to 65535 data rows. A null dt returns at once and writes nothing.
        /// </summary>
        public static void ExportDataTableForHttpDownload(DataTable dt, string fileName, Stream stream)
        {
            if (dt == null)
            {
                return;
            }

            //检测行数不能超过65535
            using (Workbook wb = new Workbook())
            {
                //增加table数量个sheet

                for (int a = 0; a < Math.Ceiling((double)dt.Rows.Count / 65535) - 1; a++)
                {
                    // One sheet exists already, so Ceiling(rows / 65535) - 1 are added. 70000 rows
                    // gives Ceiling(1.07) = 2 and one added sheet; any count from 0 to 65535 adds
                    // none.
                    wb.Worksheets.Add();
                }
                
                //写数据
                for (int k = 0; k < wb.Worksheets.Count; k++)
                {
                    using (Worksheet sheet = wb.Worksheets[k])
                    {
                        //设置sheet名称
                        sheet.Name = SubSheetName(dt.TableName + "-" + k);

                        int Rownumber = 0, Cellnumber = 0;
                        int columnNum = dt.Columns.Count;
                        // Rows on sheet k are a full 65535 when the table reaches the end of this
                        // page, else the remainder. For 70000 rows sheet 0 gets 65535 (65535 <=
                        // 70000) and sheet 1 gets 70000 % 65535 = 4465. For exactly 131070 rows
                        // both get 65535, since 2 * 65535 <= 131070. An empty table gives 0, so
                        // only the header is written.
                        int rowNum = (k + 1) * 65535 <= dt.Rows.Count ? 65535 : (dt.Rows.Count % 65535);
                        //生成列头
                        for (int i = 0; i < columnNum; i++)
                        {
                            sheet.Cells[Rownumber, Cellnumber].PutValue(dt.Columns[i].ColumnName);
                            Cellnumber++;
                        }
                        //设置行头样式
                        Style style = new CellsFactory().CreateStyle();
                        style.Font.Name = "Arial";
                        style.Font.Size = 10;
                        StyleFlag flag = new StyleFlag();
                        sheet.Cells.ApplyStyle(style, flag);
                        Rownumber++;
                        //生成行
                        for (int i = 0; i < rowNum; i++)
                        {
                            Cellnumber = 0;
                            for (int j = 0; j < columnNum; j++)
                            {
                                // The source row is offset by k * 65535, so row 1 of sheet 1 (i =
                                // 0) holds table row 65535, the first row the previous sheet did
                                // not take.
                                sheet.Cells[Rownumber, Cellnumber].PutValue(dt.Rows[k * 65535 + i][j].ToString());
                                Cellnumber++;
                            }
                            Rownumber++;
                        }
                        
                        sheet.AutoFitColumns();
                    }
                }

                wb.Save(stream, SaveFormat.Excel97To2003);
            }
        }
        /// <summary>
        /// 数据导出 DataSet数据写到Excel 2003里
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="filePath"></param>
        public static void WriteExcelFromDataSet(DataSet ds, string filePath)
        {
            // Uses the Excel97To2003 format, so each table is limited to 65535 rows by the
            // overload below.
            WriteExcelFromDataSet(ds, filePath, SaveFormat.Excel97To2003);
        }
        /// <summary>
        /// 数据导出 DataSet数据写到Excel 2003里
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="filePath"></param>
        ///  <param name="format">可以设置为 excel97到2003也可以设置为2007到2016</param>
        public static void WriteExcelFromDataSet(DataSet ds, string filePath, SaveFormat format)
        {
            // Writes each table of ds to its own sheet of a file at filePath in the given format,
            // with a styled header row, bordered data cells and fixed row heights. A null ds
            // returns without creating any file.
            if (ds == null)
            {
                return;
            }
            foreach (DataTable one in ds.Tables)
            {
                // The limit depends on the format: 65535 rows for Excel97To2003, which leaves room
                // for the header in a 65536-row sheet, and 100001 rows for every other format. All
                // tables are checked before the workbook is created, so one oversized table aborts
                // the whole call.
                if (format == SaveFormat.Excel97To2003)
                {
                    //检测行数不能超过65535
                    if (one.Rows.Count > 65535)
                    {
                        throw new Exception(AllevikCls.R("DataTable记录数大于") + 65535);
                    }
                }
                else
                {
                    if (one.Rows.Count > (100000 + 1))
                    { 
                        //检测行数不能超过100001
                        throw new Exception(AllevikCls.R("DataTable记录数大于") + (100000 + 1));
                    }
                }
            }

            // Header cells get a solid light-green fill with a thin black top border; this one
            // style object is applied to every header cell of every sheet.
            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;

            using (Workbook wb = new Workbook())
            {
                //增加table数量个sheet
                for (int a = 0; a < ds.Tables.Count - 1; a++)
                {
                    // As in the other DataSet writer, the default sheet plus Tables.Count - 1
                    // added ones gives exactly one sheet per table.
                    wb.Worksheets.Add();
                }
                //写数据
                for (int k = 0; k < ds.Tables.Count; k++)
                {
                    Worksheet sheet = wb.Worksheets[k];
                    //设置sheet名称
                    sheet.Name = SubSheetName(ds.Tables[k].TableName);

                    int Rownumber = 0, Cellnumber = 0;
                    int columnNum = ds.Tables[k].Columns.Count;
                    int rowNum = ds.Tables[k].Rows.Count;
                    //设置第一行行高
                    sheet.Cells?.SetRowHeight(0, 25);
                    //生成列头
                    for (int i = 0; i < columnNum; i++)
                    {
                        // Header cells are addressed by the loop index i directly; Cellnumber is
                        // still counted here but the data loop resets it to 0 before each row.
                        Cell currentCell = sheet.Cells[Rownumber, i];

                        currentCell.PutValue(ds.Tables[k].Columns[i].ColumnName);
                        currentCell.SetStyle(headerstyle);
                        Cellnumber++;
                    }

                    //设置内容样式
                    Style normalCellStyle = GetNoramlCellStyle();
                    // Data starts in row 1 below the header: table row i lands in sheet row i + 1,
                    // which is also the row whose height is set to 20 inside the loop. The header
                    // row was given height 25 above.
                    Rownumber++;
                    //生成行
                    for (int i = 0; i < rowNum; i++)
                    {
                        Cellnumber = 0;
                        //设置一行行高
                        sheet.Cells.SetRowHeight(i + 1, 20);
                        for (int j = 0; j < columnNum; j++)
                        {
                            Cell currentCell = sheet.Cells[Rownumber, Cellnumber];
                            // Values are written as their ToString() text with the bordered style
                            // from GetNoramlCellStyle, so no number or date typing happens in this
                            // method either.
                            currentCell.PutValue(ds.Tables[k].Rows[i][j].ToString());
                            currentCell.SetStyle(normalCellStyle);
                            Cellnumber++;
                        }
                        Rownumber++;
                    }
                    sheet.AutoFitColumns();
                }
                // The format argument alone decides the file type written at filePath; the path's
                // extension is not compared with it.
                wb.Save(filePath, format);
            }
        }

        /// <summary>
        /// 读取Excel
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>DataSet数据，每个sheet为 DataTable，表的数据为string类型</returns>
        public static DataSet ReadExcelToDataSet(string filePath)
        {
            // Reads every sheet of the file at filePath into a DataTable named after that sheet,
            // collected in a DataSet named after wb.FileName. Row 0 of each sheet supplies the
            // column names, and every later row becomes a row of strings.
            using (Workbook wb = new Workbook(filePath))
            {


                DataSet ds = new DataSet(wb.FileName);
                //每个sheet一个DataTable
                int count = wb.Worksheets.Count;
                for (int t = 0; t < count; t++)
                {
                    Cells cells = wb.Worksheets[t].Cells;
                    DataTable dt = new DataTable(wb.Worksheets[t].Name);
                    // MaxDataColumn is the zero-based index of the last column holding data, so +
                    // 1 is the column count: data in columns A to C gives 2, and three columns are
                    // made. An empty sheet reports -1, so its table gets no columns and no rows.
                    for (int k = 0; k < cells.MaxDataColumn + 1; k++)
                    {
                        // Header text becomes the column name as it is; two equal header texts
                        // make DataColumnCollection.Add throw a DuplicateNameException.
                        dt.Columns.Add(new DataColumn(cells[0, k].StringValue, typeof(string)));
                    }
                    // Rows start at 1 to skip the header and run through MaxDataRow inclusive, so
                    // blank rows inside that range still become rows of empty strings.
                    for (int i = 1; i < cells.MaxDataRow + 1; i++)
                    {
                        DataRow dataRow = dt.NewRow();
                        for (int j = 0; j < cells.MaxDataColumn + 1; j++)
                        {
                            // Each cell's StringValue is trimmed, so leading and trailing spaces
                            // are lost and numbers and dates arrive as their text rather than as
                            // typed values.
                            dataRow[j] = cells[i, j].StringValue.Trim();
                        }
                        dt.Rows.Add(dataRow);
                    }

                    ds.Tables.Add(dt);
                }
                return ds;
            }

        }

        /// <summary>
        /// 数据导出 DataTable数据写到Excel
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filePath"></param>
        public static void WriteExcelFromDataTable(DataTable dt, string filePath, out string fileName,

            SaveFormat format = SaveFormat.Excel97To2003)
        {


            // Hands the DataTable to BuildWorkbookByData with a null list, which selects its
            // DataTable path; fileName comes back as the active export template's FILE_NAME or an
            // empty string, and the workbook is then saved to filePath in format.
            Workbook workbook = BuildWorkbookByData<object>(null, out fileName, dt);

            workbook.Save(filePath, format);
        }

        /// <summary>
        /// 读取Excel
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>所有sheet的数据合并为一个DataTable，表的数据为string类型</returns>
        public static DataTable ReadExcelToDataTable(string filePath)
        {
            // Reads every sheet of the file into one DataTable named after wb.FileName, appending
            // the rows of all sheets in sheet order. All sheets must report the same column count,
            // and only the first sheet's row 0 names the columns.
            using (Workbook wb = new Workbook(filePath))
            {
                //获取列数，如果列数不同，提示抛出异常
                int dataColumnCount = 0;
                // The first pass only validates: sheet 0 fixes dataColumnCount, and any later
                // sheet whose MaxDataColumn + 1 differs throws before a single row is read.
                for (int t = 0; t < wb.Worksheets.Count; t++)
                {
                    Cells cells = wb.Worksheets[t].Cells;
                    if (t == 0)
                    {
                        dataColumnCount = cells.MaxDataColumn + 1;
                        continue;
                    }
                    else
                    {
                        if (dataColumnCount != cells.MaxDataColumn + 1)
                        {
                            throw new Exception(AllevikCls.R("文件数据格式有误，列不一致"));
                        }
                    }
                }
                //读取数据，需要控制列头
                DataTable dt = new DataTable(wb.FileName);
                for (int t = 0; t < wb.Worksheets.Count; t++)
                {
                    Cells cells = wb.Worksheets[t].Cells;
                    // Column names come from sheet 0 alone; later sheets are expected to hold the
                    // same columns in the same order, and their header texts are not compared.
                    if (t == 0)
                    {
                        for (int k = 0; k < dataColumnCount; k++)
                        {
                            dt.Columns.Add(new DataColumn(cells[0, k].StringValue, typeof(string)));
                        }
                    }

                    // Row 0 of every sheet is skipped as a header, including the repeated headers
                    // on the sheets after the first.
                    for (int i = 1; i < cells.MaxDataRow + 1; i++)
                    {
                        DataRow dataRow = dt.NewRow();
                        for (int j = 0; j < dataColumnCount; j++)
                        {
                            dataRow[j] = cells[i, j].StringValue.Trim();
                        }
                        dt.Rows.Add(dataRow);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Writes an empty import template for type to the response stream as .xls: one sheet for
        /// the DTO plus one per detail collection element type, each with a header, a type hint row
        /// and header comments.
        /// </summary>
        public static void WriteImportExcelByType(Type type, Stream response)
        {
            using (Workbook workbook = new Workbook())
            {
                // The default sheet is removed because the builder adds its sheets by name and
                // looks each one up by that name afterwards.
                workbook.Worksheets.Clear();
                BuildWorkBookByPropertyInfos(type, workbook);
                workbook.Save(response, SaveFormat.Excel97To2003);
            }
        }

        /// <summary>
        /// 按模板生成文件
        /// </summary>
        /// <param name="type"></param>
        /// <param name="typeName"></param>
        /// <param name="response"></param>
        /// <param name="templateSet"></param>
        public static void WriteImportExcelByTemplate(Type type, string typeName, Stream response, TemplateSet templateSet)
        {
            // Same flow as WriteImportExcelByType, but the columns come from the TemplateSet
            // detail rows rather than from the DTO's attributes.
            using (Workbook workbook = new Workbook())
            {
                workbook.Worksheets.Clear();
                BuildWorkBookByTemplateSet(type, typeName, workbook, templateSet);
                workbook.Save(response, SaveFormat.Excel97To2003);
            }
        }


        /// <summary>
        /// 按照导入模板生成下载文件
        /// </summary>
        /// <param name="paraType"></param>
        /// <param name="typeName"></param>
        /// <param name="workbook"></param>
        /// <param name="templateSet"></param>
        static void BuildWorkBookByTemplateSet(Type paraType, string typeName, Workbook workbook, TemplateSet templateSet)
        {

            Dictionary<string, string> dicKey = new Dictionary<string, string>(); //关联key

            string isPrimary = string.Empty;

            // One sheet per distinct IMPORT_SHEET_NAME among the template's detail rows, so no
            // sheet name is added twice; the stored names are used without SubSheetName
            // shortening.
            foreach (var sheetGroup in templateSet.TemplateSetDetailList.Select(s => s.IMPORT_SHEET_NAME).Distinct())
            {

                List<int> dictdeletenum = new List<int>();

                // The detail rows of this sheet are ordered by LINE_ID, which fixes the
                // left-to-right order of its columns.
                List<TemplateSetDetail> singleList = templateSet.TemplateSetDetailList.Where(s => s.IMPORT_SHEET_NAME == sheetGroup).OrderBy(s => s.LINE_ID).ToList();


                workbook.Worksheets.Add(sheetGroup);

                // Every cell of the sheet gets the "@" text number format, so values typed into
                // the template later, such as codes with leading zeros, are kept as text.
                workbook.Worksheets[sheetGroup].Cells.ApplyStyle(new Aspose.Cells.Style() { Custom = "@" },
                    new StyleFlag() { All = true, NumberFormat = false });


                // Plain header style: solid light-green fill with thin lines on all four borders.
                Aspose.Cells.Style headerstyle = new Aspose.Cells.Style();
                headerstyle.ForegroundColor = System.Drawing.Color.LightGreen;
                headerstyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                headerstyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;

                // The same as the header style plus a red font, used for the header of columns
                // that must be filled in.
                Aspose.Cells.Style nessaryCellStyle = new Aspose.Cells.Style();
                nessaryCellStyle.ForegroundColor = System.Drawing.Color.LightGreen;
                nessaryCellStyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Font.Color = System.Drawing.Color.Red;


                // j is the sheet column and i the detail index. j also advances for hidden rows,
                // so their empty columns can be deleted by index later, and every visible column
                // to their right then shifts left to close the gap.
                int j = 0;
                for (int i = 0; i < singleList.Count; i++)
                {
                    // A detail with IS_DISPLAY "N" reserves column j empty and records it; a
                    // hidden detail at j = 1 leaves columns 0 and 2 filled until the deletion pass
                    // moves column 2 to index 1.
                    if (singleList[i].IS_DISPLAY == "N")
                    {
                        dictdeletenum.Add(i);
                        j++;
                        continue;
                    }
                    // The header text is the resource name looked up for FIELD_NAME.
                    string columnH = CacheResources.GetResourceName(singleList[i].FIELD_NAME, true);
                    // SYS_MODULE_VALUE must be a type name that Type.GetType resolves, and
                    // FIELD_NAME must name a property of that type, because the property found is
                    // used directly below.
                    Type dtoType = Type.GetType(singleList[i].SYS_MODULE_VALUE);
                    PropertyInfo propertyInfo = ReflectionTool.GetPropertyInfosFromCache(dtoType).SingleOrDefault(s => s.Name == singleList[i].FIELD_NAME);
                    string dbtype = propertyInfo.PropertyType.ToString();
                    // The type hint, such as a string label with its length, "0" for numbers or a
                    // sample date, is written in row 1 and also becomes a comment on the header
                    // cell.
                    string columnT = GetColumnTypeName(propertyInfo, dtoType);

                    CommentCollection comments = workbook.Worksheets[sheetGroup].Comments;
                    // The comment is anchored on header cell (0, j) and carries the same hint text
                    // as row 1.
                    int commentIndex = comments.Add(0, j);
                    Comment comment = comments[commentIndex];
                    comment.Note = columnT;
                    // The starting width is twice the header length in characters;
                    // SetColumnWithAuto at the end refits every column to its header and adds 20
                    // pixels.
                    workbook.Worksheets[sheetGroup].Cells.SetColumnWidth(j, columnH.Length * 2);
                    workbook.Worksheets[sheetGroup].Cells[0, j].PutValue(columnH);
                    workbook.Worksheets[sheetGroup].Cells[1, j].PutValue(columnT);
                    workbook.Worksheets[sheetGroup].Cells[0, j].SetStyle(singleList[i].IS_MUST_INPUT == "Y" ? nessaryCellStyle : headerstyle);
                    workbook.Worksheets[sheetGroup].Cells[1, j].PutValue(columnT);
                    j++;
                }


                // Reserved columns are deleted from the highest index down, so each deletion
                // shifts only columns to its right and the lower recorded indices stay valid: with
                // reserved columns 1 and 3, column 3 goes first, then column 1.
                foreach (var item in dictdeletenum.OrderByDescending(c => c))
                {
                    workbook.Worksheets[sheetGroup].Cells.DeleteColumn(item);
                }
                // Widths are fitted after the deletions, so they apply to the final column
                // positions.
                SetColumnWithAuto(workbook.Worksheets[sheetGroup]);

            }
        }

        /// <summary>
        /// 查询配置文件生成ExCel
        /// </summary>
        static void BuildWorkBookByPropertyInfos(Type type, Workbook workbook)
        {
            //获取DTO所有字段属性，剔除重复项，创建子Sheet并写入基本信息
            PropertyInfo[] properties = ReflectionTool.GetPropertyInfosFromCache(type);
            // The sheet name is the resource name for the type's full name, shortened by
            // SubSheetName at 30 characters or more. The method calls itself for detail
            // collections, adding one sheet per element type to the same workbook.
            string sheetname = SubSheetName(CacheResources.GetResourceName(type.FullName, true));
            workbook.Worksheets.Add(sheetname);

            //设置列格式为文本
            workbook.Worksheets[sheetname].Cells.ApplyStyle(new Aspose.Cells.Style() { Custom = "@" },
                new StyleFlag() { All = true, NumberFormat = false });


            Aspose.Cells.Style headerstyle = new Aspose.Cells.Style();
            headerstyle.ForegroundColor = System.Drawing.Color.LightGreen;
            headerstyle.Pattern = Aspose.Cells.BackgroundType.Solid;
            headerstyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;

            Aspose.Cells.Style nessaryCellStyle = new Aspose.Cells.Style();
            nessaryCellStyle.ForegroundColor = System.Drawing.Color.LightGreen;
            nessaryCellStyle.Pattern = Aspose.Cells.BackgroundType.Solid;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Font.Color = Color.Red;


            // Column indices reserved for NotImport properties, deleted in descending order once
            // every column is written.
            List<int> dictdeletenum = new List<int>();


            // Only the header row height is set here; the template carries no data rows.
            workbook.Worksheets[sheetname].Cells.SetRowHeight(0, 20);//设置第一行行高
            // i walks all properties, while j counts sheet columns only: it advances for written
            // and NotImport properties but not for detail collections, which become sheets of
            // their own.
            for (int i = 0, j = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];
                //明细
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                {
                    //如果有明细，则区分import标签,less的不生成明细的sheet
                    var notImportAttributeLess = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(property, "NotImportAttribute");
                    // A generic property that is not Nullable<>, such as List<LineDto>, counts as
                    // a detail collection; unless marked NotImport, its first type argument gets
                    // its own sheet through a recursive call made before the rest of this sheet's
                    // columns are written.
                    if (notImportAttributeLess == null)
                    {
                        BuildWorkBookByPropertyInfos(property.PropertyType.GenericTypeArguments[0], workbook);
                    }
                }
                else
                {
                    // A scalar property marked NotImport still takes column j, left empty and
                    // recorded for deletion, so the columns after it are written at their counted
                    // index.
                    var notImportAttribute = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(property, "NotImportAttribute");
                    if (notImportAttribute != null)
                    {
                        dictdeletenum.Add(j);
                        j++;
                        continue;
                    }
                    // Header precedence: the resource name of the property name, replaced by the
                    // DTOEdit alias when one is set, then by the DTOQuery alias when one is set,
                    // so a DTOQuery alias wins when both exist.
                    string columnH = CacheResources.GetResourceName(property.Name, true);
                    var dtoEditAttribute = ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(property, "DTOEditAttribute");//excel中代列头自定义
                    if (dtoEditAttribute != null && !string.IsNullOrEmpty(dtoEditAttribute.Alias))
                    {
                        columnH = CacheResources.GetResourceName(dtoEditAttribute.Alias, true);
                    }
                    var dtoQueryAttribute = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(property);//excel中代列头自定义
                    if (dtoQueryAttribute != null && !string.IsNullOrEmpty(dtoQueryAttribute.Alias))
                    {
                        columnH = CacheResources.GetResourceName(dtoQueryAttribute.Alias, true);
                    }
                    string columnT = GetColumnTypeName(property, type);
                    // An ImportComment attribute appends its Commont text to the type hint after a
                    // comma, and the combined text goes into both the header comment and row 1.
                    if (ReflectionTool.GetCustomAttributeEx<ImportCommentAttribute>(property, "ImportCommentAttribute") != null)
                    {
                        columnT = columnT + "," + ReflectionTool.GetCustomAttributeEx<ImportCommentAttribute>(property, "ImportCommentAttribute").Commont;
                    }



                    CommentCollection comments = workbook.Worksheets[sheetname].Comments;
                    int commentIndex = comments.Add(0, j);
                    Comment comment = comments[commentIndex];
                    comment.Note = columnT;
                    workbook.Worksheets[sheetname].Cells.SetColumnWidth(j, columnH.Length * 2);
                    workbook.Worksheets[sheetname].Cells[0, j].PutValue(columnH);
                    // Row 1 holds the hint under each header, so the filled-in data of an import
                    // starts no higher than row 2.
                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT);
                    //设置编辑样式和删除样式
                    workbook.Worksheets[sheetname].Cells[0, j].SetStyle(ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(property, "RequiredAttribute") != null ? nessaryCellStyle : headerstyle);
                    j++;
                }
            }

            // Same right-to-left deletion of reserved columns as in the template builder, keeping
            // the recorded indices valid.
            foreach (var item in dictdeletenum.OrderByDescending(i => i))
            {
                workbook.Worksheets[sheetname].Cells.DeleteColumn(item);
            }
            SetColumnWithAuto(workbook.Worksheets[sheetname]);
        }

        /// <summary>
        /// 设置文件导入的文件导入
        /// </summary>
        /// <param name="type"></param>
        /// <param name="typeName"></param>
        /// <param name="response"></param>
        /// <param name="qtImportSettingList"></param>
        public static void WriteImportExcelBySetting(Type type, string typeName, Stream response, List<QtImportSetting> qtImportSettingList)
        {

            // Writes an import template driven by QtImportSetting rows to the response stream as
            // .xls; typeName is the assembly-qualified name of type and is used to resolve the
            // sub-type DTO of each setting.
            using (Workbook workbook = new Workbook())
            {
                workbook.Worksheets.Clear();
                BuildWorkBookBySetting(type, typeName, workbook, qtImportSettingList);
                workbook.Save(response, SaveFormat.Excel97To2003);
            }
        }

        /// <summary>
        /// 根据导入查询配置文件主键关联生成子sheet
        /// </summary>
        static void BuildWorkBookBySetting(Type paraType, string typeName, Workbook workbook, List<QtImportSetting> qtImportSettingList)
        {

            // Key fields, ImportFieldID to ImportFieldName, that link the sheets in multi-sheet
            // mode; while this dictionary is non-empty, key columns are repeated on every sheet.
            Dictionary<string, string> dicKey = new Dictionary<string, string>(); //关联key
            // Set to "Y" when an imported primary field exists; that clears the key dictionary
            // after the scan, so no key columns are repeated.
            string isPrimary = string.Empty;
            // One entry per sheet to build, each holding only a sub type and a sheet name.
            List<QtImportSetting> sheetImportSeting = new List<QtImportSetting>();
            // Settings are sorted by ImportSeqNo into a new list assigned to the parameter,
            // leaving the caller's list as it was; the sorted order decides column order and which
            // setting names each sheet.
            qtImportSettingList = qtImportSettingList.OrderBy(s => s.ImportSeqNo).ToList();

            //第一个是多sheet标记,需要生成多子表
            if (qtImportSettingList[0].IsMultSheet == "Y")
            {
                // Sub types that already have a sheet, so each sub type yields one sheet, named by
                // its first imported setting in sequence order.
                List<string> sheetType = new List<string>();

                for (int i = 0; i < qtImportSettingList.Count; i++)
                {
                    if (qtImportSettingList[i].IsImportPrimaryField == "Y"
                        && qtImportSettingList[i].IsImport == "Y")
                    {
                        isPrimary = "Y";
                    }

                    // Only imported key fields are kept, and the first setting for each
                    // ImportFieldID wins.
                    if (qtImportSettingList[i].IsImportKeyField == "Y"
                        && qtImportSettingList[i].IsImport == "Y"
                        && !dicKey.ContainsKey(qtImportSettingList[i].ImportFieldID))
                    {
                        dicKey.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                    }

                    if (!sheetType.Contains(qtImportSettingList[i].ImportSubType) && qtImportSettingList[i].IsImport == "Y")
                    {
                        QtImportSetting qt = new QtImportSetting();

                        qt.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qt.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        sheetImportSeting.Add(qt);
                        sheetType.Add(qt.ImportSubType);
                    }
                }

                // An imported primary field removes all repeated key columns; only the mode's own
                // sub-type fields then appear on each sheet.
                if (isPrimary == "Y")
                {
                    dicKey.Clear();
                }
            }
            else
            {
                // Single-sheet mode: one sheet named by the first setting after sorting, and
                // settings of every sub type land on it, because the sub-type filter below applies
                // only in multi-sheet mode.
                QtImportSetting qt = new QtImportSetting();
                qt.ImportSubType = qtImportSettingList[0].ImportSubType;
                qt.ImportSheetName = qtImportSettingList[0].ImportSheetName;
                sheetImportSeting.Add(qt);
            }

            foreach (var item in sheetImportSeting)
            {


                // An empty ImportSheetName falls back to the resource name of paraType's full
                // name; sheet names here are not shortened by SubSheetName.
                string sheetname = string.IsNullOrEmpty(item.ImportSheetName) ? CacheResources.GetResourceName(paraType.FullName, true) : item.ImportSheetName;

                workbook.Worksheets.Add(sheetname);

                //设置列格式为文本
                workbook.Worksheets[sheetname].Cells.ApplyStyle(new Aspose.Cells.Style() { Custom = "@" },
                    new StyleFlag() { All = true, NumberFormat = false });


                Aspose.Cells.Style headerstyle = new Aspose.Cells.Style();
                headerstyle.ForegroundColor = System.Drawing.Color.LightGreen;
                headerstyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                headerstyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;

                Aspose.Cells.Style nessaryCellStyle = new Aspose.Cells.Style();
                nessaryCellStyle.ForegroundColor = System.Drawing.Color.LightGreen;
                nessaryCellStyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Font.Color = Color.Red;


                List<int> dictdeletenum = new List<int>();


                workbook.Worksheets[sheetname].Cells.SetRowHeight(0, 20);//设置第一行行高
                // Field IDs already placed on this sheet, so a repeated ImportFieldID is written
                // only once.
                List<string> fieldList = new List<string>();
                // j is the sheet column; it advances once per written or reserved column.
                int j = 0;
                for (int i = 0; i < qtImportSettingList.Count; i++)
                {
                    var importItem = qtImportSettingList[i];
                    // In multi-sheet mode a setting of another sub type is skipped unless it is a
                    // key field, so key columns appear on every sheet: with key ORDER_NO, a line
                    // sheet gets ORDER_NO plus its own fields.
                    if (qtImportSettingList[0].IsMultSheet == "Y" && importItem.ImportSubType != item.ImportSubType
                        && (dicKey.Count <= 0 || !dicKey.ContainsKey(importItem.ImportFieldID)))
                    {
                        continue;
                    }

                    if (importItem.IsImport != "Y")
                    {
                        continue;
                    }

                    if (fieldList.Contains(importItem.ImportFieldID))
                    {
                        continue;
                    }
                    fieldList.Add(importItem.ImportFieldID);
                    // The setting's DTO type comes from swapping paraType's name for the sub type
                    // in typeName: "Ns.HeadDto, Lib" with sub type "LineDto" becomes "Ns.LineDto,
                    // Lib".
                    Type dtoType = Type.GetType(typeName.Replace(paraType.Name, importItem.ImportSubType));

                    PropertyInfo[] properties = ReflectionTool.GetPropertyInfosFromCache(dtoType);//一个或多个子表不能重复


                    // The properties are scanned for the one named ImportFieldID; a setting that
                    // names no property writes nothing and leaves j unchanged.
                    for (int k = 0; k < properties.Length; k++)
                    {
                        var pro = properties[k];
                        if (pro.Name != importItem.ImportFieldID)
                        {
                            continue;
                        }
                        else
                        {
                            var notImportAttribute = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(pro, "NotImportAttribute");
                            if (notImportAttribute != null)
                            {
                                // NotImport fields keep a placeholder column that is deleted at
                                // the end.
                                dictdeletenum.Add(j);
                                j++;
                                continue;
                            }
                        }


                        // The header text is the configured ImportFieldName as stored, with no
                        // resource lookup.
                        string columnH = importItem.ImportFieldName;


                        string proType = pro.PropertyType.ToString();
                        string columnT = GetColumnTypeName(pro, dtoType);
                        // A UDF description is appended to the type hint after a comma, or used
                        // alone when the hint is empty, as it is for types GetColumnTypeName does
                        // not label.
                        if (!string.IsNullOrEmpty(importItem.ImportUdfDescription))
                        {
                            if (string.IsNullOrEmpty(columnT))
                            {
                                columnT = importItem.ImportUdfDescription;
                            }
                            else
                            {
                                columnT = columnT + "," + importItem.ImportUdfDescription;
                            }
                            
                        }

                        CommentCollection comments = workbook.Worksheets[sheetname].Comments;
                        int commentIndex = comments.Add(0, j);
                        Comment comment = comments[commentIndex];
                        comment.Note = columnT;
                        // The starting width is twice the header length, capped at 255, the widest
                        // column a sheet accepts.
                        workbook.Worksheets[sheetname].Cells.SetColumnWidth(j, columnH.Length * 2> 255 ? 255 : columnH.Length * 2);
                        workbook.Worksheets[sheetname].Cells[0, j].PutValue(columnH);
                        workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT);
                        //设置编辑样式和删除样式
                        workbook.Worksheets[sheetname].Cells[0, j].SetStyle(importItem.IsImportMust == "Y" ? nessaryCellStyle : headerstyle);
                        workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT);

                        // For the DTO named here, six address headers get a note appended to their
                        // row-1 hint: the two ID columns get note ①, about an ID being generated
                        // when left empty, and the name and address columns get the longer note ②
                        // on how addresses are matched or created.
                        if (dtoType.Name == "OrderInfoImportDTO")
                        {
                            switch (columnH)
                            {
                                case "起始地ID":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注①：若此列值为空系统自动生成地址ID");
                                    break;
                                case "起始地名称":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "起始地地址":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "目的地ID":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注①：若此列值为空系统自动生成地址ID");
                                    break;
                                case "目的地名称":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "目的地地址":
                                    workbook.Worksheets[sheetname].Cells[1, j].PutValue(columnT + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                            }
                        }

                        // j advances only after a column is written, and break stops the scan at
                        // the first matching property.
                        j++;
                        break;
                    }
                }



                // Reserved columns are removed from the right end first, as in the other builders,
                // before widths are fitted.
                foreach (var item2 in dictdeletenum.OrderByDescending(i => i))
                {
                    workbook.Worksheets[sheetname].Cells.DeleteColumn(item2);
                }
                SetColumnWithAuto(workbook.Worksheets[sheetname]);
            }
        }

        /// <summary>
        /// 获取列类型
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <param name="type"></param>
        private static string GetColumnTypeName(PropertyInfo propertyInfo, Type type)
        {
            // Builds the type hint written under each template header. The property type is
            // unwrapped from Nullable first, so int? and int give the same hint; any type other
            // than string, DateTime, decimal, int or long gives an empty string.
            string columnTypestr = TypeUtil.GetUnNullableType(propertyInfo.PropertyType).ToString();
            string columnT = "";
            switch (columnTypestr)
            {
                case "System.String":
                    // String hints carry the length limit found by AttrTool in parentheses when it
                    // is above 0, so a limit of 50 gives the label followed by "(50)"; without a
                    // limit the label stands alone.
                    int max = AttrTool.GetStringLengthFromAttribute(null, propertyInfo, type);
                    if (max > 0)
                    {
                        columnT = AllevikCls.R("字符") + "(" + max + ")";
                    }
                    else
                    {
                        columnT = AllevikCls.R("字符");
                    }
                    var convertvalueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo);

                    if (convertvalueAttribute != null)
                    {
                        // A ConvertValue attribute appends the allowed display names: at most the
                        // first 100, joined by commas and followed by "等". Names A and B therefore
                        // add "A,B等" after the label text.
                        columnT = columnT + AllevikCls.R("值必须为") + string.Format("{0}等", string.Join(",", convertvalueAttribute.GetKeyNameDictionary().Values.Take(100)));
                    }
                    break;
                case "System.DateTime":
                    string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
                    // DateTime hints show today's date in the configured DateFormatString as a
                    // sample, so the hint text changes from day to day.
                    columnT = AllevikCls.R("日期") + ":" + DateTime.Now.ToString(shortformat);
                    break;
                case "System.Decimal":
                case "System.Int32":
                case "System.Int64":
                    // decimal, int and long columns all get the hint "0".
                    columnT = "0";
                    break;
                default:
                    break;
            }
            return columnT;
        }
        /// <summary>
        /// Fits each column from 0 to MaxColumn to its row-0 text only, since AutoFitColumn is
        /// given rows 0 to 0, and then widens every column by 20 pixels, so widths follow the
        /// headers rather than the data below them.
        /// </summary>
        private static void SetColumnWithAuto(Worksheet sheet)
        {
            ////根据列名长度设置列宽
            Cells cells = sheet.Cells;

            int maxColumn = cells.MaxColumn;
            byte b = 0;
            for (int i = 0; i <= maxColumn; i++)
            {
                sheet.AutoFitColumn(i, 0, b);
            }

            for (int i = 0; i <= maxColumn; i++)
            {
                // This second pass runs after all fits and adds a 20-pixel margin to each fitted
                // width: a column fitted to 64 pixels ends at 84.
                cells.SetColumnWidthPixel(i, cells.GetColumnWidthPixel(i) + 20);
            }
        }

        /// <summary>
        /// DTO类的直接导入模板（非继承）
        /// </summary>
        /// <param name="list"></param>
        /// <param name="response"></param>
        public static void WriteExportExcelByType<T>(List<T> list, Stream response, out string fileName, DataTable dt = null, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            // Builds the export workbook from list, or from dt when list is null, saves it to
            // response in saveFormat and disposes it; fileName returns the active export
            // template's file name or an empty string.
            using (Workbook workbook = BuildWorkbookByData<T>(list, out fileName, dt))
            {
                workbook.Save(response, saveFormat);
            }
        }

        /// <summary>
        /// 获取导出的文件名
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public static string GetExportExcelFileName(string typeName)
        {
            // Returns the FILE_NAME of the export template cached for the app's SysID, typeName
            // and the login user's domain, or the fixed default name when none is found. A
            // logged-in user is required, as its DomainName is read directly.
            DTO_LOGIN_USER_INFO userInfo = Allevik.FrameWorkCore.UserSession.UserContext.GetLoginUser();

            var templateSet = ImportAndExportCache.GetExportAndImportCache(Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetAppSetting("SysID"), typeName, userInfo.DomainName, OperationType.Export);
            if (templateSet != null)
            {
                return templateSet.FILE_NAME;
            }
            return "数据导出";
        }


        /// <summary>
        /// Core export builder used by WriteExportExcelByType&lt;T&gt; and WriteExcelFromDataTable;
        /// it writes a single sheet and returns the workbook unsaved. It reads list when non-null,
        /// with grid column names and per-cell types, and otherwise dt and its columns, so one of
        /// the two must be non-null.
        /// </summary>
        private static Workbook BuildWorkbookByData<T>(List<T> list, out string fileName, DataTable dt = null)
        {
            WorkBookBuildContext workBookBuildContext = new WorkBookBuildContext(typeof(T));

            Type type = workBookBuildContext.DtoType;

            // Without a login user no export template is looked up, which leads to the default
            // grid columns and an empty fileName.
            DTO_LOGIN_USER_INFO loginUser = workBookBuildContext.IsLogin ? workBookBuildContext.LoginUser : null;

            string sysId = Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetAppSetting("SysID");

            #region 模板

            string functionCode = string.Empty; ;
            // functionCode is the type name and assembly name, the first two comma-separated parts
            // of the assembly-qualified name: "Ns.Dto, Lib, Version=..., Culture=...,
            // PublicKeyToken=..." gives "Ns.Dto,Lib". A name with two parts or fewer leaves it
            // empty.
            List<string> typeName = typeof(T).AssemblyQualifiedName.Split(',').ToList();

            if (typeName != null && typeName.Count > 2)
            {
                functionCode = typeName[0].Trim() + "," + typeName[1].Trim();
            }
            var templateSet = loginUser != null ? ImportAndExportCache.GetExportAndImportCache(sysId, functionCode, loginUser.DomainName, OperationType.Export) : null;

            #endregion
            // A DataTable name of the form "UD:name;text" later renames the sheet to "name"; any
            // other name, or no DataTable at all, keeps the default name.
            var dictionaryPara = ParseDataTableName(dt == null ? null : dt.TableName);

            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;


            Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard.JqGridParams jqGridParams = new Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard.JqGridParams();

            List<string> colNames = new List<string>();
            if (list != null)
            {
                // For lists the header comes from JqGridParams.GetColNames as a JSON array shaped
                // by the template; the CellInfo lists from GetCellInfoValue are written in the
                // same column order.
                colNames = JsonConvert.DeserializeObject<List<string>>(jqGridParams.GetColNames(type, false, templateSet));
            }
            else
            {
                // For a DataTable the header is its column names in column order.
                colNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));//模板名

            }
            Workbook workbook = new Workbook();
            string sheetName = CacheResources.GetResourceName(type.FullName, true);
            Worksheet sheet = null;
            // If no localized resource exists for the type name, the lookup returns the full type
            // name. In that case the default first sheet keeps its name. Otherwise it is renamed
            // to the shortened name.
            if (type.FullName == sheetName)
            {


                sheet = workbook.Worksheets[0];
            }
            else
            {
                workbook.Worksheets[0].Name = SubSheetName(sheetName);
                sheet = workbook.Worksheets[0];
            }
            // The "UD:" name from the DataTable, when present, replaces whichever name the sheet
            // received above.
            if (dictionaryPara.Item1)
            {
                sheet.Name = SubSheetName(dictionaryPara.Item2);
            }

            //写列头
            for (int i = 0; i < colNames.Count; i++)
            {
                sheet.Cells[0, i].PutValue(colNames[i]);
                sheet.Cells[0, i].SetStyle(headerstyle);
            }
            //普通单元格形式
            Style normalCellStyle = GetNoramlCellStyle();

            //设置第一行行高
            sheet.Cells.SetRowHeight(0, 20);
            // The cached DateFormatString is the display format for date cells unless a UDF format
            // is found for the column header.
            var formatSetting = QtFormatSetting.GetQtFormatSettingByCache();
            string shortformat = formatSetting.DateFormatString;

            if (list != null)
            {

                #region Linq并行数据转化，转化对象数据IList<object> to CellInfo
                // Rows are turned into CellInfo lists in parallel through ParallelRunner, with the
                // root service provider's ILocalizer; cells are then written on this thread only.
                // The result is read with the same index i as list, so rows are written in input
                // order.
                var mutliThreadList = list
                    .ParallelRunner(item => GetCellInfoValue(type, item, false, templateSet, "", workBookBuildContext, false), 500, null, Context.RootServiceProvider.GetRequiredService<ILocalizer>());


                #endregion

                int rowCount = list.Count;
                for (int i = 0; i < list.Count; i++)
                {
                    sheet.Cells.SetRowHeight(i + 1, 20);
                    var cellInfoList = mutliThreadList[i];

                    for (int j = 0; j < cellInfoList.Count(); j++)
                    {
                        // Each data cell first gets the bordered style; the date and number
                        // branches then read that style back and modify it.
                        sheet.Cells[i + 1, j].SetStyle(normalCellStyle);




                        decimal tempDecimal = decimal.Zero;
                        DateTime tempDateTime = DateTime.MinValue;
                        switch (cellInfoList[j].CType)
                        {
                            case QtGridStandard.CellType.DateTime:
                                // Only values from 2001-01-01 up to but not including 2200-01-01
                                // are written as dates; others that parse, such as
                                // DateTime.MinValue, and text that does not parse are written as
                                // the raw value.
                                if (DateTime.TryParse(cellInfoList[j].CValue.ToString(), out tempDateTime) && tempDateTime >= new DateTime(2001, 1, 1) && tempDateTime < new DateTime(2200, 1, 1))
                                {
                                    //设置解析列的格式
                                    string cellFormat = shortformat;
                                    try
                                    {

                                        // A format looked up here applies to this cell only.
                                        // Lookup failures are swallowed, so a failing cache
                                        // leaves the default format.
                                        var udfSysFormat = UdfSysFormatSet.GetUdfSysFormatCache(sysId, colNames[j].ToString());
                                        if (udfSysFormat != null)
                                        {
                                            cellFormat = udfSysFormat.COL_FORMAT;
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    // The cell's own style is read, given the chosen custom format
                                    // and written back, so only this cell's display format
                                    // changes.
                                    Style theStyle = sheet.Cells[i + 1, j].GetStyle();
                                    theStyle.Custom = cellFormat;
                                    sheet.Cells[i + 1, j].SetStyle(theStyle);
                                    // PutValue(string, true, false) converts the formatted text
                                    // back into a date value without restyling, so the cell holds
                                    // a real date shown with cellFormat.
                                    sheet.Cells[i + 1, j].PutValue(tempDateTime.ToString(cellFormat), true, false);
                                }
                                else
                                {
                                    sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                }
                                break;
                            case QtGridStandard.CellType.String:
                                sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                break;
                            case QtGridStandard.CellType.Number:
                                // Numbers go in as decimal, and when the comma-style setting is on
                                // SetCommaStyle shows them with thousands separators and as many
                                // decimals as the value carries: 1234.50 shows as 1,234.50.
                                if (decimal.TryParse(cellInfoList[j].CValue.ToString(), out tempDecimal))
                                {
                                    sheet.Cells[i + 1, j].PutValue(tempDecimal);
                                    SetCommaStyle(sheet.Cells[i + 1, j], GetDecimalPlaces(tempDecimal));
                                }
                                else
                                {
                                    sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                }
                                break;
                            default:
                                sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                break;
                        }
                    }
                }


            }
            else
            {//数据源为DataTable

                // Indices of columns that held at least one plain non-blank value; every such
                // column is rewritten as text in all rows after the main loop.
                Dictionary<int, bool> ds = new Dictionary<int, bool>();
                int rowCount = dt.Rows.Count;
                DateTime tempDateTime = DateTime.MinValue;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sheet.Cells.SetRowHeight(i + 1, 20);

                    for (int j = 0; j < dt.Columns.Count; j++)
                    {

                        sheet.Cells[i + 1, j].SetStyle(normalCellStyle);
                        decimal result2 = Decimal.Zero;
                        Type istrtype = dt.Columns[j].DataType;
                        object val = dt.Rows[i][j];
                       
                        // A cell counts as a date when the value parses and the column is DateTime
                        // or its name ends with 日期, 时间, DATE or TIME (the last two in any case).
                        // The parsed value stays in tempDateTime for the date branch.
                        bool isDateType = (istrtype == typeof(DateTime) || dt.Columns[j].ColumnName.EndsWith("日期") || dt.Columns[j].ColumnName.EndsWith("时间") || dt.Columns[j].ColumnName.ToUpper().EndsWith("DATE") || dt.Columns[j].ColumnName.ToUpper().EndsWith("TIME")) && DateTime.TryParse(val.ToString(), out tempDateTime);

                        bool isPutValue = false;

                        // Numeric column types are written as they are; other values become
                        // numbers only when IsValidNumberAndTryParse accepts their text, so "007"
                        // and "1.50" stay text while "12.5" becomes 12.5.
                        if (istrtype == typeof(decimal) || istrtype == typeof(int) || istrtype == typeof(long))
                        {
                            isPutValue = true;
                            sheet.Cells[i + 1, j].PutValue(val);
                        }

                         else if (IsValidNumberAndTryParse(val.ToString(), out result2 ))
                        {
                            isPutValue = true;
                            sheet.Cells[i + 1, j].PutValue(result2);
                        }
                    

                        // Values not written as numbers go to the date check, then to a plain
                        // write of the original value.
                        if (!isPutValue)
                        {
                            if (isDateType)
                            {

                                // This lookup is keyed by the column header. A format found here
                                // applies to this cell only.
                                var udfSysFormat = UdfSysFormatSet.GetUdfSysFormatCache(sysId, colNames[j].ToString());
                                // A COL_FORMAT configured for this header overrides the default
                                // date format for this cell.
                                string cellFormat = udfSysFormat != null ? udfSysFormat.COL_FORMAT : shortformat;

                                Style theStyle = sheet.Cells[i + 1, j].GetStyle();
                                theStyle.Custom = cellFormat;
                                sheet.Cells[i + 1, j].SetStyle(theStyle);

                                sheet.Cells[i + 1, j].PutValue(tempDateTime.ToString(cellFormat), true, false);
                            }
                            else
                            {
                                sheet.Cells[i + 1, j].PutValue(val);
                                // Only non-null, non-DBNull, non-blank values mark the column, so
                                // a column holding only blanks, numbers and dates stays unmarked.
                                if (val != null && val != DBNull.Value && !string.IsNullOrWhiteSpace(val.ToString()))
                                {
                                    ds[j] = true;
                                }
                            }
                        }
                    }
                }

                // Every row of a marked column is rewritten with PutValue(string, false), storing
                // the value's text without conversion. One plain text value in a column therefore
                // turns that column's numbers and dates in every row into text as well; the styles
                // set above are kept.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    foreach (var item in ds)
                    {
                        sheet.Cells[i + 1, item.Key].PutValue(dt.Rows[i][item.Key].ToString(), false);
                    }
                }
            }

            sheet.AutoFitColumns();


            // fileName is the template's FILE_NAME only when a template exists and IS_ACTIVE is
            // "Y"; otherwise it is an empty string.
            string tfileName = (templateSet != null && templateSet.IS_ACTIVE == "Y") ? templateSet.FILE_NAME : "";
            fileName = tfileName;
            return workbook;
        }



        private static string getDecimalString(string decimalString)
        {

            if (string.IsNullOrEmpty(decimalString)) {
                return string.Empty;
            }

            var dotIndex = decimalString.IndexOf(".");
            var decimalCount = decimalString.Length - dotIndex - 1;

            StringBuilder sb;
            sb = sb = new StringBuilder("0");
            if (decimalCount>0)
            {
                sb.Append(".");
                for (; decimalCount > 0; decimalCount--)
                {
                    sb.Append("#");
                }
            }

            return decimal.Parse(decimalString).ToString(sb.ToString());
        }

        private static void AddSheetWhereString(Worksheet sheet, int maxRow, Tuple<bool, string, string> pt)
        {

            if (pt.Item1 && !string.IsNullOrEmpty(pt.Item3))
            {
                int rowNum = maxRow;

                sheet.Cells[++rowNum, 0].PutValue(string.Empty);
                sheet.Cells[++rowNum, 0].PutValue(string.Empty);
                sheet.Cells.Merge(++rowNum, 0, 1, 10);
                sheet.Cells[rowNum, 0].PutValue(pt.Item3);
            }

        }


        /// <summary>
        /// Splits a DataTable name of the form "UD:sheet;text" into (true, sheet, text):
        /// "UD:Stock;Note" gives (true, "Stock", "Note"). An empty name, or one without the "UD:"
        /// prefix, gives (false, "", ""). A prefixed name must contain a ';', since the second part
        /// is indexed directly.
        /// </summary>
        private static Tuple<bool, string, string> ParseDataTableName(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.StartsWith("UD:"))
            {
                return new Tuple<bool, string, string>(false, string.Empty, string.Empty);
            }

            string[] strSp = name.Split(";".ToArray());
            return new Tuple<bool, string, string>(true, strSp[0].Substring(3), strSp[1]);
        }




        /// <summary>
        /// Appends one sheet for type to a workbook the caller supplies, filled from list or, when
        /// list is null, from dt; the workbook is not saved here, so the caller saves it.
        /// </summary>
        public static void WriteExportExcelByType(Workbook workbook, Type type, List<object> list, Stream response, DataTable dt = null, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;


            Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard.JqGridParams jqGridParams = new Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard.JqGridParams();

            List<string> colNames = new List<string>();
            if (list != null)
            {
                // Column names come from the grid definition with no template, so all grid columns
                // of the type are exported.
                colNames = JsonConvert.DeserializeObject<List<string>>(jqGridParams.GetColNames(type, false, (TemplateSet)null));
            }
            else
            {
                colNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));//模板名

            }


            string sheetName = CacheResources.GetResourceName(type.FullName, true);
            Worksheet sheet = null;
            // Without a resource the lookup returns the full type name, and the sheet is then
            // named after the class name alone, so "Ns.OrderDto" becomes "OrderDto"; names are not
            // passed through SubSheetName here.
            if (type.FullName == sheetName)
            { //sheetName为Dto的全名时候，重新命名为类名
                sheetName = type.Name;
            }
            workbook.Worksheets.Add(sheetName);
            // The sheet just added is the last one in the collection, so later sheets appended by
            // other calls do not affect this one.
            sheet = workbook.Worksheets.Last();

            //写列头
            for (int i = 0; i < colNames.Count; i++)
            {
                sheet.Cells[0, i].PutValue(colNames[i]);
                sheet.Cells[0, i].SetStyle(headerstyle);
            }
            //普通单元格形式
            Style normalCellStyle = GetNoramlCellStyle();


            //设置第一行行高
            sheet.Cells.SetRowHeight(0, 20);

            var formatSetting = QtFormatSetting.GetQtFormatSettingByCache();
            string shortformat = formatSetting.DateFormatString;

            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    sheet.Cells.SetRowHeight(i + 1, 20);

                    // Rows are converted one at a time on this thread, with no template and no
                    // build context.
                    List<QtGridStandard.CellInfo> cellInfoList = GetCellInfoValue(type, list[i], false, null, "", null, false);

                    for (int j = 0; j < cellInfoList.Count(); j++)
                    {
                        sheet.Cells[i + 1, j].SetStyle(normalCellStyle);
                        decimal tempDecimal = decimal.Zero;
                        DateTime tempDateTime = DateTime.MinValue;
                        switch (cellInfoList[j].CType)
                        {
                            case QtGridStandard.CellType.DateTime:
                                // The same 2001 to 2200 date window as BuildWorkbookByData, but
                                // always with the default date format and no per-column UDF
                                // lookup.
                                if (DateTime.TryParse(cellInfoList[j].CValue.ToString(), out tempDateTime) && tempDateTime >= new DateTime(2001, 1, 1) && tempDateTime < new DateTime(2200, 1, 1))
                                {
                                    Style theStyle = sheet.Cells[i + 1, j].GetStyle();
                                    theStyle.Custom = shortformat;
                                    sheet.Cells[i + 1, j].SetStyle(theStyle);
                                    sheet.Cells[i + 1, j].PutValue(tempDateTime.ToString(shortformat), true, false);
                                }
                                else
                                {
                                    sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                }
                                break;
                            case QtGridStandard.CellType.String:
                                sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                break;
                            case QtGridStandard.CellType.Number:
                                if (decimal.TryParse(cellInfoList[j].CValue.ToString(), out tempDecimal))
                                {
                                    sheet.Cells[i + 1, j].PutValue(tempDecimal);
                                    SetCommaStyle(sheet.Cells[i + 1, j], GetDecimalPlaces(tempDecimal));
                                }
                                else
                                {
                                    sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                }
                                break;
                            default:
                                sheet.Cells[i + 1, j].PutValue(cellInfoList[j].CValue);
                                break;
                        }
                    }
                }


            }
            else
            {//数据源为DataTable

                DateTime tempDateTime = DateTime.MinValue;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sheet.Cells.SetRowHeight(i + 1, 20);

                    for (int j = 0; j < dt.Columns.Count; j++)
                    {

                        sheet.Cells[i + 1, j].SetStyle(normalCellStyle);
                        decimal result = Decimal.Zero;
                        decimal result2 = Decimal.Zero;
                        // Text starting with "0" but not "0." is written as text, keeping leading
                        // zeros such as "0012"; a lone "0" stays text as well.
                        if (dt.Rows[i][j].ToString().StartsWith("0") && !dt.Rows[i][j].ToString().StartsWith("0."))
                        {
                            sheet.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                        }
                        else
                        {
                            // In decimal and int columns, text that parses is written as a decimal
                            // and the loop moves to the next column.
                            if (dt.Columns[j].DataType == typeof(decimal) || dt.Columns[j].DataType == typeof(int))
                            {
                                if (!string.IsNullOrEmpty(dt.Rows[i][j].ToString()) && decimal.TryParse(dt.Rows[i][j].ToString(), out result))
                                {
                                    sheet.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                                    continue;
                                }
                            }

                            // Other values become numbers when they parse, stay below
                            // 10,000,000,000 and contain no comma; "1,200" and 12345678901 fall
                            // through to the date check and are otherwise written as they are.
                            if (decimal.TryParse(dt.Rows[i][j].ToString(), out result2) && result2 < 10000000000M && !dt.Rows[i][j].ToString().Contains(","))
                            {
                                sheet.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                            }
                            else if (DateTime.TryParse(dt.Rows[i][j].ToString(), out tempDateTime))
                            {
                                Style theStyle = sheet.Cells[i + 1, j].GetStyle();
                                theStyle.Custom = shortformat;
                                sheet.Cells[i + 1, j].SetStyle(theStyle);

                                sheet.Cells[i + 1, j].PutValue(tempDateTime.ToString(shortformat), true, false);
                            }
                            else
                            {
                                // Anything neither number nor date is written as the original
                                // object.
                                sheet.Cells[i + 1, j].PutValue(dt.Rows[i][j]);
                            }
                        }
                    }
                }
            }



            sheet.AutoFitColumns();
        }

        /// <summary>
        /// Gives a numeric cell a thousands-separated custom format with exactly decimals fraction
        /// digits, but only when the cached setting IsShowDecimalByCommaStyle is on: 2 gives
        /// "#,##0.00" and 0 gives "#,##0". With the setting off, the cell keeps its current style.
        /// </summary>
        private static void SetCommaStyle(Cell cell, int decimals)
        {
            if (QtFormatSetting.GetQtFormatSettingByCache().IsShowDecimalByCommaStyle)
            {
                Style style = cell.GetStyle();

                var formatString = decimals > 0 ? "#,##0." : "#,##0";

                for (int k = 0; k < decimals; k++)
                {
                    formatString += "0";
                }

                style.Custom = formatString;

                cell.SetStyle(style);
            }
        }


        /// <summary>
        /// 查询当前小数点的位数
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static int GetDecimalPlaces(decimal Number)
        {
            // Counts the characters after the '.' in the value's current-culture string. decimal
            // keeps trailing zeros, so 12.340m gives 3 and 5m gives 0; a culture whose separator
            // is a comma gives 0, since no '.' is found.
            string sDecimal = Number.ToString();
            return sDecimal.Contains('.') ? (sDecimal.Length - sDecimal.IndexOf('.') - 1) : 0;

        }

        /// <summary>
        /// 得到正常的单元格样式
        /// </summary>
        /// <returns></returns>
        private static Style GetNoramlCellStyle()
        {
            // Builds the bordered data-cell style: solid pattern with thin lines on all four sides
            // and no foreground colour set.
            Style normalCellStyle = new Style();

            normalCellStyle.Pattern = BackgroundType.Solid;
            normalCellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            normalCellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            normalCellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            normalCellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;

            return normalCellStyle;
        }

        /// <summary>
        /// Exports list, or dt when list is null, to one sheet in response, taking columns and
        /// their order from qtImportSettingList: headers are ImportFieldName and values come from
        /// the DTO properties with matching names, sorted by ImportSeqNo.
        /// </summary>
        public static void WriteExportExcelBySetting<T>(List<T> list, Stream response, List<QtImportSetting> qtImportSettingList, DataTable dt = null, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {

            Type type = typeof(T);
            string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;

            List<string> colNames = new List<string>();
            List<string> exportField = new List<string>();
            // Maps each ImportFieldID to its sequence number for sorting; two settings with the
            // same ImportFieldID make ToDictionary throw an ArgumentException.
            Dictionary<string, int> dicExportSort = qtImportSettingList.ToDictionary(q => q.ImportFieldID, q => q.ImportSeqNo);


            if (list != null)
            {
                // Header names and field IDs are both ordered by ImportSeqNo, so header column m
                // and value m below refer to the same setting.
                colNames = qtImportSettingList.OrderBy(q => q.ImportSeqNo).Select(q => q.ImportFieldName).ToList();
                exportField = qtImportSettingList.OrderBy(q => q.ImportSeqNo).Select(q => q.ImportFieldID).ToList();
            }
            else
            {
                colNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));//模板名
            }

            //创建子Sheet并写入值
            using (Workbook workbook = new Workbook())
            {
                // The first sheet is renamed to the shortened name. A "/" in the name is replaced
                // with "-" before use, since sheet names cannot contain "/".
                workbook.Worksheets[0].Name = SubSheetName(qtImportSettingList[0].ImportSheetName.Replace("/", "-"));
                Worksheet sheet = workbook.Worksheets[0];


                //配置文件导出时所有的列信息
                for (int i = 0; i < colNames.Count; i++)
                {
                    sheet.Cells[0, i].PutValue(colNames[i]);
                    sheet.Cells[0, i].SetStyle(headerstyle);
                }
                //设置第一行行高
                sheet.Cells.SetRowHeight(0, 20);

                Style normalCellStyle = new Style();
                normalCellStyle.Pattern = BackgroundType.Solid;
                normalCellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;



                //导出时每列的数据类型
                List<string> exportTypes = new List<string>();
                //导出时所有的字段名

                PropertyInfo[] propertyInfos = ReflectionTool.GetPropertyInfosFromCache(type).Where(q => exportField.Contains(q.Name)).ToArray();
                PropertyInfo[] sortProInfos = JqGridParams.SortProInfo(propertyInfos);

                // dicProperty maps each exported scalar or Nullable property to its type name,
                // reordered by sequence number; its values become the per-column types used to
                // decide which cells are numeric.
                Dictionary<string, string> dicProperty = sortProInfos.Where(p => !p.PropertyType.IsGenericType || p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)).Where(p => ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") == null || ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") != null).ToDictionary(x => x.Name, y => y.PropertyType.ToString());
                dicProperty = dicProperty.Select(x => new { id = dicExportSort[x.Key], p = x }).OrderBy(a => a.id).ToDictionary(x => x.p.Key, y => y.p.Value);

                //添加搜索区域的字段
                sortProInfos.Where(p => ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") != null && ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute").IsHidden).ToDictionary(x => x.Name, y => y.PropertyType.ToString());


                // UDF fields shown in query are appended with a type name from their DataType
                // code: 1 maps to System.Decimal, 2 to System.DateTime, and 0, 3 and 4 to
                // System.String; any other code adds nothing.
                var udfSetList = Base.GetUdfRecordSetLine(type);
                if (udfSetList != null)
                {
                    if (udfSetList.Any(x => x.IsShowInQuery == 1))
                    {
                        foreach (var udfset in udfSetList.FindAll(x => x.IsShowInQuery == 1))
                        {
                            switch (udfset.DataType.ToString())
                            {
                                case "0"://文本
                                    dicProperty.Add(udfset.Name, "System.String");
                                    break;
                                case "1"://数字
                                    dicProperty.Add(udfset.Name, "System.Decimal");
                                    break;
                                case "2"://时间
                                    dicProperty.Add(udfset.Name, "System.DateTime");
                                    break;
                                case "3"://值列表
                                    dicProperty.Add(udfset.Name, "System.String");
                                    break;
                                case "4":
                                    dicProperty.Add(udfset.Name, "System.String");
                                    break;
                            }
                        }
                    }
                }
                exportTypes.AddRange(dicProperty.Select(x => x.Value));

                if (list != null)
                {
                    for (int latticeN = 0; latticeN < list.Count; latticeN++)
                    {
                        sheet.Cells.SetRowHeight(latticeN + 1, 20);
                        // Properties are put in sequence-number order so each row's values line up
                        // with the headers.
                        propertyInfos = propertyInfos.Select(x => new { id = dicExportSort[x.Name], p = x }).OrderBy(a => a.id).ToList().Select(p => p.p).ToArray();

                        // Each value is the property's formatted text with CR and LF replaced by
                        // spaces, so each record stays on one line within its cells.
                        var values = propertyInfos.Select(propertyInfo => ReflectionTool.GetPropertyFormatValue(propertyInfo, list[latticeN])).Select(val => val.Replace("\r", " ").Replace("\n", " ")).ToArray();//替换换行符，会影响excel导出内容
                        for (int latticeM = 0; latticeM < values.Length; latticeM++)
                        {
                            sheet.Cells[latticeN + 1, latticeM].SetStyle(normalCellStyle);

                            decimal tempDecimal = decimal.Zero;
                            // Columns typed System.Decimal or System.Int32 are written as decimal
                            // when their text parses; everything else, including text that fails
                            // to parse and Int64 columns, is written as text.
                            if (exportTypes[latticeM] == "System.Decimal" || exportTypes[latticeM] == "System.Int32")
                            {
                                if (!string.IsNullOrEmpty(values[latticeM]) && decimal.TryParse(values[latticeM], out tempDecimal))
                                {
                                    sheet.Cells[latticeN + 1, latticeM].PutValue(decimal.Parse(values[latticeM]));
                                    continue;
                                }

                            }
                            sheet.Cells[latticeN + 1, latticeM].PutValue(values[latticeM]);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        sheet.Cells.SetRowHeight(i + 1, 20);

                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            sheet.Cells[i + 1, j].SetStyle(normalCellStyle);
                            decimal tempDecimal = decimal.Zero;
                            DateTime tempDateTime = DateTime.MinValue;
                            // Text starting with "0" but not "0." stays text, keeping leading
                            // zeros such as "0012".
                            if (dt.Rows[i][j].ToString().StartsWith("0") && !dt.Rows[i][j].ToString().StartsWith("0."))
                            {
                                sheet.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                            }
                            else if (decimal.TryParse(dt.Rows[i][j].ToString(), out tempDecimal) && tempDecimal < 10000000000M && !dt.Rows[i][j].ToString().Contains(","))
                            {
                                sheet.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                            }
                            else if (DateTime.TryParse(dt.Rows[i][j].ToString(), out tempDateTime) && dt.Rows[i][j].ToString().Length > 7)
                            {
                                // Dates must parse and be longer than 7 characters, so short
                                // strings such as "1-2" are not turned into dates.
                                Style theStyle = sheet.Cells[i + 1, j].GetStyle();
                                theStyle.Custom = shortformat;
                                sheet.Cells[i + 1, j].SetStyle(theStyle);
                                sheet.Cells[i + 1, j].PutValue(tempDateTime.ToString(shortformat), true, false);
                            }
                            else
                            {
                                // Everything else is written as the value's text.
                                sheet.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                            }
                        }
                    }
                }
                sheet.AutoFitColumns();
                // The sheet is saved in saveFormat with no row limit check, so the caller must
                // keep the data within that format's row count.
                workbook.Save(response, saveFormat);
            }
        }

        /// <summary>
        /// 动态反射获取导出的字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="t"></param>
        /// <param name="stream"></param>
        /// <param name="sheetName"></param>
        /// <param name="sysId"></param>
        public static void WriteExportExcelByType<T>(List<T> list, Type t, Stream stream, string sheetName = "", string sysId = "")
        {
            // Uses Excel97To2003, so the overload below pages at 60000 rows per sheet.
            WriteExportExcelByType<T>(list, t, stream, SaveFormat.Excel97To2003, sheetName, sysId);
        }
        /// <summary>
        /// 导出多个Sheet页的数据
        /// </summary>
        /// <param name="list">Item1-导出的数据 Item2-本页对应的Type</param>
        /// <param name="stream"></param>
        /// <param name="saveFormat"></param>
        public static void WriteExportExcelByType(List<ComboxClass<List<object>, Type>> list, Stream stream, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            // Writes several lists to one workbook, one or more sheets per list in list order, and
            // saves once to stream. sheetIndex is passed by ref to writeOneSheet, so each call
            // starts at the sheet position right after the previous list's last page.
            string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;
            using (Workbook workbook = new Workbook())
            {

                int sheetIndex = 0;

                list.ForEach((item) =>
                {
                    writeOneSheet(workbook, item.v1, item.v2, stream, shortformat, headerstyle, ref sheetIndex, saveFormat);
                });

                // When every list is empty no sheet is written, and the workbook is saved with its
                // single default sheet.
                workbook.Save(stream, saveFormat);
            }

        }


        /// <summary>
        /// 导出数据到一个SHEET页
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="list"></param>
        /// <param name="t"></param>
        /// <param name="stream"></param>
        /// <param name="dataFormart"></param>
        /// <param name="headStyle"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="saveFormat"></param>
        private static void writeOneSheet(Workbook workbook, List<object> list, Type t, Stream stream, string dataFormart
            , Style headStyle, ref int sheetIndex, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            // Writes list, whose items are of type t, into the workbook from position sheetIndex
            // onward, paging rows over sheets, and advances sheetIndex by the number of sheets
            // used. In Hashtable mode the list must hold at least the header map, since
            // list.First() is read.
            JqGridParams jqGridParams = new JqGridParams();
            List<string> colNames = new List<string>();
            Dictionary<string, int> hashKeyDic = new Dictionary<string, int>();

            if (list != null)
            {
                // Hashtable mode: the first element maps column keys to column indices. Headers
                // are the resource names of the keys ordered by index, and the map is then dropped
                // from the data rows.
                if (t == typeof(Hashtable))
                {
                    foreach (DictionaryEntry d in list.First() as Hashtable)
                    {
                        // Each header value must convert to an integer column index.
                        hashKeyDic.Add(d.Key.ToString(), Convert.ToInt32(d.Value));
                    }

                    colNames = hashKeyDic.OrderBy(m => m.Value).Select(m => CacheResources.GetResourceName(m.Key, true)).ToList();

                    list = list.Skip(1).ToList();
                }
                else
                {
                    colNames = JsonConvert.DeserializeObject<List<string>>(jqGridParams.GetColNames(t, false, (TemplateSet)null));
                }
            }

            int total = list.Count;
            //excel的最大限制为65535
            int maxNum = (saveFormat == SaveFormat.Excel97To2003 ? 60000 : 1000000);
            // Rows per sheet are 60000 for Excel97To2003 and 1000000 otherwise, and sheetCount is
            // the ceiling of total / maxNum. 130000 .xls rows give 2 remainder 10000, so 3 sheets
            // of 60000, 60000 and 10000. An empty list gives 0 sheets and leaves sheetIndex
            // unchanged.
            int sheetCount = total / maxNum;
            if (total % maxNum != 0) sheetCount++;

            string sheetNameStr = CacheResources.GetResourceName(t.FullName, true);

            int sheetNum = 0;
            // i is the sheet position in the workbook, while sheetNum is the page within this list
            // and picks the rows to skip.
            for (int i = sheetIndex; i < sheetIndex + sheetCount; i++)
            {
                List<object> currentList = list.Skip(sheetNum * maxNum).Take(maxNum).ToList();

                string sheetName = sheetNameStr;
                if (sheetCount > 1)
                {
                    // Paged sheets get "-" and i + 1 appended, where i is the workbook position,
                    // so a second list's pages continue the first list's numbering.
                    sheetName = sheetName + "-" + (i + 1).ToString();
                }
                // Position 0 is the workbook's default sheet and every later position is added
                // here, so pages are always added in position order.
                if (i > 0)
                {
                    workbook.Worksheets.Add();
                }


                Worksheet sheet = workbook.Worksheets[i];
                var Sheetname = SubSheetName(sheetName);
                // When the shortened name is already taken, "..." becomes "_" and a random number
                // from 1000 to 99998 is appended: a name cut to 20 characters plus "..." ends as
                // those 20 characters, "_" and, say, 4521.
                if (workbook.Worksheets.Select(x => x.Name).Contains(Sheetname))
                {
                    Random random = new Random(DateTime.Now.Millisecond);
                    Sheetname = Sheetname.Replace("...", "_") + random.Next(1000, 99999).ToString();
                }
                sheet.Name = Sheetname;

                //写列头
                for (int k = 0; k < colNames.Count; k++)
                {
                    sheet.Cells[0, k].PutValue(colNames[k]);
                    sheet.Cells[0, k].SetStyle(headStyle);
                }
                //普通单元格形式
                Style normalCellStyle = new Style();
                normalCellStyle.Pattern = BackgroundType.Solid;
                normalCellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                normalCellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;


                //设置第一行行高
                sheet.Cells.SetRowHeight(0, 20);

                if (currentList.Any())
                {
                    for (int xx = 0; xx < currentList.Count; xx++)
                    {
                        List<QtGridStandard.CellInfo> cellInfoList = new List<QtGridStandard.CellInfo>();
                        if (t == typeof(Hashtable))
                        {
                            cellInfoList = new List<QtGridStandard.CellInfo>();
                            Hashtable ht = currentList[xx] as Hashtable;
                            // A null or empty Hashtable row is skipped without writing, and since
                            // xx still advances, its sheet row stays blank.
                            if (ht == null || ht.Count == 0)
                            {
                                continue;
                            }

                            cellInfoList = GetHashtableValues(ht, hashKeyDic);
                        }
                        else
                        {
                            cellInfoList = GetCellInfoValue(t, currentList[xx], false, null, "", null, false).ToList();
                        }

                        sheet.Cells.SetRowHeight(xx + 1, 20);

                        decimal tempDecimal = decimal.Zero;
                        DateTime tempDateTime = DateTime.MinValue;
                        for (int yy = 0; yy < cellInfoList.Count; yy++)
                        {
                            sheet.Cells[xx + 1, yy].SetStyle(normalCellStyle);
                            switch (cellInfoList[yy].CType)
                            {
                                case QtGridStandard.CellType.DateTime:
                                    if (DateTime.TryParse(cellInfoList[yy].CValue.ToString(), out tempDateTime) && tempDateTime >= new DateTime(2001, 1, 1) && tempDateTime < new DateTime(2200, 1, 1))
                                    {
                                        Style theStyle = sheet.Cells[xx + 1, yy].GetStyle();
                                        theStyle.Custom = dataFormart;
                                        sheet.Cells[xx + 1, yy].SetStyle(theStyle);
                                        sheet.Cells[xx + 1, yy].PutValue(tempDateTime.ToString(dataFormart), true, false);
                                    }
                                    else
                                    {
                                        sheet.Cells[xx + 1, yy].PutValue(cellInfoList[yy].CValue);
                                    }
                                    break;
                                case QtGridStandard.CellType.String:
                                    sheet.Cells[xx + 1, yy].PutValue(cellInfoList[yy].CValue);
                                    break;
                                case QtGridStandard.CellType.Number:
                                    if (decimal.TryParse(cellInfoList[yy].CValue.ToString(), out tempDecimal))
                                    {
                                        sheet.Cells[xx + 1, yy].PutValue(tempDecimal);
                                        SetCommaStyle(sheet.Cells[xx + 1, yy], GetDecimalPlaces(tempDecimal));
                                    }
                                    else
                                    {
                                        sheet.Cells[xx + 1, yy].PutValue(cellInfoList[yy].CValue);
                                    }
                                    break;
                                default:
                                    sheet.Cells[xx + 1, yy].PutValue(cellInfoList[yy].CValue);
                                    break;
                            }
                        }
                    }
                }
                sheet.AutoFitColumns();
                sheetNum++;
            }

            // The shared position moves past every sheet this list used, so the next list starts
            // on a fresh sheet.
            sheetIndex = sheetIndex + sheetCount;
        }


        /// <summary>
        /// 动态反射获取导出的字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="t"></param>
        /// <param name="stream"></param>
        /// <param name="saveFormat"></param>
        /// <param name="sheetName"></param>
        /// <param name="sysId">可能会包含UDF字段</param>
        public static void WriteExportExcelByType<T>(List<T> list, Type t, Stream stream, SaveFormat saveFormat = SaveFormat.Excel97To2003, string sheetName = "", string sysId = "")
        {
            // Like writeOneSheet, but for one typed list with its own workbook, saved to stream.
            // When sysId is given in Hashtable mode, active UDF formats keyed by column index
            // change date display formats (COL_TYPE "20") and round numbers (COL_TYPE "10").
            Dictionary<int, UdfCls.Sys_FormatModel> dictionary = new Dictionary<int, UdfCls.Sys_FormatModel>();
            string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            Style headerstyle = new Style();
            headerstyle.ForegroundColor = Color.LightGreen;
            headerstyle.Pattern = BackgroundType.Solid;
            headerstyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            headerstyle.Borders[BorderType.TopBorder].Color = Color.Black;
            JqGridParams jqGridParams = new JqGridParams();
            List<string> colNames = new List<string>();

            Dictionary<string, int> hashKeyDic = new Dictionary<string, int>();
            if (list != null)
            {
                if (t == typeof(Hashtable))
                {
                    foreach (DictionaryEntry d in (object)list.First() as Hashtable)
                    {
                        string colName = d.Key.ToString();
                        int colIndex = Convert.ToInt32(d.Value);
                        hashKeyDic.Add(colName, colIndex);

                        // Formats are looked up by header key and kept only when IS_ACTIVE is "Y".
                        // The dictionary is keyed by the column index and read later by cell
                        // position latticeM, so the indices must be the 0-based column positions.
                        if (!string.IsNullOrEmpty(sysId) && !dictionary.ContainsKey(colIndex))
                        {
                            var udfFormat = UdfSysFormatSet.GetUdfSysFormatCache(sysId, colName);
                            if (udfFormat != null && udfFormat.IS_ACTIVE == "Y")
                            {
                                //只处理启用的数据
                                dictionary.Add(colIndex, udfFormat);
                            }

                        }

                    }

                    colNames = hashKeyDic.OrderBy(m => m.Value).Select(m => CacheResources.GetResourceName(m.Key, true)).ToList();

                    // The header map is removed so paging starts at the first real data row.
                    list = list.Skip(1).ToList();
                }
                else
                {
                    colNames = JsonConvert.DeserializeObject<List<string>>(jqGridParams.GetColNames(t, false, (TemplateSet)null));
                }
            }



            using (Workbook workbook = new Workbook())
            {



                int total = list.Count;
                //excel的最大限制为65535
                int maxNum = (saveFormat == SaveFormat.Excel97To2003 ? 60000 : 1000000);
                int sheetCount = total / maxNum;
                if (total % maxNum != 0) sheetCount++;

                // An empty sheetName falls back to the resource name for t's full name, and page
                // suffixes are added to it.
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = CacheResources.GetResourceName(t.FullName, true);
                }

                for (int i = 0; i < sheetCount; i++)
                {
                    List<T> currentList = list.Skip(i * maxNum).Take(maxNum).ToList();
                    string SheetNameNew = sheetName;
                    if (sheetCount > 1)
                    {
                        SheetNameNew = SheetNameNew + "-" + (i + 1).ToString();
                    }

                    // A new Workbook already has one sheet, so one is added for each later page.
                    if (i > 0)
                    {
                        workbook.Worksheets.Add();
                    }
                    Worksheet sheet = workbook.Worksheets[i];
                    sheet.Name = SubSheetName(SheetNameNew);

                    //写列头
                    for (int k = 0; k < colNames.Count; k++)
                    {
                        sheet.Cells[0, k].PutValue(colNames[k]);
                        sheet.Cells[0, k].SetStyle(headerstyle);
                    }
                    //普通单元格形式
                    Style normalCellStyle = new Style();
                    normalCellStyle.Pattern = BackgroundType.Solid;
                    normalCellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    normalCellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                    normalCellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    normalCellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;


                    //设置第一行行高
                    sheet.Cells.SetRowHeight(0, 20);

                    if (currentList.Any())
                    {
                        for (int latticeN = 0; latticeN < currentList.Count; latticeN++)
                        {



                            List<QtGridStandard.CellInfo> cellInfoList = new List<QtGridStandard.CellInfo>();
                            if (t == typeof(Hashtable))
                            {
                                cellInfoList = new List<QtGridStandard.CellInfo>();
                                Hashtable ht = (object)currentList[latticeN] as Hashtable;
                                if (ht == null || ht.Count == 0)
                                {
                                    continue;
                                }

                                cellInfoList = GetHashtableValues(ht, hashKeyDic);
                            }
                            else
                            {
                                cellInfoList = GetCellInfoValue(t, currentList[latticeN], false, null, "", null, false).ToList();
                            }








                            sheet.Cells.SetRowHeight(latticeN + 1, 20);
                            decimal tempDecimal = decimal.Zero;
                            DateTime tempDateTime = DateTime.MinValue;
                            for (int latticeM = 0; latticeM < cellInfoList.Count; latticeM++)
                            {
                                sheet.Cells[latticeN + 1, latticeM].SetStyle(normalCellStyle);
                                switch (cellInfoList[latticeM].CType)
                                {
                                    case QtGridStandard.CellType.DateTime:
                                        if (DateTime.TryParse(cellInfoList[latticeM].CValue.ToString(), out tempDateTime) && tempDateTime >= new DateTime(2001, 1, 1) && tempDateTime < new DateTime(2200, 1, 1))
                                        {
                                            Style theStyle = sheet.Cells[latticeN + 1, latticeM].GetStyle();

                                            // A date column with a COL_TYPE "20" format shows its
                                            // COL_FORMAT; all other date cells show the default
                                            // date format.
                                            if (dictionary.ContainsKey(latticeM) && dictionary[latticeM].COL_TYPE == "20")
                                            {
                                                theStyle.Custom = dictionary[latticeM].COL_FORMAT;
                                            }
                                            else
                                            {
                                                theStyle.Custom = shortformat;
                                            }
                                            sheet.Cells[latticeN + 1, latticeM].SetStyle(theStyle);


                                            sheet.Cells[latticeN + 1, latticeM].PutValue(tempDateTime.ToString(shortformat), true, false);
                                        }
                                        else
                                        {
                                            sheet.Cells[latticeN + 1, latticeM].PutValue(cellInfoList[latticeM].CValue);
                                        }
                                        break;
                                    case QtGridStandard.CellType.String:
                                        sheet.Cells[latticeN + 1, latticeM].PutValue(cellInfoList[latticeM].CValue);
                                        break;
                                    case QtGridStandard.CellType.Number:

                                        if (decimal.TryParse(cellInfoList[latticeM].CValue.ToString(), out tempDecimal))
                                        {
                                            //如果是数字类型并且在udf中，则设置小数点位数
                                            if (dictionary.ContainsKey(latticeM) && dictionary[latticeM].COL_TYPE == "10")
                                            {
                                                // A COL_TYPE "10" format holds a digit count in
                                                // COL_FORMAT. The value is rounded half away from
                                                // zero, so 2.345 with "2" becomes 2.35 and -2.345
                                                // becomes -2.35, and the comma style then shows two
                                                // decimals.
                                                tempDecimal = Math.Round(tempDecimal, int.Parse(dictionary[latticeM].COL_FORMAT), MidpointRounding.AwayFromZero);
                                            }

                                            sheet.Cells[latticeN + 1, latticeM].PutValue(tempDecimal);
                                            SetCommaStyle(sheet.Cells[latticeN + 1, latticeM], GetDecimalPlaces(tempDecimal));
                                        }
                                        else
                                        {
                                            sheet.Cells[latticeN + 1, latticeM].PutValue(cellInfoList[latticeM].CValue);
                                        }
                                        break;
                                    default:
                                        sheet.Cells[latticeN + 1, latticeM].PutValue(cellInfoList[latticeM].CValue);
                                        break;
                                }

                            }
                        }
                    }
                    sheet.AutoFitColumns();
                }
                workbook.Save(stream, saveFormat);
            }
        }

        /// <summary>
        /// Null, empty and names shorter than 30 characters are returned unchanged; longer ones
        /// become their first 20 characters plus "...", 23 characters in all. A name of exactly 30
        /// characters is therefore shortened too.
        /// </summary>
        private static string SubSheetName(string sheetNameEx)
        {

            if (string.IsNullOrEmpty(sheetNameEx) || sheetNameEx.Length < 30)
            {
                return sheetNameEx;
            }

            return sheetNameEx.Substring(0, 20) + "...";
        }
        /// <summary>
        /// Turns one Hashtable row into CellInfo entries in the column-index order given by dict,
        /// choosing each cell's type from its text. Every key in dict must be present in the row,
        /// since its value's ToString() is taken directly.
        /// </summary>
        public static List<QtGridStandard.CellInfo> GetHashtableValues(Hashtable hs, Dictionary<string, int> dict)
        {
            var dictKeyOrder = dict.OrderBy(m => m.Value).Select(m => m.Key).ToList();
            List<QtGridStandard.CellInfo> lt = new List<QtGridStandard.CellInfo>();
            foreach (var v in dictKeyOrder)
            {
                QtGridStandard.CellInfo c = new QtGridStandard.CellInfo()
                {
                    Name = v,
                    CValue = hs[v].ToString()

                };

                // Counting dots keeps values with exactly one '.', such as 12.5, from being typed
                // as dates even when they would parse as one.
                int cou = c.CValue.ToString().Count(x => x == '.');
                decimal tempDecimal = decimal.Zero;
                DateTime tempDateTime = DateTime.MinValue;
                bool isDateTime = DateTime.TryParse(c.CValue.ToString(), out tempDateTime) && tempDateTime >= new DateTime(2001, 1, 1) && tempDateTime < new DateTime(2200, 1, 1);

                // The checks run in order: date, then text for leading zeros, then number, then
                // text. So "0012" is text, "3.5" a number, and "1,200" and 12345678901 are text.
                if (cou != 1 && isDateTime)
                {
                    c.CType = QtGridStandard.CellType.DateTime;
                }
                else if (c.CValue.ToString().StartsWith("0") && !c.CValue.ToString().StartsWith("0."))
                {
                    c.CType = QtGridStandard.CellType.String;
                }
                else if (decimal.TryParse(c.CValue.ToString(), out tempDecimal)
                    && tempDecimal < 10000000000M
                    && !c.CValue.ToString().Contains(","))
                {
                    c.CType = QtGridStandard.CellType.Number;
                }
                else
                {
                    c.CType = QtGridStandard.CellType.String;
                }
                lt.Add(c);
            }
            return lt;
        }
        /// <summary>
        /// 生成返回错误的excel文件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string WriteErrorExcel(List<object> list, Type type)
        {
            // Builds the import-error workbook and returns its uploaded file path: types whose
            // full name contains the namespace fragment checked here go through the import
            // settings, all others through the DTO attributes.
            if (type.FullName.Contains("SCM.WMS7.DTO"))
            {
                return WriteErrorExcelBySetting(list, type);
            }

            return WriteErrorExcelByType(list, type);
        }

        /// <summary>
        /// 按DTO类型生成错误文件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type"></param>
        public static string WriteErrorExcelByType(List<object> list, Type type)
        {
            using (Workbook workbook = new Workbook())
            {
                // The default sheet is removed because BuildWorkBookByType adds its sheets by
                // name.
                workbook.Worksheets.Clear();



                // list items are failed DTOs, or List<object> pairs of DTO and error message; only
                // pairs get text in the error column.
                BuildWorkBookByType(type, workbook, list);

                string sheetName = CacheResources.GetResourceName(type.FullName, true) + "_Error";


                // The file is saved and uploaded inside this call, before the using block disposes
                // the workbook.
                return GetDownloadFilePathByWorkbook(workbook, sheetName);
            }
        }


        /// <summary>
        /// Saves the workbook as .xls under BaseDirectory/ImportError as a 32-hex-digit GUID
        /// followed by downloadName and ".xls", uploads it to the FTP temp folder, schedules the
        /// local copy for deletion after 60 seconds, and returns TempFilePath + "/" + the file
        /// name.
        /// </summary>
        public static string GetDownloadFilePathByWorkbook(Workbook workbook, string downloadName)
        {
            //文件
            var serverpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImportError");
            string excelName;
            string MapPath;

            try
            {
                if (!Directory.Exists(serverpath))
                {
                    Directory.CreateDirectory(serverpath);
                }
                excelName = string.Format("{0}{1}.xls", Guid.NewGuid().ToString("N"), downloadName);
                MapPath = Path.Combine(serverpath, excelName);
                workbook.Save(MapPath, SaveFormat.Excel97To2003);
            }
            catch (Exception ex)
            {
                // If creating the folder or saving fails, the exception message and stack trace go
                // into a GUID-named "Error.txt" in the same folder, and that file name is uploaded
                // and returned in place of the workbook.
                excelName = string.Format("{0}Error.txt", Guid.NewGuid().ToString("N"));
                MapPath = Path.Combine(serverpath, excelName);

                try
                {
                    using (FileStream fs = new FileStream(MapPath, FileMode.CreateNew, FileAccess.Write))
                    {
                        byte[] b = Encoding.UTF8.GetBytes(ex.Message + ex.StackTrace);
                        fs.Write(b, 0, b.Length);
                    }
                }
                catch
                {

                }
            }
            FtpInfo ftpInfo = FtpInfo.GetDefault();
            string newFilePath = AllevikFtp.TempFilePath;
            string newFileName = excelName;

            AllevikFtp.StaticUpload((ClientInfo)ftpInfo, MapPath, newFileName, newFilePath, true);

            // The local file is deleted by a timer 60 seconds later, after the upload call has
            // returned.
            DeleteFileAsyn(60, MapPath);

            return newFilePath + "/" + newFileName;
        }

        public static string WriteErrorExcelBySetting(List<object> list, Type type)
        {
            // typeName takes the "Ns.Type,Assembly" form that Type.GetType resolves, built from
            // the module file name without ".dll": type Ns.Dto in Lib.dll gives "Ns.Dto,Lib".
            string typeName = type.FullName + "," + type.Module.Name.Replace(".dll", "");

            List<QtImportSetting> qtImportSetting = Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetImportSetting(type.Name);

            // When an import template ID is current, only the settings of that template are kept.
            if (!string.IsNullOrEmpty(Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetImportTemplateID()))
            {
                qtImportSetting = qtImportSetting.Where(q => q.ImportTemplateID == Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetImportTemplateID()).ToList();
            }


            // With no settings left, the error file is built from the DTO attributes instead.
            if (qtImportSetting == null || qtImportSetting.Count == 0)
            { //使用属性来控制导入模板
                return WriteErrorExcelByType(list, type);
            }


            using (Workbook workbook = new Workbook())
            {
                workbook.Worksheets.Clear();
                BuildWorkBookBySetting(type, workbook, list, typeName, qtImportSetting);
                // The file name is a 32-hex-digit GUID, the type's resource name and "_Error.xls";
                // the file is saved under the web root with that name before being uploaded.
                string sheetName = Guid.NewGuid().ToString("N") + CacheResources.GetResourceName(type.FullName, true) + "_Error" + ".xls";
                var downloadPath = Framework.Core.StandardLib.InternalIOC.AllevikHttpContextFactory.Context.GetWebRootPath() + "/" + sheetName;
                workbook.Save(downloadPath, SaveFormat.Excel97To2003);

                FtpInfo ftpInfo = FtpInfo.GetDefault();
                string newFilePath = AllevikFtp.TempFilePath;
                string newFileName = sheetName;


                AllevikFtp.StaticUpload((ClientInfo)ftpInfo, downloadPath, newFileName, newFilePath, true);

                DeleteFileAsyn(60, downloadPath);

                var filePath = newFilePath + "/" + newFileName;
                DeleteFileAsyn(60, filePath);

                return filePath;
            }
        }

        /// <summary>
        /// JIT使用，普通输出使用另外的（list也不同）
        /// </summary>
        static void BuildWorkBookByType(Type type, Workbook workbook, System.Collections.IList list)
        {
            // Builds the error sheet for type from list: headers follow the DTO attributes, data
            // rows hold each item's property values, and a last column holds the error message.
            // Detail collections become extra sheets through recursion, with the children of all
            // rows gathered into one list.
            string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            //获取DTO所有字段属性，剔除重复项，创建子Sheet并写入基本信息
            PropertyInfo[] properties = ReflectionTool.GetPropertyInfosFromCache(type);
            string sheetname = CacheResources.GetResourceName(type.FullName, true);

            // Names over 30 characters are logged together with the type name and cut to their
            // first 30 characters.
            if (sheetname.Length > 30)
            {
                LogEx.LogInfo("type.FullName:" + type.FullName + ",sheetName:" + sheetname);
                sheetname = sheetname.Substring(0, 30);
            }

            workbook.Worksheets.Add(sheetname);

            //设置列格式为文本
            workbook.Worksheets[sheetname].Cells.ApplyStyle(new Aspose.Cells.Style() { Custom = "@" },
                new StyleFlag() { All = true, NumberFormat = false });


            Aspose.Cells.Style headerstyle = new Aspose.Cells.Style();
            headerstyle.ForegroundColor = System.Drawing.Color.LightGreen;
            headerstyle.Pattern = Aspose.Cells.BackgroundType.Solid;
            headerstyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            headerstyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;

            Aspose.Cells.Style nessaryCellStyle = new Aspose.Cells.Style();
            nessaryCellStyle.ForegroundColor = System.Drawing.Color.LightGreen;
            nessaryCellStyle.Pattern = Aspose.Cells.BackgroundType.Solid;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
            nessaryCellStyle.Font.Color = Color.Red;


            List<int> dictdeletenum = new List<int>();


            workbook.Worksheets[sheetname].Cells.SetRowHeight(0, 20);//设置第一行行高
            int j;
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];
                //明细
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                {
                    //如果有明细，则区分import标签,less的不生成明细的sheet
                    var notImportAttributeLess = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(property, "NotImportAttribute");
                    if (notImportAttributeLess == null)
                    {
                        // The child sheet is filled from a new List of the element type that
                        // collects the children of every row in row order; a row whose collection
                        // is missing adds nothing.
                        Type newType = property.PropertyType.GenericTypeArguments[0];

                        Type listtype = typeof(System.Collections.Generic.List<>);
                        System.Collections.IList newlist = Activator.CreateInstance(listtype.MakeGenericType(new Type[] { newType })) as System.Collections.IList;

                        foreach (object obj in list)
                        {
                            List<object> objs = obj as List<object>;

                            // Items may be the DTO itself or a pair whose element 0 is the DTO;
                            // element 0 is read in the pair case.
                            System.Collections.IList tlist = GetObjectPropertyValue(type, property.Name, objs == null ? obj : objs[0]) as System.Collections.IList;
                            if (tlist == null || tlist.ToString() == "")
                            {
                                continue;
                            }

                            foreach (object o in tlist)
                            {
                                if (newlist != null)
                                {
                                    newlist.Add(o);
                                }
                            }
                        }

                        // Children are passed as plain objects, so the child sheet's error column
                        // stays empty.
                        BuildWorkBookByType(newType, workbook, newlist);
                    }
                }
                else
                {
                    var notImportAttribute = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(property, "NotImportAttribute");
                    if (notImportAttribute != null)
                    {
                        // Columns here use the property index i directly rather than a compacted
                        // counter, so collection properties leave empty columns; only NotImport
                        // indices are recorded for deletion.
                        dictdeletenum.Add(i);
                        continue;
                    }
                    // Header precedence as in the template builder, but starting from the raw
                    // property name, with the resource lookup applied to the final choice.
                    string columnH = property.Name;
                    var dtoEditAttribute = ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(property);//excel中代列头自定义
                    if (dtoEditAttribute != null && !string.IsNullOrEmpty(dtoEditAttribute.Alias))
                    {
                        columnH = CacheResources.GetResourceName(dtoEditAttribute.Alias, true);
                    }
                    var dtoQueryAttribute = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(property);//excel中代列头自定义
                    if (dtoQueryAttribute != null && !string.IsNullOrEmpty(dtoQueryAttribute.Alias))
                    {
                        columnH = CacheResources.GetResourceName(dtoQueryAttribute.Alias, true);
                    }

                    columnH = CacheResources.GetResourceName(columnH, true);
                    workbook.Worksheets[sheetname].Cells.SetColumnWidth(i, columnH.Length * 2);
                    workbook.Worksheets[sheetname].Cells[0, i].PutValue(columnH);
                    //设置编辑样式和删除样式
                    workbook.Worksheets[sheetname].Cells[0, i].SetStyle(ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(property, "RequiredAttribute") != null ? nessaryCellStyle : headerstyle);
                    // k is the sheet row, so list item 0 is written to row 1.
                    int k = 1;
                    foreach (object oo in list)
                    {
                        List<object> oos = oo as List<object>;
                        object value = GetObjectPropertyValue(type, property.Name, oos == null ? oo : oos[0]);

                        Type typeValue = property.PropertyType;

                        // A ConvertValue property writes display names: the stored value is split
                        // on ASCII and full-width commas and each key is mapped, so "1,2" with 1→A
                        // and 2→B becomes "A,B". A single unknown key, as in "1,9", drops the
                        // mapping and the raw value is written.
                        var convertvalueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(property, "ConvertValueAttribute");

                        if (convertvalueAttribute != null)
                        {
                            var allValue = convertvalueAttribute.GetKeyNameDictionary();

                            string vnall = value.ToString();
                            string[] vall = string.IsNullOrEmpty(vnall) ? new string[0] : vnall.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                            string fullvalue = string.Empty;
                            foreach (string t in vall)
                            {
                                if (allValue.ContainsKey(t.ToString()))
                                {
                                    fullvalue = fullvalue + allValue[t.ToString()] + ",";
                                }
                                else
                                {
                                    fullvalue = string.Empty;
                                    break;
                                }
                            }


                            fullvalue = fullvalue.TrimEnd(',');

                            if (!string.IsNullOrEmpty(fullvalue))
                            {
                                workbook.Worksheets[sheetname].Cells[k, i].PutValue(fullvalue);
                            }
                            else
                            {
                                workbook.Worksheets[sheetname].Cells[k, i].PutValue(value);
                            }
                        }
                        else
                        {
                            if (typeValue == typeof(DateTime?) || typeValue == typeof(DateTime))
                            {

                                // Empty, null or DateTime.MinValue dates are written as an empty
                                // cell; other dates are reparsed and written as text in the
                                // default date format, with k advanced before continue skips the
                                // shared increment.
                                if (value == null || value.ToString() == DateTime.MinValue.ToString() || string.IsNullOrEmpty(value.ToString()))
                                {
                                    value = "";
                                }
                                else
                                {
                                    workbook.Worksheets[sheetname].Cells[k, i].PutValue(DateTime.Parse(value.ToString()).ToString(shortformat));
                                    k++;
                                    continue;
                                }
                            }

                            workbook.Worksheets[sheetname].Cells[k, i].PutValue(value);
                        }

                        k++;
                    }
                }
            }
            // The error column sits at index properties.Length, right of every property column,
            // before the NotImport deletions shift it left.
            j = 1;
            foreach (object oo in list)
            {
                List<object> oos = oo as List<object>;
                Cell cellstatus = workbook.Worksheets[sheetname].Cells[j, properties.Length];
                // Messages over 500 characters are cut to their first 500; plain DTO items get an
                // empty cell.
                cellstatus.PutValue(oos == null ? "" : oos[1].ToString().Length > 500 ? oos[1].ToString().Substring(0, 500) : oos[1]);
                j++;
            }
            foreach (int item in dictdeletenum.OrderByDescending(i => i))
            {
                workbook.Worksheets[sheetname].Cells.DeleteColumn(item);
            }
            SetColumnWithAuto(workbook.Worksheets[sheetname]);
        }

        /// <summary>
        /// 根据导入查询配置文件生成错误文件，JIT使用，普通输出使用另外的（list也不同）
        /// </summary>
        /// <param name="paraType"></param>
        /// <param name="workbook"></param>
        static void BuildWorkBookBySetting(Type paraType, Workbook workbook, System.Collections.IList paraslist, string typeName, List<QtImportSetting> qtImportSettingList)
        {
            // Builds the import-error workbook from settings: one sheet for the main type, or one
            // per sub type in multi-sheet mode. Rows are keyed by primary key, or by key fields
            // when no primary field is set, to match parents with detail rows. In single-sheet
            // mode each parent is repeated once per child so the two line up row by row.
            string shortformat = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            Dictionary<string, string> dicKey = new Dictionary<string, string>(); //关联key
            Dictionary<string, string> dicPrimaryKey = new Dictionary<string, string>();// 主键(非移仓单明细)
            string isPrimary = string.Empty;
            // multsheet is first read from the first setting as passed, then recomputed from the
            // number of planned sheets after the scan.
            string multsheet = qtImportSettingList[0].IsMultSheet; //false 没有明细
            List<QtImportSetting> sheetImportSeting = new List<QtImportSetting>();

            List<string> sheetType = new List<string>();
            qtImportSettingList = qtImportSettingList.OrderBy(s => s.ImportSeqNo).ToList();
            //第一个是多sheet标记,需要生成多子表
            for (int i = 0; i < qtImportSettingList.Count; i++)
            {


                // isPrimary takes the IsImport value of the last main-type primary field in
                // sequence order (main type meaning ImportType equals ImportSubType); "Y" clears
                // the key dictionary after the scan.
                if (qtImportSettingList[i].IsImportPrimaryField == "Y"
                    && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                {  //如果主键又需要导入
                    isPrimary = qtImportSettingList[i].IsImport;
                }


                // Primary fields of the main type, ImportFieldID to ImportFieldName, used to build
                // each row's key string.
                if (qtImportSettingList[i].IsImportPrimaryField == "Y" && !dicPrimaryKey.ContainsKey(qtImportSettingList[i].ImportFieldID)
                    && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)//主键同时需要导入，不增加非明细的主键
                {
                    dicPrimaryKey.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }

                if (qtImportSettingList[i].IsImportKeyField == "Y"
                    && qtImportSettingList[i].IsImport == "Y"
                    && !dicKey.ContainsKey(qtImportSettingList[i].ImportFieldID))
                {
                    dicKey.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }

                // Multi-sheet: one planned sheet per sub type, added when the sub type's first
                // setting in sequence order is imported, since sheetType records a sub type on its
                // first appearance either way.
                if (multsheet == "Y")
                {
                    if (!sheetType.Contains(qtImportSettingList[i].ImportSubType) && qtImportSettingList[i].IsImport == "Y")
                    {
                        QtImportSetting qt = new QtImportSetting();

                        qt.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qt.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        sheetImportSeting.Add(qt);
                    }
                }
                else
                {
                    // Single sheet: it takes the name and sub type of the first main-type setting.
                    if (sheetImportSeting.Count == 0 && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                    {//如果只有一个sheet则取主表的配置


                        QtImportSetting qt = new QtImportSetting();
                        qt.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qt.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        sheetImportSeting.Add(qt);
                    }
                }
                if (!sheetType.Contains(qtImportSettingList[i].ImportSubType))
                {
                    sheetType.Add(qtImportSettingList[i].ImportSubType);
                }
            }

            // With an imported primary field, key columns are not repeated on other sheets.
            if (isPrimary == "Y")  //如果主键需要导入
            {
                dicKey.Clear();
            }
            //多sheet页码判断,
            multsheet = sheetImportSeting.Count > 1 ? "Y" : "N";

            // newlist holds the rows for the main sheet; in single-sheet mode it is rebuilt with
            // each parent repeated once per child.
            System.Collections.IList newlist = new List<System.Collections.IList>();//去除导入类型的表

            // Parents repeated once per child for the main-type columns in multi-sheet mode,
            // filled only when no primary field is imported.
            System.Collections.IList newlistDetail = new List<System.Collections.IList>();//去除导入类型的表


            // Maps each key string to its original row item; two rows with the same key make Add
            // throw.
            Dictionary<string, object> dicParaslist = new Dictionary<string, object>();//查询出的所有主Dictionary
            // Maps each key string to the parent repeated once per row it occupies; in multi-sheet
            // mode each key starts with the row itself.
            Dictionary<string, System.Collections.Generic.List<object>> dicAllParaslist = new Dictionary<string, System.Collections.Generic.List<object>>();//查询出的所有主Dictionary
            // Maps a sub type name to single child objects, aligned with the parent rows.
            Dictionary<string, System.Collections.Generic.List<object>> dicAllParaslistDetail = new Dictionary<string, System.Collections.Generic.List<object>>();//查询出的所有详细项



            // Maps an element type name to all collection children, used for the sub-type sheets.
            Dictionary<string, System.Collections.IList> dicAllParaslistDetails = new Dictionary<string, System.Collections.IList>();//查询出的所有详细项外面的sheet


            foreach (object oo in paraslist)
            {
                List<object> oos = oo as List<object>;
                // The key string is the first entry from GetPrimaryKeyListBySetting when primary
                // fields are set, otherwise from GetKeyListBySetting with the key fields; each row
                // must be a pair, since element 0 is read directly.
                string pkstr = dicPrimaryKey.Count > 0 ? Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(oos[0], paraType, "STRING", dicPrimaryKey)[0]:
                    Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetKeyListBySetting(oos[0], paraType, "STRING", dicKey)[0];


                dicParaslist.Add(pkstr, oo);
                newlist.Add(oo);
                if (multsheet == "Y")
                {
                    dicAllParaslist.Add(pkstr, new System.Collections.Generic.List<object>() { oo });
                }
            }


            PropertyInfo[] properties = ReflectionTool.GetPropertyInfosFromCache(paraType);
            // This first pass handles collection properties whose element type name equals a sub
            // type; the second pass below handles single child objects and relies on the
            // dicAllParaslist built here.
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];
                foreach (string item in sheetType)
                {
                    if ((property.PropertyType.IsGenericType ? property.PropertyType.GenericTypeArguments[0] : property.PropertyType).Name == item)
                    {
                        Type newType = Type.GetType(typeName.Replace(paraType.Name, item));
                        PropertyInfo[] properties2 = ReflectionTool.GetPropertyInfosFromCache(newType);

                        #region 集合明细
                        if (property.PropertyType.IsGenericType)
                        {
                            Dictionary<string, System.Collections.IList> dic1 = new Dictionary<string, System.Collections.IList>();

                            Type listtype = typeof(System.Collections.Generic.List<>);
                            Type finalType = listtype.MakeGenericType(new Type[] { newType });

                            // ilist gathers all children, and dic1 groups them by their own key
                            // string, which must equal a parent's key for the dicParaslist lookups
                            // below.
                            System.Collections.IList ilist = Activator.CreateInstance(finalType) as System.Collections.IList;

                            foreach (object obj in paraslist)
                            {
                                List<object> objs = obj as List<object>;

                                System.Collections.IList tlist = GetObjectPropertyValue(paraType, property.Name, objs[0]) as System.Collections.IList;
                                if (tlist == null || tlist.ToString() == "")
                                {
                                    continue;
                                }

                                foreach (object o in tlist)
                                {
                                    if (ilist != null)
                                    {
                                        ilist.Add(o);


                                        string pkstr = dicPrimaryKey.Count > 0 ? Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(o, newType, "STRING", dicPrimaryKey)[0]:
                                         Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetKeyListBySetting(o, newType, "STRING", dicKey)[0];

                                        if (!dic1.ContainsKey(pkstr))
                                        {
                                            System.Collections.IList l = Activator.CreateInstance(finalType) as System.Collections.IList;
                                            l.Add(o);
                                            dic1.Add(pkstr, l);
                                        }
                                        else
                                        {
                                            dic1[pkstr].Add(o);
                                        }
                                    }
                                }
                            }
                            dicAllParaslistDetails.Add(newType.Name, ilist);

                            if (multsheet != "Y")
                            {
                                // In single-sheet mode newlist is rebuilt so each parent appears
                                // once per child: parent P1 with two children and P2 with one give
                                // [P1, P1, P2], matching the child rows written beside them.
                                newlist.Clear();
                            }

                            foreach (KeyValuePair<string, System.Collections.IList> kv in dic1)
                            {
                                int num = kv.Value.Count;
                                string key = kv.Key;
                                for (int j = 0; j < num; j++)
                                {
                                    if (multsheet != "Y")
                                    {
                                        newlist.Add(dicParaslist[key]);
                                    }
                                    else
                                    {
                                        if (isPrimary != "Y")
                                            newlistDetail.Add(dicParaslist[key]);
                                    }
                                    if (dicAllParaslist.ContainsKey(key))
                                    {
                                        dicAllParaslist[key].Add(dicParaslist[key]);
                                    }
                                    else
                                    {
                                        dicAllParaslist.Add(key, new System.Collections.Generic.List<object>() { dicParaslist[key] });
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }

            for (int i = 0; i < properties.Length; i++)
            { //对象匹配
                PropertyInfo property = properties[i];
                foreach (string item in sheetType)
                {
                    if ((property.PropertyType.IsGenericType ? property.PropertyType.GenericTypeArguments[0] : property.PropertyType).Name == item)
                    {
                        Type newType = Type.GetType(typeName.Replace(paraType.Name, item));
                        PropertyInfo[] properties2 = ReflectionTool.GetPropertyInfosFromCache(newType);
                        // Non-collection sub type: each parent's child object, when present, is
                        // keyed by its own primary key string.
                        if (!property.PropertyType.IsGenericType)
                        {
                            #region 非集合对象
                            Dictionary<string, object> dic1 = new Dictionary<string, object>();
                            System.Collections.Generic.List<object> ob = new System.Collections.Generic.List<object>();
                            //当匹配到的字段是不是list类型的时候子类型
                            foreach (object obj in paraslist)
                            {

                                List<object> objs = obj as List<object>;

                                object ovalue = GetObjectPropertyValue(paraType, property.Name, objs[0]);
                                if (ovalue != null && ovalue.ToString() != "")
                                {


                                    string pkstr = Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(ovalue, newType, "STRING", dicPrimaryKey)[0];
                                    ob.Add(ovalue);
                                    dic1.Add(pkstr, ovalue);
                                }
                            }
                            // Single sheet: the child list follows dicAllParaslist with one entry
                            // per parent row occurrence and null where a parent has no child
                            // object, so child columns stay aligned with the parent rows.
                            if (multsheet != "Y")
                            {
                                foreach (KeyValuePair<string, System.Collections.Generic.List<object>> kv in dicAllParaslist)
                                {
                                    int num = kv.Value.Count;
                                    string key = kv.Key;
                                    for (int j = 0; j < num; j++)
                                    {
                                        // A parent without this child object gets empty cells.
                                        dic1.TryGetValue(key, out object detail);
                                        if (dicAllParaslistDetail.ContainsKey(item))
                                        {
                                            dicAllParaslistDetail[item].Add(detail);
                                        }
                                        else
                                        {
                                            dicAllParaslistDetail.Add(item, new System.Collections.Generic.List<object>() { detail });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Multi-sheet: the child sheet lists only the child objects that
                                // are present.
                                dicAllParaslistDetail.Add(item, ob);
                            }
                            #endregion
                        }
                    }
                }
            }

            foreach (QtImportSetting importItem in sheetImportSeting)
            {
                string sheetname = string.IsNullOrEmpty(importItem.ImportSheetName) ? CacheResources.GetResourceName(paraType.FullName, true) : importItem.ImportSheetName;
                workbook.Worksheets.Add(sheetname);

                //设置列格式为文本
                workbook.Worksheets[sheetname].Cells.ApplyStyle(new Aspose.Cells.Style() { Custom = "@" },
                    new StyleFlag() { All = true, NumberFormat = false });


                Aspose.Cells.Style headerstyle = new Aspose.Cells.Style();
                headerstyle.ForegroundColor = System.Drawing.Color.LightGreen;
                headerstyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                headerstyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                headerstyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;

                Aspose.Cells.Style nessaryCellStyle = new Aspose.Cells.Style();
                nessaryCellStyle.ForegroundColor = System.Drawing.Color.LightGreen;
                nessaryCellStyle.Pattern = Aspose.Cells.BackgroundType.Solid;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                nessaryCellStyle.Font.Color = Color.Red;


                List<int> dictdeletenum = new List<int>();


                workbook.Worksheets[sheetname].Cells.SetRowHeight(0, 20);//设置第一行行高

                // total is the row count this sheet should have; for main-type columns it decides
                // between newlist, when the counts match, and newlistDetail.
                int total = newlist.Count;
                if (multsheet == "Y")
                {
                    if (dicAllParaslistDetail.ContainsKey(importItem.ImportSubType))
                    {
                        total = dicAllParaslistDetail[importItem.ImportSubType].Count;
                    }
                    else if (dicAllParaslistDetails.ContainsKey(importItem.ImportSubType))
                    {
                        total = dicAllParaslistDetails[importItem.ImportSubType].Count;
                    }
                }


                List<string> fieldList = new List<string>();
                #region  针对item匹配properties


                int j = 0;
                for (int i = 0; i < qtImportSettingList.Count; i++)
                {
                    var iimportItem = qtImportSettingList[i];

                    if (qtImportSettingList[0].IsMultSheet == "Y" && iimportItem.ImportSubType != importItem.ImportSubType
                        && (dicKey.Count <= 0 || !dicKey.ContainsKey(iimportItem.ImportFieldID)))
                    {
                        continue;
                    }

                    if (iimportItem.IsImport != "Y")
                    {
                        continue;
                    }

                    if (fieldList.Contains(iimportItem.ImportFieldID))
                    {
                        continue;
                    }
                    fieldList.Add(iimportItem.ImportFieldID);
                    Type newType2 = Type.GetType(typeName.Replace(paraType.Name, iimportItem.ImportSubType));
                    PropertyInfo[] newType2Properties = ReflectionTool.GetPropertyInfosFromCache(newType2);//一个或多个子表不能重复
                    for (int k = 0; k < newType2Properties.Length; k++)
                    {
                        var pt = newType2Properties[k];

                        if (pt.Name != iimportItem.ImportFieldID)
                        {
                            continue;
                        }
                        else
                        {
                            var notImportAttribute = ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(pt, "NotImportAttribute");
                            if (notImportAttribute != null)
                            {
                                dictdeletenum.Add(k);
                                continue;
                            }
                        }

                        System.Collections.IList nlist = new List<System.Collections.IList>();
                        // Row source per column: main-type fields read newlist or newlistDetail,
                        // single child objects read dicAllParaslistDetail and collection children
                        // read dicAllParaslistDetails. A type in none of these gets an empty list,
                        // so only its header is written.
                        if (newType2.Name == paraType.Name)
                        {
                            if (total == newlist.Count)
                            {
                                nlist = newlist;
                            }
                            else
                            {
                                nlist = newlistDetail;
                            }
                        }
                        else if (dicAllParaslistDetail.ContainsKey(newType2.Name))
                        {
                            nlist = dicAllParaslistDetail[newType2.Name];
                        }
                        else if (dicAllParaslistDetails.ContainsKey(newType2.Name))
                        {
                            nlist = dicAllParaslistDetails[newType2.Name];
                        }

                        string columnH = iimportItem.ImportFieldName;

                        string proType = pt.PropertyType.ToString();
                        string columnT = GetColumnTypeName(pt, newType2);



                        CommentCollection comments = workbook.Worksheets[sheetname].Comments;
                        int commentIndex = comments.Add(0, j);
                        Comment comment = comments[commentIndex];
                        comment.Note = columnT;
                        workbook.Worksheets[sheetname].Cells.SetColumnWidth(j, columnH.Length * 2);
                        workbook.Worksheets[sheetname].Cells[0, j].PutValue(columnH);
                        //设置编辑样式和删除样式
                        workbook.Worksheets[sheetname].Cells[0, j].SetStyle(iimportItem.IsImportMust == "Y" ? nessaryCellStyle : headerstyle);

                        #region 写入数据行
                        int rowIndex = 1;
                        foreach (object oo in nlist)
                        {
                            List<object> oos = oo as List<object>;
                            string value = string.Empty;
                            if (newType2.Name == paraType.Name || dicAllParaslistDetail.ContainsKey(newType2.Name))
                            {
                                value = GetObjectPropertyValue(newType2, pt.Name, oos == null ? oo : oos[0]).ToString();
                            }
                            else if (dicAllParaslistDetails.ContainsKey(newType2.Name))
                            {
                                // On a child sheet of a multi-sheet workbook a linking key column
                                // reads the parent's value: the child's primary-key string finds
                                // the parent row in dicParaslist.
                                if (workbook.Worksheets.Count > 1 && dicKey.Count > 0 && dicKey.ContainsKey(iimportItem.ImportFieldID))
                                {
                                    //关联字段取主表的值
                                    Type detailType = Type.GetType(typeName.Replace(paraType.Name, newType2.Name));
                                    string pkstr = Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(oos == null ? oo : oos[0], detailType, "STRING", dicPrimaryKey)[0];
                                    value = GetObjectPropertyValue(paraType, pt.Name, (dicParaslist[pkstr] as List<object>)[0]).ToString();
                                }
                                else
                                {
                                    value = GetObjectPropertyValue(newType2, pt.Name, oos == null ? oo : oos[0]).ToString();
                                }
                            }

                            Type typeValue = pt.PropertyType;

                            var convertvalueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(pt, "ConvertValueAttribute");

                            if (convertvalueAttribute != null)
                            {
                                var allValue = convertvalueAttribute.GetKeyNameDictionary();

                                string vnall = value.ToString();
                                string[] vall = string.IsNullOrEmpty(vnall) ? new string[0] : vnall.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                                string fullvalue = string.Empty;
                                foreach (string t in vall)
                                {
                                    if (allValue.ContainsKey(t))
                                    {
                                        fullvalue = fullvalue + allValue[t] + ",";
                                    }
                                    else
                                    {
                                        fullvalue = string.Empty;
                                        break;
                                    }
                                }

                                fullvalue = fullvalue.TrimEnd(',');

                                if (!string.IsNullOrEmpty(fullvalue))
                                {
                                    workbook.Worksheets[sheetname].Cells[rowIndex, j].PutValue(fullvalue);
                                }
                                else
                                {
                                    workbook.Worksheets[sheetname].Cells[rowIndex, j].PutValue(value);
                                }
                            }
                            else
                            {
                                if (typeValue == typeof(DateTime?) || typeValue == typeof(DateTime))
                                {
                                    if (value == null || value.ToString() == DateTime.MinValue.ToString() || string.IsNullOrEmpty(value.ToString()))
                                    {
                                        value = "";
                                    }
                                    else
                                    {
                                        workbook.Worksheets[sheetname].Cells[rowIndex, j].PutValue(DateTime.Parse(value.ToString()).ToString(shortformat));
                                        rowIndex++;
                                        continue;
                                    }
                                }

                                workbook.Worksheets[sheetname].Cells[rowIndex, j].PutValue(value);
                            }

                            rowIndex++;
                        }
                        #endregion

                        j++;
                        break;
                    }
                }
                #endregion

                // The error message column is added only when the workbook has a single sheet. It
                // is placed right after the last written column.
                if (workbook.Worksheets.Count == 1)
                {
                    //写入错误信息列
                    int rowIndex = 1;
                    // Worksheets.Count counts the sheets added so far, so it is 1 while the first
                    // sheet is built. Messages go in column j, right of the last written column,
                    // one per newlist row.
                    foreach (object oo in newlist)
                    {
                        List<object> oos = oo as List<object>;
                        // Plain DTO items give an empty cell; pairs give element 1, the message.
                        workbook.Worksheets[sheetname].Cells[rowIndex, j].PutValue(oos == null ? "" : oos[1]);
                        rowIndex++;
                    }
                }
                SetColumnWithAuto(workbook.Worksheets[sheetname]);

            }
        }

        /// <summary>
        /// Reads a public property by name through reflection. A missing property, a null obj and a
        /// null value all give string.Empty, so callers can call ToString() on the result without
        /// null checks.
        /// </summary>
        internal static object GetObjectPropertyValue(Type type, string propertyname, object obj)
        {
            PropertyInfo pro = type.GetProperty(propertyname);
            // A missing child object (null) reads as empty, like a missing property.
            if (pro == null || obj == null)
            {
                return string.Empty;
            }
            object objvalue = pro.GetValue(obj, null);
            if (objvalue == null)
            {
                return string.Empty;
            }
            return objvalue;
        }

        /// <summary>
        /// 运行put后删除文件
        /// </summary>
        private static void DeleteFileAsyn(double delaySencods, string fileFullPath)
        {
            // Starts a MyTimer with the delay in milliseconds (60 seconds gives 60000) and its
            // DeleteFileDelegate callback; filePath is set before Start so the callback has the
            // path when the timer fires.
            MyTimer myTimer = new MyTimer(
                delaySencods * 1000,
                MyTimer.DeleteFileDelegate);
            myTimer.filePath = fileFullPath;
            myTimer.Start();
        }

        /// <summary>
        /// Accepts plain decimal text only: an optional minus sign, an integer part that is 0 or
        /// has no leading zero, and an optional fraction. "12", "-0.5" and "0.0" pass; "007", ".5",
        /// "1e3" and "1,200" fail.
        /// </summary>
        public static bool IsValidNumberAndTryParse(string input, out decimal result)
        {
            result = default(decimal);
            // 正则表达式验证是否为数字
            string pattern = @"^-?(0|([1-9]\d*))(\.\d+)?$";
            if (!Regex.IsMatch(input, pattern))
            {
                return false;
            }

            // 小数部分以0结尾的不按数字处理
            if (input.Contains('.'))
            {
                // Fractions ending in 0 with more than one digit are rejected, so "1.50" and
                // "2.00" are kept as text by the caller, while a one-digit fraction such as "3.0"
                // passes.
                string decimalPart = input.Split('.')[1];
                if (decimalPart.EndsWith("0") && decimalPart.Length > 1) {
                    return false;
                }
            }
            // 尝试转换并检查是否超过上限
            if (!decimal.TryParse(input, out result))
            {
                return false;
            }
            // Values above 10,000,000,000 are rejected, so long digit strings such as 12345678901
            // stay text; result still holds the parsed value when false is returned here.
            if (result > 10000000000M)
            {
                return false;
            }

            return true;
        }
    }
}
