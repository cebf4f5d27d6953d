/*
 * Holds the types the file tests write and read back, and the Book helpers that check the result.
 * Attributes on ImportCustomer shape the import sheet, as ImportFileTests asserts: Required turns
 * the caption red, StringLength and ImportComment go into the header note, and NotImport keeps the
 * field out. The types in the other two namespaces carry no attributes, so their layout comes from
 * import settings or, for nested lists, from their full type names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using NPOI.SS.UserModel;

namespace Allevik.FrameWorkCore.Tests.Files
{
    public class ExportOrder
    {
        [DTOQuery(Alias = "Order No")]
        public string OrderNo { get; set; }

        [DTOQuery(Alias = "Secret", IsHidden = true)]
        public string Secret { get; set; }

        [DTOQuery(Alias = "Created")]
        public DateTime Created { get; set; }

        [DTOQuery(Alias = "Amount")]
        public decimal Amount { get; set; }
    }

    public class ImportCustomer
    {
        [Required]
        [StringLength(20)]
        public string Code { get; set; }

        [ImportComment("as on the contract")]
        public string Name { get; set; }

        [NotImport]
        public string Internal { get; set; }

        public int Level { get; set; }
    }

    /// <summary>Reads workbooks back with NPOI and logs a tenant in for the format caches.</summary>
    internal static class Book
    {
        /// <summary>
        /// WorkbookFactory tells .xls from .xlsx by the bytes, so the output of both writers opens
        /// the same way.
        /// </summary>
        internal static IWorkbook Open(byte[] bytes) => WorkbookFactory.Create(new MemoryStream(bytes));

        internal static IWorkbook Open(MemoryStream stream) => Open(stream.ToArray());

        /// <summary>
        /// Gives null for a missing row or cell, else the value with its cell format applied, in
        /// invariant culture so numbers and dates do not vary with the machine.
        /// </summary>
        internal static string Text(ISheet sheet, int row, int column)
        {
            var cell = sheet.GetRow(row)?.GetCell(column);
            return cell == null ? null : new DataFormatter(System.Globalization.CultureInfo.InvariantCulture).FormatCellValue(cell);
        }

        internal static string[] Row(ISheet sheet, int row)
        {
            var r = sheet.GetRow(row);
            // LastCellNum is one past the last cell index, so the array runs from column 0 to the
            // last cell, and missing cells in between stay null; a missing row leaves r null and
            // this line throws NullReferenceException.
            var result = new string[r.LastCellNum];
            for (int c = 0; c < result.Length; c++)
            {
                result[c] = Text(sheet, row, c);
            }
            return result;
        }

        internal static void Login(string ttid, QtFormatSetting setting = null)
        {
            // The tenant is logged in with a fixed user and domain, and a format setting, a
            // default one unless given, is cached for that tenant so the writers find one.
            UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { TTID = ttid, UserID = "u1", DomainName = "D1" }, null);
            QtFormatSetting.SetQtFormatSettingInCache(ttid, setting ?? new QtFormatSetting());
        }
    }
}

namespace Allevik.FrameWorkCore.Tests.Files.SCM.WMS7.DTO
{
    public class ImpOrder
    {
        public string OrderNo { get; set; }

        /// <summary>
        /// OrderDate is nullable, so an order without a date gives an empty cell in the error
        /// files.
        /// </summary>
        public DateTime? OrderDate { get; set; }

        public decimal Qty { get; set; }

        public string Remark { get; set; }
    }

    public class ImpArrival
    {
        /// <summary>
        /// ArrivalDate is not nullable; a row that leaves it unset holds the default DateTime,
        /// which the date test expects to see as an empty cell.
        /// </summary>
        public DateTime ArrivalDate { get; set; }

        public string CarrierNo { get; set; }
    }

    /// <summary>A parent whose sub types' names begin with its own.</summary>
    public class ImpShip
    {
        public string ShipNo { get; set; }

        public System.Collections.Generic.List<ImpShipLine> Lines { get; set; }

        public ImpShipNote Note { get; set; }
    }

    public class ImpShipLine
    {
        public string ShipNo { get; set; }

        public string Sku { get; set; }
    }

    public class ImpShipNote
    {
        public string ShipNo { get; set; }

        public string Text { get; set; }
    }
}

// A short namespace, so that the sheets named after these types' full names stay apart.
namespace Nest
{
    public class Wave
    {
        public string WaveNo { get; set; }

        public System.Collections.Generic.List<Pick> Picks { get; set; }
    }

    public class Pick
    {
        public string Sku { get; set; }

        public System.Collections.Generic.List<Bin> Bins { get; set; }
    }

    public class Bin
    {
        public string Code { get; set; }
    }
}
