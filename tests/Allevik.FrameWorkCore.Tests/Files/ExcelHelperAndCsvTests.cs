/*
 * Checks several export paths. ExcelHelper writes typed lists and DataTable dictionaries to
 * workbooks. A CSV exporter built by ExporterFactory reads from a live MySqlDataReader.
 * Tenant-keyed caches hold format and template choices. The CSV tests create their own MySQL table
 * through CreateTable, and the workbooks are read back through Book. Each test first opens a
 * request scope, and the tenant-dependent tests log in as ttid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Allevik.Framework;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.Export;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using Allevik.FrameWorkCore.Utility;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    [Collection("host")]
    public class ExcelHelperAndCsvTests
    {
        /// <summary>
        /// The CSV tests open their own connections with this string, apart from the request scope.
        /// </summary>
        private const string Db = "Server=127.0.0.1;Port=3306;Database=allevik;Uid=allevik;Pwd=allevik;";
        private readonly IWorkContext context;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own tenant id and the
        /// tenant-keyed cache entries do not collide between tests.
        /// </summary>
        private readonly string ttid = "TF" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ExcelHelperAndCsvTests(HostFixture fixture)
        {
            context = fixture.BeginRequest();
        }

        [Fact]
        public void WriteExportExcelByType_writes_one_xlsx_sheet_per_type_with_headers_matching_values()
        {
            Book.Login(ttid);
            var list = new List<ComboxClass<List<object>, Type>>
            {
                new ComboxClass<List<object>, Type> { v1 = new List<object> { new ExportOrder { OrderNo = "A-1", Secret = "hidden", Created = new DateTime(2024, 1, 2, 3, 4, 0), Amount = 7.5m } }, v2 = typeof(ExportOrder) },
                new ComboxClass<List<object>, Type> { v1 = new List<object> { new ImportCustomer { Code = "C1", Name = "Acme", Level = 2 } }, v2 = typeof(ImportCustomer) },
            };
            var ms = new MemoryStream();

            // Each ComboxClass pairs a list of rows with the type that drives its sheet, which
            // gives one sheet per entry in list order.
            ExcelHelper.WriteExportExcelByType(list, ms);

            var book = Book.Open(ms);
            Assert.Equal(2, book.NumberOfSheets);
            // Secret is missing from the expected headers, so only some properties of ExportOrder
            // are exported.
            Assert.Equal(new[] { "Order No", "Created", "Amount" }, Book.Row(book.GetSheetAt(0), 0));
            Assert.Equal(new[] { "A-1", "2024-01-02 03:04", "7.5" }, Book.Row(book.GetSheetAt(0), 1));
            // Book.Row gives "7.5" as text, but the cell itself has to be numeric, not a string.
            Assert.Equal(NPOI.SS.UserModel.CellType.Numeric, book.GetSheetAt(0).GetRow(1).GetCell(2).CellType);
            Assert.Equal("Acme", Book.Text(book.GetSheetAt(1), 1, Array.IndexOf(Book.Row(book.GetSheetAt(1), 0), "Name")));
        }

        [Fact]
        public void SaveAsXlsxStream_writes_each_table_as_a_sheet_with_a_filled_header()
        {
            var orders = new DataTable();
            orders.Columns.Add("No");
            orders.Rows.Add("A-1");
            var lines = new DataTable();
            lines.Columns.Add("Sku");
            lines.Rows.Add("S-1");
            lines.Rows.Add("S-2");

            // The dictionary keys become sheet names in enumeration order. Row 0 holds the header,
            // so the second data row "S-2" sits at row 2.
            var stream = new Dictionary<string, object> { { "Orders", orders }, { "Lines", lines } }.SaveAsXlsxStream();

            var book = Book.Open(((MemoryStream)stream).ToArray());
            Assert.Equal(new[] { "Orders", "Lines" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            Assert.Equal("S-2", Book.Text(book.GetSheetAt(1), 2, 0));
            var fill = (NPOI.XSSF.UserModel.XSSFColor)book.GetSheetAt(0).GetRow(0).GetCell(0).CellStyle.FillForegroundColorColor;
            // ARGBHex begins with an alpha byte, so only the RGB tail is compared.
            Assert.EndsWith("90EE90", fill.ARGBHex);
        }

        [Fact]
        public void Csv_export_from_a_reader_quotes_utf8_rows_and_runs_every_converter()
        {
            Book.Login(ttid);
            string table = CreateTable();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            using (var conn = new MySqlConnection(Db))
            {
                conn.Open();
                var cmd = new MySqlCommand($"SELECT name, status, created, amount FROM {table} ORDER BY id", conn);
                using (var reader = cmd.ExecuteReader())
                {
                    // The status values "1" and "2" are mapped to labels, and UpperCase rewrites
                    // every string cell.
                    var exporter = new ExporterFactory(context)
                        .SetFieldConvertDic(new Dictionary<string, Dictionary<string, string>> { { "status", new Dictionary<string, string> { { "1", "Open" }, { "2", "Closed" } } } })
                        .SetCustomDataConvert(new UpperCase())
                        .CreateExport(Aspose.Cells.SaveFormat.CSV, reader);
                    exporter.Export("orders", file);
                    // ExportCount counts the three data rows, not the header line.
                    Assert.Equal(3, exporter.ExportCount);
                }
            }

            var bytes = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            // The three bytes checked above are the UTF-8 byte order mark, so decoding starts
            // after them. Rows are split on CRLF.
            var lines = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("\"name\",\"status\",\"created\",\"amount\"", lines[0]);
            // Every field is quoted, so the comma in "Alice, Jr" stays inside one field. The date
            // is written as yyyy-MM-dd HH:mm and 12.50 becomes 12.5. Status reads "Open", not
            // "OPEN", so the dictionary label wins over the upper-case converter.
            Assert.Equal("\"ALICE, JR\",\"Open\",\"2024-03-05 14:30\",\"12.5\"", lines[1]);
            // The embedded quotes in Bob "B" are doubled, as CSV requires.
            Assert.Equal("\"BOB \"\"B\"\"\",\"Closed\",\"2024-03-06 00:00\",\"3\"", lines[2]);
            // A NULL date becomes an empty field, and 0.00 becomes "0".
            Assert.Equal("\"CAROL\",\"Open\",\"\",\"0\"", lines[3]);
        }

        [Fact]
        public void Csv_export_over_the_max_count_throws_and_writes_no_file()
        {
            string table = CreateTable();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            using (var conn = new MySqlConnection(Db))
            {
                conn.Open();
                using (var reader = new MySqlCommand($"SELECT name FROM {table}", conn).ExecuteReader())
                {
                    var exporter = context.Resolve<IExporterFactory>().CreateExport(Aspose.Cells.SaveFormat.CSV, reader);
                    // The table has three rows, so a limit of 2 must make Export throw before any
                    // file is left on disk.
                    exporter.SetExportMaxCount(2);
                    Assert.Throws<BusinessException>(() => exporter.Export("orders", file));
                }
            }
            Assert.False(File.Exists(file));
            // A null reader gives no exporter, rather than an exception.
            Assert.Null(new ExporterFactory(context).CreateExport(Aspose.Cells.SaveFormat.Xlsx, null));
        }

        [Fact]
        public void Format_caches_keep_each_tenants_choice()
        {
            // The same user id under two tenants keeps separate values.
            ExcelFormatCache.SetExcelFormatCache(ttid, "u1", "2003");
            ExcelFormatCache.SetExcelFormatCache(ttid + "b", "u1", "2007");
            Assert.Equal("2003", ExcelFormatCache.GetExcelFormatCache(ttid, "u1"));
            Assert.Equal("2007", ExcelFormatCache.GetExcelFormatCache(ttid + "b", "u1"));

            Book.Login(ttid);
            // From the assertions: TYPE_PSC 10 answers Import lookups, 20 answers Export lookups,
            // and 30 answers both.
            var import = new TemplateSet { SYS_NAME = "ALLEVIK", SYS_MODULE_VALUE = "Orders", DOMAIN_NAME = "D1", TYPE_PSC = "10", FILE_NAME = "import" };
            var export = new TemplateSet { SYS_NAME = "ALLEVIK", SYS_MODULE_VALUE = "Orders", DOMAIN_NAME = "D1", TYPE_PSC = "20", FILE_NAME = "export" };
            ImportAndExportCache.SetExportAndImportCache(ttid, import);
            ImportAndExportCache.SetExportAndImportCache(ttid, export);
            // The "b" tenant's entry must not appear in the lookups below, which return ttid's
            // entries.
            ImportAndExportCache.SetExportAndImportCache(ttid + "b", new TemplateSet { SYS_NAME = "ALLEVIK", SYS_MODULE_VALUE = "Orders", DOMAIN_NAME = "D1", TYPE_PSC = "30", FILE_NAME = "other" });
            Assert.Equal("import", ImportAndExportCache.GetExportAndImportCache("ALLEVIK", "Orders", "D1", OperationType.Import).FILE_NAME);
            Assert.Equal("export", ImportAndExportCache.GetExportAndImportCache("ALLEVIK", "Orders", "D1", OperationType.Export).FILE_NAME);
            Assert.Equal("export", OperExcel.GetExportExcelFileName("Orders"));

            var both = new TemplateSet { SYS_NAME = "ALLEVIK", SYS_MODULE_VALUE = "Orders", DOMAIN_NAME = "D1", TYPE_PSC = "30", FILE_NAME = "both" };
            // A TYPE_PSC 30 entry is expected to take over the Import lookup from the 10 entry.
            // Clearing it brings the "import" template back.
            ImportAndExportCache.SetExportAndImportCache(ttid, both);
            Assert.Equal("both", ImportAndExportCache.GetExportAndImportCache("ALLEVIK", "Orders", "D1", OperationType.Import).FILE_NAME);
            ImportAndExportCache.ClearExportAndImportCache(ttid, both);
            Assert.Equal("import", ImportAndExportCache.GetExportAndImportCache("ALLEVIK", "Orders", "D1", OperationType.Import).FILE_NAME);
        }

        /// <summary>
        /// Creates a uniquely named table of three rows that cover the CSV edge cases: a comma in a
        /// name, embedded quotes, a NULL date and a zero amount. The name is a fixed prefix plus
        /// hex digits, which is why it can be put straight into the SQL text.
        /// </summary>
        private static string CreateTable()
        {
            string table = "files_csv_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var conn = new MySqlConnection(Db))
            {
                conn.Open();
                new MySqlCommand($"CREATE TABLE {table} (id INT PRIMARY KEY, name VARCHAR(40), status VARCHAR(4), created DATETIME NULL, amount DECIMAL(10,2))", conn).ExecuteNonQuery();
                var insert = new MySqlCommand($"INSERT INTO {table} VALUES (@id, @name, @status, @created, @amount)", conn);
                foreach (var row in new object[][]
                {
                    new object[] { 1, "Alice, Jr", "1", new DateTime(2024, 3, 5, 14, 30, 0), 12.5m },
                    new object[] { 2, "Bob \"B\"", "2", new DateTime(2024, 3, 6), 3m },
                    new object[] { 3, "Carol", "1", DBNull.Value, 0m },
                })
                {
                    // The command is reused for each row. Without clearing, AddWithValue would add
                    // a second parameter under each name.
                    insert.Parameters.Clear();
                    insert.Parameters.AddWithValue("@id", row[0]);
                    insert.Parameters.AddWithValue("@name", row[1]);
                    insert.Parameters.AddWithValue("@status", row[2]);
                    insert.Parameters.AddWithValue("@created", row[3]);
                    insert.Parameters.AddWithValue("@amount", row[4]);
                    insert.ExecuteNonQuery();
                }
            }
            return table;
        }

        /// <summary>
        /// Only strings are upper-cased. Dates and decimals pass through, so their own formatting
        /// still applies.
        /// </summary>
        private class UpperCase : IDataConvert
        {
            public object Convert(ExportColumnInfo c, object orgData, int rIdx, int cIdx) => orgData is string s ? s.ToUpperInvariant() : orgData;
        }
    }
}
