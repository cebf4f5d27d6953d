/*
 * Tests the Excel writers used for imports: OperExcel writes .xls and ExcelHelper writes .xlsx.
 * Import templates are built from import settings, from a type's attributes or from a TemplateSet,
 * and are read straight back from the stream. Error workbooks are uploaded under
 * AllevikFtp.TempFilePath, and the returned path is downloaded from the default FTP and opened
 * with NPOI. Each error row is a list holding the entity and then its error text. The constructor
 * starts a request and logs in a tenant with a random name, so each test gets fresh format
 * settings in the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Example;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.Tests.Files.SCM.WMS7.DTO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    [Collection("host")]
    public class ImportFileTests
    {
        /// <summary>
        /// Type name in the form "full name,module", with the .dll ending cut from the module name.
        /// </summary>
        private static readonly string OrderTypeName = typeof(ImpOrder).FullName + "," + typeof(ImpOrder).Module.Name.Replace(".dll", "");

        public ImportFileTests(HostFixture fixture)
        {
            fixture.BeginRequest();
            Book.Login("TF" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        [Fact]
        public void WriteImportExcelBySetting_writes_imported_fields_with_type_comments_and_required_in_red()
        {
            var ms = new MemoryStream();

            // The settings looked up for ImpOrder give the sheet name Orders, the captions and the
            // required fields that the assertions below expect.
            OperExcel.WriteImportExcelBySetting(typeof(ImpOrder), OrderTypeName, ms, StandardToolFactory.ToolInstanst.GetImportSetting("ImpOrder"));

            var book = (HSSFWorkbook)Book.Open(ms);
            var sheet = book.GetSheetAt(0);
            Assert.Equal("Orders", sheet.SheetName);
            Assert.Equal(new[] { "Order No", "Order Date", "Quantity" }, Book.Row(sheet, 0));
            // Header notes give the type: 字符 for text, today's date for the date column, and for
            // Quantity 0 followed by a field note, which also fills the first data row as a
            // sample.
            Assert.Equal("字符", Comment(sheet, 0));
            Assert.StartsWith("日期:" + DateTime.Now.ToString("yyyy-MM-dd"), Comment(sheet, 1));
            Assert.Equal("0,whole units", Comment(sheet, 2));
            Assert.Equal("0,whole units", Book.Text(sheet, 1, 2));
            // Order No and Quantity have red captions; the date column does not.
            Assert.True(IsRed(book, sheet, 0));
            Assert.False(IsRed(book, sheet, 1));
            Assert.True(IsRed(book, sheet, 2));

            // A field marked NotImport gets no column, and costs no other field its column.
            ms = new MemoryStream();
            // Four settings at sequence 1 to 4; Internal carries NotImport, so Level moves up to
            // the third column.
            OperExcel.WriteImportExcelBySetting(typeof(ImportCustomer), typeof(ImportCustomer).FullName + "," + typeof(ImportCustomer).Module.Name.Replace(".dll", ""), ms,
                new List<QtImportSetting> { Field("ImportCustomer", "ImportCustomer", "Code", 1), Field("ImportCustomer", "ImportCustomer", "Name", 2), Field("ImportCustomer", "ImportCustomer", "Internal", 3), Field("ImportCustomer", "ImportCustomer", "Level", 4) });
            Assert.Equal(new[] { "Code", "Name", "Level" }, Book.Row(Book.Open(ms).GetSheetAt(0), 0));
        }

        [Fact]
        public void WriteImportExcelByType_marks_required_adds_import_comments_and_drops_not_imported()
        {
            var ms = new MemoryStream();

            // Without settings the layout comes from the type: Required makes Code red,
            // StringLength(20) adds (20) to its note, ImportComment follows the type on Name after
            // a comma, and the int column's note is 0.
            OperExcel.WriteImportExcelByType(typeof(ImportCustomer), ms);

            var book = (HSSFWorkbook)Book.Open(ms);
            var sheet = book.GetSheetAt(0);
            Assert.Equal(new[] { "Code", "Name", "Level" }, Book.Row(sheet, 0));
            Assert.Equal("字符(20)", Comment(sheet, 0));
            Assert.Equal("字符,as on the contract", Comment(sheet, 1));
            Assert.Equal("0", Comment(sheet, 2));
            Assert.True(IsRed(book, sheet, 0));
            Assert.False(IsRed(book, sheet, 1));
        }

        [Fact]
        public void WriteImportExcelByTemplate_writes_a_sheet_per_template_sheet_without_hidden_fields()
        {
            // The assembly-qualified name is the module value of every template line.
            string module = typeof(ImportCustomer).AssemblyQualifiedName;
            var template = new Allevik.FrameWorkCore.CommonModels.TemplateSet
            {
                TemplateSetDetailList = new List<Allevik.FrameWorkCore.CommonModels.TemplateSetDetail>
                {
                    new Allevik.FrameWorkCore.CommonModels.TemplateSetDetail { IMPORT_SHEET_NAME = "Customers", LINE_ID = "1", FIELD_NAME = "Code", IS_DISPLAY = "Y", IS_MUST_INPUT = "Y", SYS_MODULE_VALUE = module },
                    new Allevik.FrameWorkCore.CommonModels.TemplateSetDetail { IMPORT_SHEET_NAME = "Customers", LINE_ID = "2", FIELD_NAME = "Name", IS_DISPLAY = "N", IS_MUST_INPUT = "N", SYS_MODULE_VALUE = module },
                    new Allevik.FrameWorkCore.CommonModels.TemplateSetDetail { IMPORT_SHEET_NAME = "Customers", LINE_ID = "3", FIELD_NAME = "Level", IS_DISPLAY = "Y", IS_MUST_INPUT = "N", SYS_MODULE_VALUE = module },
                    new Allevik.FrameWorkCore.CommonModels.TemplateSetDetail { IMPORT_SHEET_NAME = "Levels", LINE_ID = "1", FIELD_NAME = "Level", IS_DISPLAY = "Y", IS_MUST_INPUT = "Y", SYS_MODULE_VALUE = module },
                },
            };
            var ms = new MemoryStream();

            // One sheet per distinct IMPORT_SHEET_NAME, in the order the lines list them; a line
            // with IS_DISPLAY "N" (Name) gets no column and IS_MUST_INPUT "Y" makes its caption
            // red, so Level is red on Levels but not on Customers.
            OperExcel.WriteImportExcelByTemplate(typeof(ImportCustomer), module, ms, template);

            var book = (HSSFWorkbook)Book.Open(ms);
            Assert.Equal(new[] { "Customers", "Levels" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            var sheet = book.GetSheetAt(0);
            Assert.Equal(new[] { "Code", "Level" }, Book.Row(sheet, 0));
            // With Name dropped, Level is column 1 and keeps its 0 note.
            Assert.Equal("0", Comment(sheet, 1));
            Assert.True(IsRed(book, sheet, 0));
            Assert.False(IsRed(book, sheet, 1));
            Assert.True(IsRed(book, book.GetSheetAt(1), 0));
        }

        [Fact]
        public void WriteErrorExcel_by_type_gives_a_nested_list_its_own_sheet()
        {
            // A Wave holds a Pick list that holds a Bin list; each nested level goes to its own
            // sheet named after the type's full name, with its data in row 1 under the header.
            var rows = new List<object> { new List<object> { new Nest.Wave { WaveNo = "W1", Picks = new List<Nest.Pick> { new Nest.Pick { Sku = "K1", Bins = new List<Nest.Bin> { new Nest.Bin { Code = "B-01" } } } } }, "Short" } };

            // Both writers must give the same sheets.
            foreach (var path in new[] { OperExcel.WriteErrorExcel(rows, typeof(Nest.Wave)), ExcelHelper.WriteErrorExcel(rows, typeof(Nest.Wave)) })
            {
                var book = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path));
                Assert.Equal("K1", Book.Text(book.GetSheet("Nest.Pick"), 1, 0));
                Assert.Equal("B-01", Book.Text(book.GetSheet("Nest.Bin"), 1, 0));
            }
        }

        [Fact]
        public void WriteErrorExcel_by_setting_lines_up_sub_types_named_after_the_main_type()
        {
            // The ImpShip settings are written into configuration as an array, one index per
            // setting and one key per property holding its ToString text; ShipNo is marked as both
            // primary and key field.
            var settings = new[] { Field("ImpShip", "ImpShip", "ShipNo", 1, "Y"), Field("ImpShip", "ImpShipLine", "Sku", 2), Field("ImpShip", "ImpShipNote", "Text", 3) };
            for (int i = 0; i < settings.Length; i++)
            {
                foreach (var property in typeof(QtImportSetting).GetProperties())
                {
                    AppSettingsStandardTool.Configuration[$"ImportSettings:ImpShip:{i}:{property.Name}"] = property.GetValue(settings[i])?.ToString();
                }
            }
            var rows = new List<object>
            {
                new List<object> { new ImpShip { ShipNo = "S1", Lines = new List<ImpShipLine> { new ImpShipLine { ShipNo = "S1", Sku = "A" }, new ImpShipLine { ShipNo = "S1", Sku = "B" } }, Note = new ImpShipNote { ShipNo = "S1", Text = "fragile" } }, "Late" },
                // A ship without a note gets empty note cells.
                new List<object> { new ImpShip { ShipNo = "S2", Lines = new List<ImpShipLine> { new ImpShipLine { ShipNo = "S2", Sku = "C" } } }, "Lost" },
            };

            // One row is expected per ship line, with the ship number and note repeated and the
            // error text last: S1 gives two rows, for SKUs A and B.
            foreach (var path in new[] { OperExcel.WriteErrorExcel(rows, typeof(ImpShip)), ExcelHelper.WriteErrorExcel(rows, typeof(ImpShip)) })
            {
                var sheet = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path)).GetSheetAt(0);
                Assert.Equal(new[] { "S1", "A", "fragile", "Late" }, Book.Row(sheet, 1));
                Assert.Equal(new[] { "S1", "B", "fragile", "Late" }, Book.Row(sheet, 2));
                Assert.Equal(new[] { "S2", "C", "", "Lost" }, Book.Row(sheet, 3).Select(v => v ?? ""));
            }
        }

        [Fact]
        public void WriteErrorExcel_for_other_types_uploads_a_type_laid_out_file_with_errors()
        {
            var rows = new List<object> { new List<object> { new ImportCustomer { Code = "C9", Name = "Zed", Level = 3 }, "Code exists" } };

            string xls = OperExcel.WriteErrorExcel(rows, typeof(ImportCustomer));
            string xlsx = ExcelHelper.WriteErrorExcel(rows, typeof(ImportCustomer));

            // The same rows go to both writers, and the extension of each returned path shows its
            // format.
            Assert.EndsWith(".xls", xls);
            Assert.EndsWith(".xlsx", xlsx);
            foreach (var path in new[] { xls, xlsx })
            {
                Assert.StartsWith(AllevikFtp.TempFilePath + "/", path);
                var sheet = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path)).GetSheetAt(0);
                // Columns are found by caption, so only their presence is checked, not their
                // order; Internal, marked NotImport, must be absent.
                var header = Book.Row(sheet, 0).ToList();
                var values = Book.Row(sheet, 1).ToList();
                Assert.Equal("C9", values[header.IndexOf("Code")]);
                Assert.Equal("Zed", values[header.IndexOf("Name")]);
                Assert.Contains("Code exists", values);
                Assert.DoesNotContain("Internal", header);
            }
        }

        [Fact]
        public void OperExcel_WriteErrorExcel_uploads_an_xls_with_the_error_beside_the_last_column()
        {
            var rows = new List<object>
            {
                new List<object> { new ImpOrder { OrderNo = "E-1", OrderDate = new DateTime(2024, 2, 3, 4, 5, 0), Qty = 2 }, "Qty too small" },
                new List<object> { new ImpOrder { OrderNo = "E-2", Qty = 9 }, "Unknown order" },
            };

            // The first row's date must read "2024-02-03 04:05" and the decimal 2 must read "2";
            // the second row has no date, so its cell may be empty or missing, which the ?? "" in
            // the check allows.
            string path = OperExcel.WriteErrorExcel(rows, typeof(ImpOrder));

            Assert.StartsWith(AllevikFtp.TempFilePath + "/", path);
            Assert.EndsWith(".xls", path);
            var sheet = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path)).GetSheetAt(0);
            // Only the three field captions are checked here; the error text sits in the column
            // after Quantity.
            Assert.Equal(new[] { "Order No", "Order Date", "Quantity" }, Book.Row(sheet, 0).Take(3));
            Assert.Equal(new[] { "E-1", "2024-02-03 04:05", "2", "Qty too small" }, Book.Row(sheet, 1));
            Assert.Equal(new[] { "E-2", "", "9", "Unknown order" }, Book.Row(sheet, 2).Select(v => v ?? ""));
        }

        [Fact]
        public void ExcelHelper_WriteErrorExcel_uploads_an_xlsx_with_an_error_column()
        {
            var rows = new List<object>
            {
                new List<object> { new ImpOrder { OrderNo = "X-1", Qty = 5 }, "Bad quantity" },
            };

            string path = ExcelHelper.WriteErrorExcel(rows, typeof(ImpOrder));

            Assert.StartsWith(AllevikFtp.TempFilePath + "/", path);
            Assert.EndsWith(".xlsx", path);
            // The sheet is found by its name Orders, and its header ends with an Error column
            // after the fields.
            var sheet = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path)).GetSheet("Orders");
            Assert.Equal(new[] { "Order No", "Order Date", "Quantity", "Error" }, Book.Row(sheet, 0));
            Assert.Equal(new[] { "X-1", "", "5", "Bad quantity" }, Book.Row(sheet, 1).Select(v => v ?? ""));
        }

        [Fact]
        public void ExcelHelper_WriteErrorExcel_keeps_every_row_when_the_first_column_is_a_date()
        {
            var rows = new List<object>
            {
                new List<object> { new ImpArrival { ArrivalDate = new DateTime(2024, 7, 1, 6, 0, 0), CarrierNo = "C-1" }, "Late" },
                new List<object> { new ImpArrival { CarrierNo = "C-2" }, "No date" },
                new List<object> { new ImpArrival { ArrivalDate = new DateTime(2024, 7, 3, 6, 0, 0), CarrierNo = "C-3" }, "Duplicate" },
            };

            string path = ExcelHelper.WriteErrorExcel(rows, typeof(ImpArrival));

            var sheet = Book.Open(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path)).GetSheet("Arrivals");
            // LastRowNum 3 means the header and all three rows are there: the unset date of C-2
            // must not drop or shift a row, and it shows as an empty cell.
            Assert.Equal(3, sheet.LastRowNum);
            Assert.Equal(new[] { "2024-07-01 06:00", "C-1", "Late" }, Book.Row(sheet, 1));
            Assert.Equal(new[] { "", "C-2", "No date" }, Book.Row(sheet, 2).Select(v => v ?? ""));
            Assert.Equal(new[] { "2024-07-03 06:00", "C-3", "Duplicate" }, Book.Row(sheet, 3));
        }

        [Fact]
        public void ExcelHelper_WriteErrorExcelByType_rejects_an_empty_list()
        {
            // An empty row list makes the writer throw; any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => ExcelHelper.WriteErrorExcelByType(new List<object>(), typeof(ImportCustomer)));
        }

        /// <summary>
        /// Setting for one field: the sheet is named after the type, the field id doubles as its
        /// caption, and the primary flag sets both the primary and the key field.
        /// </summary>
        private static QtImportSetting Field(string type, string subType, string field, int seq, string primary = "N") => new QtImportSetting
        {
            ImportType = type, ImportSubType = subType, ImportSheetName = type, IsMultSheet = "N", ImportFieldID = field, ImportFieldName = field,
            ImportSeqNo = seq, IsImport = "Y", IsImportMust = "N", IsImportPrimaryField = primary, IsImportKeyField = primary,
        };

        /// <summary>
        /// The note on a header cell, or null when it has none.
        /// </summary>
        private static string Comment(ISheet sheet, int column) => sheet.GetRow(0).GetCell(column).CellComment?.String.String;

        /// <summary>
        /// Resolves the caption font's colour index through the workbook palette and is true only
        /// for pure red, 255, 0, 0; an index the palette lacks gives null and so false.
        /// </summary>
        private static bool IsRed(HSSFWorkbook book, ISheet sheet, int column)
        {
            var font = sheet.GetRow(0).GetCell(column).CellStyle.GetFont(book);
            var rgb = book.GetCustomPalette().GetColor(font.Color)?.RGB;
            return rgb != null && rgb[0] == 255 && rgb[1] == 0 && rgb[2] == 0;
        }
    }
}
