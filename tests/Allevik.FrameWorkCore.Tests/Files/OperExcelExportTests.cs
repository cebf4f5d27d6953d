/*
 * Checks OperExcel from end to end. Typed lists and settings lists are written with column order,
 * number formats and date formats. Hashtable rows and DataTables pick up the per-tenant column
 * formats from UdfSysFormatSet. DataSets are written to files and to download streams, and large
 * tables are split over several sheets. Workbooks are read back into a DataSet or a merged
 * DataTable. The results are checked through NPOI and Book. Table and Fill build small inputs
 * whose cell positions the assertions depend on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.Tests.Files.SCM.WMS7.DTO;
using Allevik.FrameWorkCore.WebUI.UDF;
using Aspose.Cells;
using NPOI.SS.UserModel;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    [Collection("host")]
    public class OperExcelExportTests
    {
        /// <summary>
        /// A new tenant id for each test instance keeps the cached format settings of one test from
        /// reaching another.
        /// </summary>
        private readonly string ttid = "TF" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public OperExcelExportTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        [Fact]
        public void WriteExportExcelByType_writes_visible_grid_columns_with_date_and_number_formats()
        {
            // The comma-style setting is what makes the Amount format start with a thousands
            // separator, "#,##0.0".
            Book.Login(ttid, new QtFormatSetting { IsShowDecimalByCommaStyle = true });
            var list = new List<ExportOrder>
            {
                new ExportOrder { OrderNo = "A-1", Secret = "s1", Created = new DateTime(2024, 3, 5, 14, 30, 0), Amount = 12.34m },
                new ExportOrder { OrderNo = "A-2", Secret = "s2", Created = new DateTime(2024, 12, 31, 8, 0, 0), Amount = 1234.5m },
            };
            var ms = new MemoryStream();

            // For a plain typed list the returned file name is expected to be empty.
            OperExcel.WriteExportExcelByType(list, ms, out string fileName);

            var book = Book.Open(ms);
            Assert.Equal(1, book.NumberOfSheets);
            var sheet = book.GetSheetAt(0);
            Assert.Equal(new[] { "Order No", "Created", "Amount" }, Book.Row(sheet, 0));
            Assert.Equal("A-2", Book.Text(sheet, 2, 0));
            var created = sheet.GetRow(1).GetCell(1);
            Assert.True(DateUtil.IsCellDateFormatted(created));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), created.DateCellValue);
            // With no column format cached, a DateTime property gets the default yyyy-MM-dd HH:mm.
            Assert.Equal("yyyy-MM-dd HH:mm", created.CellStyle.GetDataFormatString());
            var amount = sheet.GetRow(2).GetCell(2);
            Assert.Equal(CellType.Numeric, amount.CellType);
            Assert.Equal(1234.5, amount.NumericCellValue);
            Assert.StartsWith("#,##0.0", amount.CellStyle.GetDataFormatString());
            Assert.Equal("", fileName);
        }

        [Fact]
        public void WriteExportExcelBySetting_orders_columns_by_sequence_and_shortens_a_long_sheet_name()
        {
            Book.Login(ttid);
            var settings = StandardToolFactory.ToolInstanst.GetImportSetting("ImpOrder");
            // Each setting gets the same 35-character sheet name, and the list is reversed. This
            // shows that columns follow the settings' sequence, not their list order.
            settings.ForEach(s => s.ImportSheetName = "Inbound orders waiting for approval");
            settings.Reverse();
            var ms = new MemoryStream();

            OperExcel.WriteExportExcelBySetting(new List<ImpOrder> { new ImpOrder { OrderNo = "B-7", Qty = 3.5m, Remark = "fragile" } }, ms, settings);

            var sheet = Book.Open(ms).GetSheetAt(0);
            // The expected name is the first 20 characters followed by "...".
            Assert.Equal("Inbound orders waiti...", sheet.SheetName);
            // Order Date is a header even though the row sets no date.
            Assert.Equal(new[] { "Order No", "Order Date", "Quantity", "Remark" }, Book.Row(sheet, 0));
            Assert.Equal("B-7", Book.Text(sheet, 1, 0));
            Assert.Equal(3.5, sheet.GetRow(1).GetCell(2).NumericCellValue);
            Assert.Equal("fragile", Book.Text(sheet, 1, 3));
        }

        [Fact]
        public void WriteExportExcelByType_from_hashtables_applies_active_column_formats_on_a_single_sheet()
        {
            Book.Login(ttid);
            // COL_TYPE 20 gives Shipped a date format. COL_TYPE 10 with COL_FORMAT "1" gives
            // Amount one decimal place, so "12.36" is expected to be stored as 12.4.
            UdfSysFormatSet.SetUdfSysFormatInCache(ttid, new Sys_FormatModel { SYS_ID = "ALLEVIK", FORMAT_COLUMN_NAME = "Shipped", COL_TYPE = "20", COL_FORMAT = "yyyy/MM/dd", IS_ACTIVE = "Y" });
            UdfSysFormatSet.SetUdfSysFormatInCache(ttid, new Sys_FormatModel { SYS_ID = "ALLEVIK", FORMAT_COLUMN_NAME = "Amount", COL_TYPE = "10", COL_FORMAT = "1", IS_ACTIVE = "Y" });
            var rows = new List<System.Collections.Hashtable>
            {
                new System.Collections.Hashtable { { "Shipped", 0 }, { "Amount", 1 }, { "Code", 2 } },
                new System.Collections.Hashtable { { "Shipped", "2024-03-05 14:30" }, { "Amount", "12.36" }, { "Code", "0012" } },
            };
            var ms = new MemoryStream();

            // The sheet name "Stock" and the system id "ALLEVIK" are passed in. The system id
            // matches SYS_ID in the cached formats above.
            OperExcel.WriteExportExcelByType(rows, typeof(System.Collections.Hashtable), ms, SaveFormat.Excel97To2003, "Stock", "ALLEVIK");

            var book = Book.Open(ms);
            Assert.Equal(1, book.NumberOfSheets);
            var sheet = book.GetSheet("Stock");
            Assert.Equal(new[] { "Shipped", "Amount", "Code" }, Book.Row(sheet, 0));
            Assert.Equal("yyyy/MM/dd", sheet.GetRow(1).GetCell(0).CellStyle.GetDataFormatString());
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), sheet.GetRow(1).GetCell(0).DateCellValue);
            Assert.Equal(12.4, sheet.GetRow(1).GetCell(1).NumericCellValue);
            // "0012" keeps its leading zeros, so Code is written as text and not parsed as a
            // number.
            Assert.Equal("0012", Book.Text(sheet, 1, 2));
        }

        [Fact]
        public void WriteExportExcelByType_for_several_types_writes_a_sheet_per_type()
        {
            Book.Login(ttid);
            var list = new List<Allevik.FrameWorkCore.Utility.ComboxClass<List<object>, Type>>
            {
                new Allevik.FrameWorkCore.Utility.ComboxClass<List<object>, Type> { v1 = new List<object> { new ExportOrder { OrderNo = "A-1", Amount = 2m } }, v2 = typeof(ExportOrder) },
                new Allevik.FrameWorkCore.Utility.ComboxClass<List<object>, Type> { v1 = new List<object> { new ImportCustomer { Code = "C1" } }, v2 = typeof(ImportCustomer) },
            };
            var ms = new MemoryStream();

            OperExcel.WriteExportExcelByType(list, ms);

            var book = Book.Open(ms);
            Assert.Equal(2, book.NumberOfSheets);
            Assert.Equal(new[] { "Order No", "Created", "Amount" }, Book.Row(book.GetSheetAt(0), 0));
            Assert.Equal("A-1", Book.Text(book.GetSheetAt(0), 1, 0));
            Assert.Equal("C1", Book.Text(book.GetSheetAt(1), 1, Array.IndexOf(Book.Row(book.GetSheetAt(1), 0), "Code")));
        }

        [Fact]
        public void WriteExcelFromDataTable_uses_a_column_date_format_for_that_column_only()
        {
            Book.Login(ttid);
            // This format has no IS_ACTIVE value, yet it is expected to apply to Shipped. Created
            // keeps the default date format.
            UdfSysFormatSet.SetUdfSysFormatInCache(ttid, new Sys_FormatModel { SYS_ID = "ALLEVIK", FORMAT_COLUMN_NAME = "Shipped", COL_FORMAT = "yyyy/MM/dd", COL_TYPE = "20" });
            var dt = new DataTable("Shipments");
            dt.Columns.Add("Shipped", typeof(DateTime));
            dt.Columns.Add("Created", typeof(DateTime));
            dt.Columns.Add("Qty", typeof(decimal));
            dt.Columns.Add("Code", typeof(string));
            dt.Rows.Add(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7, 9, 15, 0), 42.5m, "0012");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");

            OperExcel.WriteExcelFromDataTable(dt, path, out string fileName);

            var sheet = Book.Open(File.ReadAllBytes(path)).GetSheetAt(0);
            Assert.Equal(new[] { "Shipped", "Created", "Qty", "Code" }, Book.Row(sheet, 0));
            Assert.Equal("yyyy/MM/dd", sheet.GetRow(1).GetCell(0).CellStyle.GetDataFormatString());
            Assert.Equal(new DateTime(2024, 5, 6), sheet.GetRow(1).GetCell(0).DateCellValue);
            Assert.Equal("yyyy-MM-dd HH:mm", sheet.GetRow(1).GetCell(1).CellStyle.GetDataFormatString());
            Assert.Equal(new DateTime(2024, 5, 7, 9, 15, 0), sheet.GetRow(1).GetCell(1).DateCellValue);
            Assert.Equal(42.5, sheet.GetRow(1).GetCell(2).NumericCellValue);
            // The string column stays a string cell even though it looks numeric.
            Assert.Equal(CellType.String, sheet.GetRow(1).GetCell(3).CellType);
            Assert.Equal("0012", Book.Text(sheet, 1, 3));
        }

        [Fact]
        public void WriteExcelFromDataSet_writes_one_sheet_per_table_and_rejects_too_many_rows_for_xls()
        {
            var ds = new DataSet();
            ds.Tables.Add(Table("Orders", "No", "A-1", "A-2"));
            ds.Tables.Add(Table("Lines", "Sku", "S-9"));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

            // Each table becomes a sheet named after it, in DataSet order. Table's Value column
            // holds the 1-based row position, so A-2 pairs with 2.
            OperExcel.WriteExcelFromDataSet(ds, path, SaveFormat.Xlsx);

            var book = Book.Open(File.ReadAllBytes(path));
            Assert.Equal(new[] { "Orders", "Lines" }, Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
            Assert.Equal(new[] { "No", "Value" }, Book.Row(book.GetSheetAt(0), 0));
            Assert.Equal(new[] { "A-2", "2" }, Book.Row(book.GetSheetAt(0), 2));
            Assert.Equal(new[] { "S-9", "1" }, Book.Row(book.GetSheetAt(1), 1));

            var big = new DataSet();
            // A header plus 65536 rows does not fit the 65536-row limit of .xls. With the format
            // argument left out, the write is expected to throw.
            big.Tables.Add(Table("Big", "No", Enumerable.Range(0, 65536).Select(i => "x").ToArray()));
            Assert.ThrowsAny<Exception>(() => OperExcel.WriteExcelFromDataSet(big, path));
        }

        [Fact]
        public void ExportDataSetForHttpDownload_writes_each_table_as_text_on_its_own_sheet()
        {
            var ds = new DataSet();
            ds.Tables.Add(Table("Orders", "No", "A-1"));
            ds.Tables.Add(Table("Lines", "Sku", "S-9", "S-10"));
            var ms = new MemoryStream();

            // The download writer turns every value into text, so the int 2 comes back as the
            // string "2".
            OperExcel.ExportDataSetForHttpDownload(ds, "orders", ms);

            var book = Book.Open(ms);
            Assert.Equal(2, book.NumberOfSheets);
            Assert.Equal("Lines", book.GetSheetName(1));
            Assert.Equal(new[] { "Sku", "Value" }, Book.Row(book.GetSheetAt(1), 0));
            var value = book.GetSheetAt(1).GetRow(2).GetCell(1);
            Assert.Equal(CellType.String, value.CellType);
            Assert.Equal("2", value.StringCellValue);
        }

        [Fact]
        public void ExportDataTableForHttpDownload_splits_rows_over_sheets_of_65535()
        {
            // 65540 rows are split into 65535 data rows per sheet, each under its own header.
            // Sheet Big-0 holds n0..n65534 in rows 1..65535. Sheet Big-1 holds n65535..n65539 in
            // rows 1..5.
            var dt = Table("Big", "No", Enumerable.Range(0, 65540).Select(i => "n" + i).ToArray());
            var ms = new MemoryStream();

            OperExcel.ExportDataTableForHttpDownload(dt, "big", ms);

            var book = Book.Open(ms);
            Assert.Equal(new[] { "Big-0", "Big-1" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            Assert.Equal(65535, book.GetSheetAt(0).LastRowNum);
            Assert.Equal("n65534", Book.Text(book.GetSheetAt(0), 65535, 0));
            Assert.Equal(5, book.GetSheetAt(1).LastRowNum);
            Assert.Equal("n65539", Book.Text(book.GetSheetAt(1), 5, 0));
        }

        [Fact]
        public void ReadExcel_reads_each_sheet_with_row_0_as_header_and_merges_for_a_table()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            // The padded " C1 " is expected to come back trimmed, and the numeric 7.25 as the
            // string "7.25".
            Fill(wb.CreateSheet("First"), new[] { "Code", "Qty" }, new object[] { " C1 ", 5.0 });
            Fill(wb.CreateSheet("Second"), new[] { "Code", "Qty" }, new object[] { "C2", 7.25 });
            using (var fs = File.Create(path))
            {
                wb.Write(fs);
            }

            var ds = OperExcel.ReadExcelToDataSet(path);
            Assert.Equal(new[] { "First", "Second" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal("Qty", ds.Tables[1].Columns[1].ColumnName);
            Assert.Equal("C1", ds.Tables[0].Rows[0]["Code"]);
            Assert.Equal("7.25", ds.Tables[1].Rows[0]["Qty"]);

            // The merged table takes the rows of both sheets in sheet order.
            var dt = OperExcel.ReadExcelToDataTable(path);
            Assert.Equal(new[] { "C1", "C2" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Code"]));

            var odd = new NPOI.XSSF.UserModel.XSSFWorkbook();
            // Sheets with different column counts cannot be merged into one table, so reading this
            // file is expected to throw.
            Fill(odd.CreateSheet("A"), new[] { "Code" }, new object[] { "C1" });
            Fill(odd.CreateSheet("B"), new[] { "Code", "Qty" }, new object[] { "C2", 1.0 });
            using (var fs = File.Create(path))
            {
                odd.Write(fs);
            }
            Assert.ThrowsAny<Exception>(() => OperExcel.ReadExcelToDataTable(path));
        }

        /// <summary>
        /// Builds a named table of one string column plus an int Value column that holds each row's
        /// 1-based position.
        /// </summary>
        private static DataTable Table(string name, string column, params string[] values)
        {
            var dt = new DataTable(name);
            dt.Columns.Add(column, typeof(string));
            dt.Columns.Add("Value", typeof(int));
            for (int i = 0; i < values.Length; i++)
            {
                dt.Rows.Add(values[i], i + 1);
            }
            return dt;
        }

        /// <summary>
        /// Writes the header in row 0 and one data row in row 1. values needs at least as many
        /// entries as header. Each value must be a double, which is written as a number, or a
        /// string; any other type fails the cast.
        /// </summary>
        private static void Fill(ISheet sheet, string[] header, object[] values)
        {
            var head = sheet.CreateRow(0);
            var row = sheet.CreateRow(1);
            for (int i = 0; i < header.Length; i++)
            {
                head.CreateCell(i).SetCellValue(header[i]);
                if (values[i] is double d)
                {
                    row.CreateCell(i).SetCellValue(d);
                }
                else
                {
                    row.CreateCell(i).SetCellValue((string)values[i]);
                }
            }
        }
    }
}
